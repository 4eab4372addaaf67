/*
 * Turns clicks on the configuration, mode, grid type, test, access-free setting and save buttons
 * into single configuration writes, all passed through Main_vSetConfCmd. Each handler picks a
 * command index and a value string: a constant, a text box's text or a number built from the PC
 * clock. Main_vSetConfCmd parses that string, keeps the expected value in mg_sCmdFromComm for the
 * commands that have a field there, and fills the shared main_ fields that the page process reads.
 * A later click overwrites the pending index, value and try counter.
 */
using System;
using System.Windows.Forms;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Starts one configuration write, done by the selected page's process: sValue goes through
        /// StringToInt with the command's scale factor, is written to eIndex and read back until the
        /// device holds the expected value kept in mg_sCmdFromComm or the tries run out. An empty or
        /// invalid value writes nothing.
        /// </summary>
        private void Main_vSetConfCmd(e_COMMAND_INDEX_t eIndex, string sValue)
        {
            // Only the empty string is caught here; text that is not a number gets through to
            // StringToInt, whose INT32_MAX result is checked below.
            if (sValue == "")
            {
                MessageBox.Show(this, "Input value is null, please input valid value!!!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The command's scale factor comes from mg_asCommand, indexed by the enum's byte
            // value, so every index passed in must have an entry in that table.
            int i32Value = StringToInt(sValue, mg_asCommand[(byte)eIndex].i32ScaleFactor);
            // INT32_MAX marks a value StringToInt could not accept; this method returns without a
            // message and leaves the pending write state untouched.
            if (i32Value == INT32_MAX)
            {
                return;
            }

            // Only these commands have a field in mg_sCmdFromComm; for any other index, such as
            // DATE_INDEX, TIME_INDEX or WRITE_ALL_CONFIG_INDEX, no expected value is stored here,
            // though the write is still armed below.
            switch (eIndex)
            {
                // The casts to ushort and byte keep only the low bits in the default unchecked
                // context; for example, 70000 stored as a ushort becomes 4464.
                case e_COMMAND_INDEX_t.OPER_MODE_INDEX: mg_sCmdFromComm.u16OperMode = (ushort)i32Value; break;
                case e_COMMAND_INDEX_t.DEVICE_RUN_STOP: mg_sCmdFromComm.u16RunStop = (ushort)i32Value; break;
                case e_COMMAND_INDEX_t.INVERTER_TYPE_INDEX: mg_sCmdFromComm.u16InvType = (ushort)i32Value; break;
                case e_COMMAND_INDEX_t.COUNTRY_CODE_CMD_INDEX: mg_sCmdFromComm.u8CountryCodeCmd = (byte)i32Value; break;
                case e_COMMAND_INDEX_t.DC_PV1_CURR_REF_INDEX: mg_sCmdFromComm.u16Pv1CurrRef = (ushort)i32Value; break;
                case e_COMMAND_INDEX_t.DC_PV2_CURR_REF_INDEX: mg_sCmdFromComm.u16Pv2CurrRef = (ushort)i32Value; break;
                case e_COMMAND_INDEX_t.DC_PV3_CURR_REF_INDEX: mg_sCmdFromComm.u16Pv3CurrRef = (ushort)i32Value; break;
                case e_COMMAND_INDEX_t.DC_PV4_CURR_REF_INDEX: mg_sCmdFromComm.u16Pv4CurrRef = (ushort)i32Value; break;
                case e_COMMAND_INDEX_t.AC_VOLTAGE_REF_INDEX: mg_sCmdFromComm.u16AcVoltRef = (ushort)i32Value; break;
                case e_COMMAND_INDEX_t.OPEN_LOOP_TEST_INDEX: mg_sCmdFromComm.i32OpenLoopTestRegister = i32Value; break;
            }

            // These three fields, together with the access type and the flag below, form the whole
            // request that the page process acts on. Resetting the try counter to 0 gives the new
            // write its full number of read-back tries.
            main_u8CurrentConfIndex = (byte)eIndex;
            main_i32CurrentConfIndexWriteValue = i32Value;
            main_i32ConfTryCounter = 0;
            // READ means the next access is the write.
            main_eAccessType = AccessType.READ;
            // Set last, after all the fields it guards hold the new request.
            main_bButtonClickedFlag = true;
        }

        private void btnDeviceRun_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.DEVICE_RUN_STOP, DEVICE_RUN.ToString());
        }

        private void btnDeviceStop_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.DEVICE_RUN_STOP, DEVICE_STOP.ToString());
        }

        private void btnGridTypeCn_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.COUNTRY_CODE_CMD_INDEX, GRID_220V_50HZ.ToString());
        }

        private void btnGridTypeUs208_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.COUNTRY_CODE_CMD_INDEX, GRID_208V_60HZ.ToString());
        }

        private void btnGridTypeUs240_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.COUNTRY_CODE_CMD_INDEX, GRID_240V_60HZ.ToString());
        }

        private void btnGridTypeAu_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.COUNTRY_CODE_CMD_INDEX, GRID_230V_50HZ.ToString());
        }

        private void btnOpenLoopTestEna_Click(object sender, EventArgs e)
        {
            // No default case: any other selection writes nothing and shows no message.
            switch (comboBoxOpenLoopTestItemSel.Text)
            {
                case "Boost open loop test": Main_vSetConfCmd(e_COMMAND_INDEX_t.OPEN_LOOP_TEST_INDEX, BOOST_OPEN_LOOP_TEST_ENABLE.ToString()); break;
                case "Inverter open loop test": Main_vSetConfCmd(e_COMMAND_INDEX_t.OPEN_LOOP_TEST_INDEX, INV_OPEN_LOOP_TEST_ENABLE.ToString()); break;
                case "Boost and inverter open loop test": Main_vSetConfCmd(e_COMMAND_INDEX_t.OPEN_LOOP_TEST_INDEX, BOOST_INV_OPEN_LOOP_TEST_ENABLE.ToString()); break;
            }
        }

        private void btnOpenLoopTestDisable_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.OPEN_LOOP_TEST_INDEX, OPEN_LOOP_TEST_DISABLE.ToString());
        }

        private void btnOpenLoopPageModeSet_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.OPER_MODE_INDEX, OPEN_LOOP_MODE.ToString());
        }

        /// <summary>
        /// A type of 5 is written as 21, as mg_vUpdateScanMsg stores it.
        /// </summary>
        private void btnOpenLoopPageInvTypeSet_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.INVERTER_TYPE_INDEX, (comboBoxOpenLoopPageInvType.Text == "5") ? "21" : comboBoxOpenLoopPageInvType.Text);
        }

        private void btnStandAlonePageInvTypeSet_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.INVERTER_TYPE_INDEX, (comboBoxStandAlonePageInvType.Text == "5") ? "21" : comboBoxStandAlonePageInvType.Text);
        }

        private void btnStandAlonePageModeSet_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.OPER_MODE_INDEX, STAND_ALONE_MODE.ToString());
        }

        private void btnStandAlonePageAcVoltRefSet1_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.AC_VOLTAGE_REF_INDEX, txtBoxStandAlonePageAcVoltRefExpected.Text);
        }

        /// <summary>
        /// The caption shows the action: RUN while the device is stopped, STOP while it runs.
        /// </summary>
        private void btnStandAlonePageRunStopSet1_Click(object sender, EventArgs e)
        {
            // The caption is set elsewhere from the device state; here it only chooses between
            // DEVICE_RUN and DEVICE_STOP. Any caption other than STRING_RUN sends DEVICE_STOP.
            Main_vSetConfCmd(e_COMMAND_INDEX_t.DEVICE_RUN_STOP, ((btnStandAlonePageRunStopSet1.Text == STRING_RUN) ? DEVICE_RUN : DEVICE_STOP).ToString());
        }

        private void btnGridConnPageInvTypeSet_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.INVERTER_TYPE_INDEX, (comboBoxGridConnPageInvType.Text == "5") ? "21" : comboBoxGridConnPageInvType.Text);
        }

        private void btnGridConnPageModeSet_Click(object sender, EventArgs e)
        {
            // INVALID_MODE stays in place when the combo box text matches none of the five modes;
            // the check below then skips the write without a message.
            ushort u16Mode = INVALID_MODE;
            switch (comboBoxGridConnPageOperModeSel.Text)
            {
                case "AC current mode": u16Mode = AC_CURR_MODE; break;
                case "Bulk voltage mode": u16Mode = BULK_VOLT_MODE; break;
                case "DC current mode": u16Mode = DC_CURR_MODE; break;
                case "DC voltage mode": u16Mode = DC_VOLT_MODE; break;
                case "MPPT mode": u16Mode = MPPT_MODE; break;
            }
            if (u16Mode != INVALID_MODE)
            {
                Main_vSetConfCmd(e_COMMAND_INDEX_t.OPER_MODE_INDEX, u16Mode.ToString());
            }
        }

        private void btnGridConnPageCtlSet1_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.DC_PV1_CURR_REF_INDEX, txtBoxGridConnPageDcCurrRef1Expected.Text);
        }

        private void btnGridConnPageCtlSet2_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.DC_PV2_CURR_REF_INDEX, txtBoxGridConnPageDcCurrRef2Expected.Text);
        }

        private void btnGridConnPageCtlSet3_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.DC_PV3_CURR_REF_INDEX, txtBoxGridConnPageDcCurrRef3Expected.Text);
        }

        private void btnGridConnPageCtlSet4_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.DC_PV4_CURR_REF_INDEX, txtBoxGridConnPageDcCurrRef4Expected.Text);
        }

        private void btnGridConnPageRunStopSet_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.DEVICE_RUN_STOP, ((btnGridConnPageRunStopSet.Text == STRING_RUN) ? DEVICE_RUN : DEVICE_STOP).ToString());
        }

        /// <summary>
        /// comboBoxItemSel holds the items of the setting type chosen in InvSettingList, and no two
        /// types share an item text. AFCI and islanding have no command in the table: nothing is
        /// written for them. Date and time are the PC's, in the byte order mg_sRtcInfoDisplay
        /// decodes.
        /// </summary>
        private void btnItemSelSet_Click(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            // OPER_MODE_INDEX is the default, so each mode case only sets the value. Grid, date
            // and time cases change the index as well.
            e_COMMAND_INDEX_t eIndex = e_COMMAND_INDEX_t.OPER_MODE_INDEX;
            int i32Value;
            // The text is matched exactly and case-sensitively; any unlisted text, such as the
            // AFCI and islanding items, reaches the default case.
            switch (comboBoxItemSel.Text)
            {
                case "AC current mode": i32Value = AC_CURR_MODE; break;
                case "Bulk voltage mode": i32Value = BULK_VOLT_MODE; break;
                case "DC current mode": i32Value = DC_CURR_MODE; break;
                case "DC voltage mode": i32Value = DC_VOLT_MODE; break;
                case "MPPT mode": i32Value = MPPT_MODE; break;
                case "Stand alone mode": i32Value = STAND_ALONE_MODE; break;
                case "208V / 60Hz": eIndex = e_COMMAND_INDEX_t.COUNTRY_CODE_CMD_INDEX; i32Value = GRID_208V_60HZ; break;
                case "240V / 60Hz": eIndex = e_COMMAND_INDEX_t.COUNTRY_CODE_CMD_INDEX; i32Value = GRID_240V_60HZ; break;
                case "220V / 50Hz": eIndex = e_COMMAND_INDEX_t.COUNTRY_CODE_CMD_INDEX; i32Value = GRID_220V_50HZ; break;
                case "Date":
                    eIndex = e_COMMAND_INDEX_t.DATE_INDEX;
                    // Four bytes from high to low: day of week (Sunday is 0) in bits 24 to 31, day
                    // of month in bits 16 to 23, month (1 to 12) in bits 8 to 15, and the last two
                    // digits of the year in the low byte. The number is then turned into a string
                    // and parsed again by Main_vSetConfCmd with this command's scale factor.
                    i32Value = ((int)now.DayOfWeek << 24) | (now.Day << 16) | (now.Month << 8) | (now.Year % 100);
                    break;
                case "Time":
                    eIndex = e_COMMAND_INDEX_t.TIME_INDEX;
                    // The same packing with hour, minute and second. For example, 13:45:30 gives
                    // (13 << 16) | (45 << 8) | 30 = 851968 + 11520 + 30 = 863518.
                    i32Value = (now.Hour << 16) | (now.Minute << 8) | now.Second;
                    break;
                // Returning here keeps the OPER_MODE_INDEX default from being written with no
                // value chosen.
                default: return;
            }
            Main_vSetConfCmd(eIndex, i32Value.ToString());
        }

        /// <summary>
        /// Only the PV current references have a command in the table; other parameters write
        /// nothing.
        /// </summary>
        private void btnParaSet_Click(object sender, EventArgs e)
        {
            // All four share the one text box; its text goes through the same empty and
            // StringToInt checks as any other value.
            switch (comboBoxParaSet.Text)
            {
                case "PV1 current": Main_vSetConfCmd(e_COMMAND_INDEX_t.DC_PV1_CURR_REF_INDEX, txtBoxParaSetValue.Text); break;
                case "PV2 current": Main_vSetConfCmd(e_COMMAND_INDEX_t.DC_PV2_CURR_REF_INDEX, txtBoxParaSetValue.Text); break;
                case "PV3 current": Main_vSetConfCmd(e_COMMAND_INDEX_t.DC_PV3_CURR_REF_INDEX, txtBoxParaSetValue.Text); break;
                case "PV4 current": Main_vSetConfCmd(e_COMMAND_INDEX_t.DC_PV4_CURR_REF_INDEX, txtBoxParaSetValue.Text); break;
            }
        }

        private void btnInvSetPageSave_Click(object sender, EventArgs e)
        {
            // Both save buttons send the same request. The value "1" only triggers the command,
            // and WRITE_ALL_CONFIG_INDEX has no field in mg_sCmdFromComm, so no expected value is
            // kept for it.
            Main_vSetConfCmd(e_COMMAND_INDEX_t.WRITE_ALL_CONFIG_INDEX, "1");
        }

        private void btnSaveConfig_Click(object sender, EventArgs e)
        {
            Main_vSetConfCmd(e_COMMAND_INDEX_t.WRITE_ALL_CONFIG_INDEX, "1");
        }
    }
}
