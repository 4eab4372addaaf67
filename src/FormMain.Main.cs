/*
 * Turns each acknowledged or refused reply for an entry of the command table mg_asCommand into
 * stored inverter values and text box contents, then derives button and LED colours from those
 * stored values. An acknowledged reply goes through Main_MonitoringValueUpdateWhenACK, which
 * decodes text or a 32-bit number from rcvBuffer. A refused reply goes through
 * Main_MonitoringValueUpdateWhenNAK, which writes NAK marker constants and paints the boxes red.
 * Main_CommonBlockUpdateDisplay and Main_ReceivedConfCmdUpdate only read the fields these two
 * handlers fill, so they show current state only after the handlers have run. The remaining
 * helpers scan byte lists ended by MARIO_MESSAGE_TYPE_HEADER and find entries in mg_asCommand,
 * with LENGTH_OF_COMMAND_LIST as the not-found value.
 */
using System;
using System.Drawing;

namespace MARIO_GUI
{
    partial class FormMain
    {
        /// <summary>
        /// Handles a positive reply for table entry u8Index, which must be a valid position in
        /// mg_asCommand. The serial number and material group entries are read as text and return
        /// early. Every other entry is decoded as a 32-bit integer, stored in the entry, compared
        /// with its threshold, and then routed by eIndex to a field, a text box or both.
        /// </summary>
        void Main_MonitoringValueUpdateWhenACK(byte u8Index)
        {
            String StrToDisp = null;
            int i32Value = 0;
            // The serial number is kept twice: as the raw first 18 bytes of mg_au8RxBuf and as a
            // string read from rcvBuffer, so the two copies come from different buffers.
            if (mg_asCommand[u8Index].eIndex == e_COMMAND_INDEX_t.INVERTER_SN_INDEX)
            {
                for (int i = 0; i < 18; i++)
                {
                    mg_au8SerialNumber[i] = mg_au8RxBuf[i];
                }
                // The string is read from rcvBuffer with the fourth byte less 2 and the value 6 as
                // arguments; for example a fourth byte of 20 passes 18, and a fourth byte below 2
                // passes a negative number.
                mg_sInverterInfo.sSn = ByteArrayToAscii(rcvBuffer, rcvBuffer[3] - 2, 6);
                txtBoxSn.Text = mg_sInverterInfo.sSn;
                // Black marks a fresh value; the NAK handler paints the same box red, so the
                // colour shows which handler ran last for this entry.
                txtBoxSn.ForeColor = Color.Black;
                return;
            }
            else if (mg_asCommand[u8Index].eIndex == e_COMMAND_INDEX_t.MATERIAL_GROUP_INDEX)
            {
                // Decoded with the same arguments as the serial number string, but no raw byte
                // copy is kept.
                mg_sInverterInfo.sMaterialGroup = ByteArrayToAscii(rcvBuffer, rcvBuffer[3] - 2, 6);
                txtBoxMatGrp.Text = mg_sInverterInfo.sMaterialGroup;
                txtBoxMatGrp.ForeColor = Color.Black;
                return;
            }
            else
            {
                // Numeric replies use the same fourth-byte-less-2 and 6 arguments as the text
                // replies.
                i32Value = ByteArrayToInt32(rcvBuffer, rcvBuffer[3] - 2, 6);
                // Stored before the switch, so entries that have no case below still keep their
                // latest value in the table.
                mg_asCommand[u8Index].i32ReceivedValue = i32Value;
                // The scaled display string is built once here and reused by whichever text box
                // case matches below.
                StrToDisp = IntToStringForDisplay(mg_asCommand[u8Index].i32ReceivedValue, mg_asCommand[u8Index].i32ScaleFactor);
                // The LED flag is on when the value reaches the threshold, equality included: with
                // a threshold of 500, a value of 500 sets TRUE and 499 sets FALSE.
                if (mg_asCommand[u8Index].i32ReceivedValue >= mg_asCommand[u8Index].i32ThresholdValue)
                {
                    mg_asCommand[u8Index].LedEn = e_bool_t.TRUE;
                }
                else
                {
                    mg_asCommand[u8Index].LedEn = e_bool_t.FALSE;
                }

                switch (mg_asCommand[u8Index].eIndex)
                {
                    case e_COMMAND_INDEX_t.WRITE_ALL_CONFIG_INDEX:
                        // The narrowing casts here and below keep only the low bits in the default
                        // unchecked context; for example 70000 stored as a ushort becomes 4464.
                        mg_sInverterInfo.u8ConfigStatus = (byte)i32Value;
                        break;
                    case e_COMMAND_INDEX_t.OPER_MODE_INDEX:
                        mg_sInverterInfo.u16OperMode = (ushort)i32Value;
                        // The mode text comes from comparing against each mode constant in turn; a
                        // value matching none shows "Unknown Mode". Main_ReceivedConfCmdUpdate
                        // later returns whatever text this box holds.
                        if (mg_sInverterInfo.u16OperMode == OPEN_LOOP_MODE)
                        {
                            txtBoxOpMode.Text = "Open Loop Mode";
                        }
                        else if (mg_sInverterInfo.u16OperMode == STAND_ALONE_MODE)
                        {
                            txtBoxOpMode.Text = "Stand Alone Mode";
                        }
                        else if (mg_sInverterInfo.u16OperMode == AC_CURR_MODE)
                        {
                            txtBoxOpMode.Text = "AC Current Mode";
                        }
                        else if (mg_sInverterInfo.u16OperMode == BULK_VOLT_MODE)
                        {
                            txtBoxOpMode.Text = "Bulk Voltage Mode";
                        }
                        else if (mg_sInverterInfo.u16OperMode == DC_CURR_MODE)
                        {
                            txtBoxOpMode.Text = "DC Current Mode";
                        }
                        else if (mg_sInverterInfo.u16OperMode == DC_VOLT_MODE)
                        {
                            txtBoxOpMode.Text = "DC Voltage Mode";
                        }
                        else if (mg_sInverterInfo.u16OperMode == MPPT_MODE)
                        {
                            txtBoxOpMode.Text = "MPPT Mode";
                        }
                        else if (mg_sInverterInfo.u16OperMode == ATS_MODE)
                        {
                            txtBoxOpMode.Text = "ATS Mode";
                        }
                        else
                        {
                            txtBoxOpMode.Text = "Unknown Mode";
                        }
                        txtBoxOpMode.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.INVERTER_TYPE_INDEX:
                        mg_sInverterInfo.u16InvType = (ushort)i32Value;
                        break;
                    // The MON_START_INDEX entry fills the first filter-board NTC box.
                    case e_COMMAND_INDEX_t.MON_START_INDEX:
                        txtBoxTempFilterBoardNtc1.Text = StrToDisp;
                        txtBoxTempFilterBoardNtc1.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.TEMP_FILTER_BOARD_NTC2_INDEX:
                        txtBoxTempFilterBoardNtc2.Text = StrToDisp;
                        txtBoxTempFilterBoardNtc2.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.TEMP_HEATSINK_NTC1_INDEX:
                        txtBoxTempHeatsinkNtc1.Text = StrToDisp;
                        txtBoxTempHeatsinkNtc1.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.TEMP_HEATSINK_NTC2_INDEX:
                        txtBoxTempHeatsinkNtc2.Text = StrToDisp;
                        txtBoxTempHeatsinkNtc2.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.TEMP_SYS_BOARD_NTC_INDEX:
                        txtBoxTempSysBoardNtc.Text = StrToDisp;
                        txtBoxTempSysBoardNtc.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.DC_PV1_VOLT_INDEX:
                        // Each PV voltage and current is also kept as a raw ushort in
                        // mg_sMeasValue, beside its scaled text.
                        mg_sMeasValue.u16Pv1Volt = (ushort)i32Value;
                        txtBoxPv1Volt.Text = StrToDisp;
                        txtBoxPv1Volt.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.DC_PV1_CURR_INDEX:
                        mg_sMeasValue.u16Pv1Curr = (ushort)i32Value;
                        txtBoxPv1Curr.Text = StrToDisp;
                        txtBoxPv1Curr.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.DC_PV2_VOLT_INDEX:
                        mg_sMeasValue.u16Pv2Volt = (ushort)i32Value;
                        txtBoxPv2Volt.Text = StrToDisp;
                        txtBoxPv2Volt.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.DC_PV2_CURR_INDEX:
                        mg_sMeasValue.u16Pv2Curr = (ushort)i32Value;
                        txtBoxPv2Curr.Text = StrToDisp;
                        txtBoxPv2Curr.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.DC_PV3_VOLT_INDEX:
                        mg_sMeasValue.u16Pv3Volt = (ushort)i32Value;
                        txtBoxPv3Volt.Text = StrToDisp;
                        txtBoxPv3Volt.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.DC_PV3_CURR_INDEX:
                        mg_sMeasValue.u16Pv3Curr = (ushort)i32Value;
                        txtBoxPv3Curr.Text = StrToDisp;
                        txtBoxPv3Curr.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.DC_PV4_VOLT_INDEX:
                        mg_sMeasValue.u16Pv4Volt = (ushort)i32Value;
                        txtBoxPv4Volt.Text = StrToDisp;
                        txtBoxPv4Volt.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.DC_PV4_CURR_INDEX:
                        mg_sMeasValue.u16Pv4Curr = (ushort)i32Value;
                        txtBoxPv4Curr.Text = StrToDisp;
                        txtBoxPv4Curr.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.DC_BUS_VOLT_INDEX:
                        txtBoxBusVolt.Text = StrToDisp;
                        txtBoxBusVolt.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.DC_RISO_INDEX:
                        txtBoxRiso.Text = StrToDisp;
                        txtBoxRiso.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.AC_VOLT_INDEX:
                        txtBoxAcVolt.Text = StrToDisp;
                        txtBoxAcVolt.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.AC_FREQ_INDEX:
                        txtBoxAcFreq.Text = StrToDisp;
                        txtBoxAcFreq.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.AC_CURR_INDEX:
                        txtBoxAcCurr.Text = StrToDisp;
                        txtBoxAcCurr.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.AC_POWER_INDEX:
                        txtBoxAcPower.Text = StrToDisp;
                        txtBoxAcPower.ForeColor = Color.Black;
                        // The same power text also goes to the summary box, with a " W" suffix
                        // added.
                        txtBoxInvBriefAcPow.Text = StrToDisp + " W";
                        txtBoxInvBriefAcPow.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.AC_REPOWER_INDEX:
                        txtBoxAcRePower.Text = StrToDisp;
                        txtBoxAcRePower.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.AC_PF_INDEX:
                        txtBoxAcPowF.Text = StrToDisp;
                        txtBoxAcPowF.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.AC_ENERGY_INDEX:
                        txtBoxAcEnergy.Text = StrToDisp;
                        txtBoxAcEnergy.ForeColor = Color.Black;
                        break;
                    case e_COMMAND_INDEX_t.COUNTRY_CODE_INDEX:
                        mg_sInverterInfo.u8CountryCode = (byte)i32Value;
                        break;
                    case e_COMMAND_INDEX_t.COUNTRY_CODE_CMD_INDEX:
                        // Main_CommonBlockUpdateDisplay reads this field to choose which grid-type
                        // button is highlighted.
                        mg_sInverterInfo.u8CountryCodeCmd = (byte)i32Value;
                        break;
                    case e_COMMAND_INDEX_t.DC_PV1_CURR_REF_INDEX:
                        mg_sInverterInfo.u16Pv1CurrRef = (ushort)i32Value;
                        break;
                    case e_COMMAND_INDEX_t.DC_PV2_CURR_REF_INDEX:
                        mg_sInverterInfo.u16Pv2CurrRef = (ushort)i32Value;
                        break;
                    case e_COMMAND_INDEX_t.DC_PV3_CURR_REF_INDEX:
                        mg_sInverterInfo.u16Pv3CurrRef = (ushort)i32Value;
                        break;
                    case e_COMMAND_INDEX_t.DC_PV4_CURR_REF_INDEX:
                        mg_sInverterInfo.u16Pv4CurrRef = (ushort)i32Value;
                        break;
                    case e_COMMAND_INDEX_t.CMD_ACCESS_LEVEL:
                        cmd_u8AccessLevel = (byte)i32Value;
                        break;
                    case e_COMMAND_INDEX_t.CMD_PRODUCTION_KEY:
                        // Like the serial number, the production key is copied raw as the first 18
                        // bytes of mg_au8RxBuf, not decoded from rcvBuffer.
                        for (int i = 0; i < 18; i++)
                        {
                            mg_au8ProductionKey[i] = mg_au8RxBuf[i];
                        }
                        break;
                    case e_COMMAND_INDEX_t.DEVICE_RUN_STOP:
                        // Both Main_CommonBlockUpdateDisplay and Main_ReceivedConfCmdUpdate derive
                        // the run/stop state from this field.
                        mg_sInverterInfo.u16RunStop = (ushort)i32Value;
                        break;
                    case e_COMMAND_INDEX_t.OPEN_LOOP_TEST_INDEX:
                        mg_sInverterInfo.i32OpenLoopTestRegister = i32Value;
                        break;
                    case e_COMMAND_INDEX_t.AC_VOLTAGE_REF_INDEX:
                        mg_sInverterInfo.u16AcVoltRef = (ushort)i32Value;
                        break;
                    case e_COMMAND_INDEX_t.POWER_ERR_STATUS_INDEX:
                        // The power and safety status words together drive the alarm LED colour in
                        // Main_CommonBlockUpdateDisplay.
                        mg_sInverterInfo.u32PowerStatus = (uint)i32Value;
                        break;
                    case e_COMMAND_INDEX_t.SAFETY_ERR_STATUS_INDEX:
                        mg_sInverterInfo.u32SafetyStatus = (uint)i32Value;
                        break;
                    case e_COMMAND_INDEX_t.POWER_ERR_LAST_INDEX:
                        mg_sInverterInfo.u32PowerStatusLast = (uint)i32Value;
                        break;
                    // These entries store nothing beyond the i32ReceivedValue and LedEn already
                    // set above the switch.
                    case e_COMMAND_INDEX_t.PUBLIC_MSG1_INDEX:
                    case e_COMMAND_INDEX_t.PUBLIC_MSG2_INDEX:
                    case e_COMMAND_INDEX_t.PUBLIC_MSG3_INDEX:
                    case e_COMMAND_INDEX_t.PUBLIC_MSG4_INDEX:
                    case e_COMMAND_INDEX_t.CMD_INSTALL_PIN:
                    case e_COMMAND_INDEX_t.CMD_PRODUCTION_PIN:
                    case e_COMMAND_INDEX_t.SYS_VERS_INDEX:
                    default:
                        break;
                }
                return;
            }
        }

        /// <summary>
        /// Handles a refused reply for entry u8Index. LedEn keeps its previous state. Each listed
        /// entry's stored field gets a NAK marker of matching width, so later readers can tell
        /// missing data from a real value, and its text box shows STRING_NAK in red.
        /// </summary>
        void Main_MonitoringValueUpdateWhenNAK(byte u8Index)
        {
            // int.MaxValue marks the entry as refused in the table itself; the next positive reply
            // overwrites it.
            mg_asCommand[u8Index].i32ReceivedValue = int.MaxValue;
            switch (mg_asCommand[u8Index].eIndex)
            {
                case e_COMMAND_INDEX_t.INVERTER_SN_INDEX:
                    mg_sInverterInfo.sSn = STRING_NAK;
                    // All 18 raw serial bytes are overwritten, matching the 18 that the positive
                    // path copies.
                    for (int i = 0; i < 18; i++)
                    {
                        mg_au8SerialNumber[i] = UINT8_NAK;
                    }
                    txtBoxSn.Text = STRING_NAK;
                    txtBoxSn.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.MATERIAL_GROUP_INDEX:
                    mg_sInverterInfo.sMaterialGroup = STRING_NAK;
                    txtBoxMatGrp.Text = STRING_NAK;
                    txtBoxMatGrp.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.WRITE_ALL_CONFIG_INDEX:
                    mg_sInverterInfo.u8ConfigStatus = UINT8_NAK;
                    break;
                case e_COMMAND_INDEX_t.OPER_MODE_INDEX:
                    // The mode box shows STRING_NAK here rather than "Unknown Mode", and
                    // Main_ReceivedConfCmdUpdate returns that same text.
                    mg_sInverterInfo.u16OperMode = UINT16_NAK;
                    txtBoxOpMode.Text = STRING_NAK;
                    txtBoxOpMode.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.DEVICE_RUN_STOP:
                    // Main_ReceivedConfCmdUpdate checks for UINT16_NAK in this field and returns
                    // STRING_NAK.
                    mg_sInverterInfo.u16RunStop = UINT16_NAK;
                    break;
                case e_COMMAND_INDEX_t.INVERTER_TYPE_INDEX:
                    mg_sInverterInfo.u16InvType = UINT16_NAK;
                    break;
                case e_COMMAND_INDEX_t.MON_START_INDEX:
                    txtBoxTempFilterBoardNtc1.Text = STRING_NAK;
                    txtBoxTempFilterBoardNtc1.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.TEMP_FILTER_BOARD_NTC2_INDEX:
                    txtBoxTempFilterBoardNtc2.Text = STRING_NAK;
                    txtBoxTempFilterBoardNtc2.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.TEMP_HEATSINK_NTC1_INDEX:
                    txtBoxTempHeatsinkNtc1.Text = STRING_NAK;
                    txtBoxTempHeatsinkNtc1.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.TEMP_HEATSINK_NTC2_INDEX:
                    txtBoxTempHeatsinkNtc2.Text = STRING_NAK;
                    txtBoxTempHeatsinkNtc2.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.TEMP_SYS_BOARD_NTC_INDEX:
                    txtBoxTempSysBoardNtc.Text = STRING_NAK;
                    txtBoxTempSysBoardNtc.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.DC_PV1_VOLT_INDEX:
                    // The raw PV fields receive UINT16_NAK while their boxes turn red.
                    mg_sMeasValue.u16Pv1Volt = UINT16_NAK;
                    txtBoxPv1Volt.Text = STRING_NAK;
                    txtBoxPv1Volt.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.DC_PV1_CURR_INDEX:
                    mg_sMeasValue.u16Pv1Curr = UINT16_NAK;
                    txtBoxPv1Curr.Text = STRING_NAK;
                    txtBoxPv1Curr.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.DC_PV2_VOLT_INDEX:
                    mg_sMeasValue.u16Pv2Volt = UINT16_NAK;
                    txtBoxPv2Volt.Text = STRING_NAK;
                    txtBoxPv2Volt.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.DC_PV2_CURR_INDEX:
                    mg_sMeasValue.u16Pv2Curr = UINT16_NAK;
                    txtBoxPv2Curr.Text = STRING_NAK;
                    txtBoxPv2Curr.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.DC_PV3_VOLT_INDEX:
                    mg_sMeasValue.u16Pv3Volt = UINT16_NAK;
                    txtBoxPv3Volt.Text = STRING_NAK;
                    txtBoxPv3Volt.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.DC_PV3_CURR_INDEX:
                    mg_sMeasValue.u16Pv3Curr = UINT16_NAK;
                    txtBoxPv3Curr.Text = STRING_NAK;
                    txtBoxPv3Curr.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.DC_PV4_VOLT_INDEX:
                    mg_sMeasValue.u16Pv4Volt = UINT16_NAK;
                    txtBoxPv4Volt.Text = STRING_NAK;
                    txtBoxPv4Volt.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.DC_PV4_CURR_INDEX:
                    mg_sMeasValue.u16Pv4Curr = UINT16_NAK;
                    txtBoxPv4Curr.Text = STRING_NAK;
                    txtBoxPv4Curr.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.DC_BUS_VOLT_INDEX:
                    txtBoxBusVolt.Text = STRING_NAK;
                    txtBoxBusVolt.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.DC_RISO_INDEX:
                    txtBoxRiso.Text = STRING_NAK;
                    txtBoxRiso.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.AC_VOLT_INDEX:
                    txtBoxAcVolt.Text = STRING_NAK;
                    txtBoxAcVolt.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.AC_FREQ_INDEX:
                    txtBoxAcFreq.Text = STRING_NAK;
                    txtBoxAcFreq.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.AC_CURR_INDEX:
                    txtBoxAcCurr.Text = STRING_NAK;
                    txtBoxAcCurr.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.AC_POWER_INDEX:
                    txtBoxAcPower.Text = STRING_NAK;
                    txtBoxAcPower.ForeColor = Color.Red;
                    txtBoxInvBriefAcPow.Text = STRING_NAK;
                    txtBoxInvBriefAcPow.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.AC_REPOWER_INDEX:
                    txtBoxAcRePower.Text = STRING_NAK;
                    txtBoxAcRePower.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.AC_PF_INDEX:
                    txtBoxAcPowF.Text = STRING_NAK;
                    txtBoxAcPowF.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.AC_ENERGY_INDEX:
                    txtBoxAcEnergy.Text = STRING_NAK;
                    txtBoxAcEnergy.ForeColor = Color.Red;
                    break;
                case e_COMMAND_INDEX_t.COUNTRY_CODE_INDEX:
                    mg_sInverterInfo.u8CountryCode = UINT8_NAK;
                    break;
                case e_COMMAND_INDEX_t.COUNTRY_CODE_CMD_INDEX:
                    // With UINT8_NAK stored here, Main_CommonBlockUpdateDisplay falls to its
                    // default case and leaves all four grid buttons white, unless the marker
                    // equals one of the grid codes.
                    mg_sInverterInfo.u8CountryCodeCmd = UINT8_NAK;
                    break;
                case e_COMMAND_INDEX_t.CMD_ACCESS_LEVEL:
                    cmd_u8AccessLevel = UINT8_NAK;
                    break;
                case e_COMMAND_INDEX_t.CMD_PRODUCTION_KEY:
                    for (int i = 0; i < 18; i++)
                    {
                        mg_au8ProductionKey[i] = UINT8_NAK;
                    }
                    break;
                case e_COMMAND_INDEX_t.DC_PV1_CURR_REF_INDEX:
                    mg_sInverterInfo.u16Pv1CurrRef = UINT16_NAK;
                    break;
                case e_COMMAND_INDEX_t.DC_PV2_CURR_REF_INDEX:
                    mg_sInverterInfo.u16Pv2CurrRef = UINT16_NAK;
                    break;
                case e_COMMAND_INDEX_t.DC_PV3_CURR_REF_INDEX:
                    mg_sInverterInfo.u16Pv3CurrRef = UINT16_NAK;
                    break;
                case e_COMMAND_INDEX_t.DC_PV4_CURR_REF_INDEX:
                    mg_sInverterInfo.u16Pv4CurrRef = UINT16_NAK;
                    break;
                case e_COMMAND_INDEX_t.OPEN_LOOP_TEST_INDEX:
                    // This field is signed, so it uses int.MaxValue as its marker, the same value
                    // given to i32ReceivedValue.
                    mg_sInverterInfo.i32OpenLoopTestRegister = int.MaxValue;
                    break;
                case e_COMMAND_INDEX_t.AC_VOLTAGE_REF_INDEX:
                    mg_sInverterInfo.u16AcVoltRef = UINT16_NAK;
                    break;
                case e_COMMAND_INDEX_t.POWER_ERR_STATUS_INDEX:
                    // UINT32_NAK in either status word makes Main_CommonBlockUpdateDisplay show
                    // the alarm LED white instead of red.
                    mg_sInverterInfo.u32PowerStatus = UINT32_NAK;
                    break;
                case e_COMMAND_INDEX_t.SAFETY_ERR_STATUS_INDEX:
                    mg_sInverterInfo.u32SafetyStatus = UINT32_NAK;
                    break;
                case e_COMMAND_INDEX_t.POWER_ERR_LAST_INDEX:
                    mg_sInverterInfo.u32PowerStatusLast = UINT32_NAK;
                    break;
                // No stored field is reset for these entries; only i32ReceivedValue changes.
                case e_COMMAND_INDEX_t.DATE_INDEX:
                case e_COMMAND_INDEX_t.TIME_INDEX:
                case e_COMMAND_INDEX_t.SYS_HW_VERS_INDEX:
                case e_COMMAND_INDEX_t.PUBLIC_MSG1_INDEX:
                case e_COMMAND_INDEX_t.PUBLIC_MSG2_INDEX:
                case e_COMMAND_INDEX_t.PUBLIC_MSG3_INDEX:
                case e_COMMAND_INDEX_t.PUBLIC_MSG4_INDEX:
                case e_COMMAND_INDEX_t.CMD_INSTALL_PIN:
                case e_COMMAND_INDEX_t.CMD_PRODUCTION_PIN:
                case e_COMMAND_INDEX_t.SYS_VERS_INDEX:
                default:
                    break;
            }
            return;
        }

        /// <summary>
        /// Repaints the run/stop buttons, the grid-type buttons and the alarm LED from
        /// mg_sInverterInfo alone, sending nothing. It reflects whatever the ACK and NAK handlers
        /// last stored.
        /// </summary>
        void Main_CommonBlockUpdateDisplay()
        {
            // Operation Status function
            if (mg_sInverterInfo.u16RunStop == DEVICE_RUN)
            {
                btnDeviceRun.BackColor = Color.Green;
                btnDeviceStop.BackColor = Color.White;
                txtBoxOpStatus.Text = "Normal Operation";
                ledNormOper.BackColor = Color.Green;
            }
            else if (mg_sInverterInfo.u16RunStop == DEVICE_STOP)
            {
                btnDeviceRun.BackColor = Color.White;
                btnDeviceStop.BackColor = Color.Red;
                txtBoxOpStatus.Text = "Shutdown";
                ledNormOper.BackColor = Color.White;
            }
            else
            {
                // Any value other than DEVICE_RUN and DEVICE_STOP clears both buttons and blanks
                // the status text, a NAK marker included unless it equals one of the two.
                btnDeviceRun.BackColor = Color.White;
                btnDeviceStop.BackColor = Color.White;
                txtBoxOpStatus.Text = "";
                ledNormOper.BackColor = Color.White;
            }

            // Country Code function
            switch (mg_sInverterInfo.u8CountryCodeCmd)
            {
                // GRID_208V_60HZ and its 1547A variant share one button, as do the two 240 V
                // codes; any code not listed leaves all four buttons white.
                case GRID_220V_50HZ:
                    btnGridTypeCn.BackColor = Color.DodgerBlue;
                    btnGridTypeUs208.BackColor = Color.White;
                    btnGridTypeUs240.BackColor = Color.White;
                    btnGridTypeAu.BackColor = Color.White;
                    break;
                case GRID_208V_60HZ:
                case GRID_208V_60HZ_1547A:
                    btnGridTypeCn.BackColor = Color.White;
                    btnGridTypeUs208.BackColor = Color.DodgerBlue;
                    btnGridTypeUs240.BackColor = Color.White;
                    btnGridTypeAu.BackColor = Color.White;
                    break;
                case GRID_240V_60HZ:
                case GRID_240V_60HZ_1547A:
                    btnGridTypeCn.BackColor = Color.White;
                    btnGridTypeUs208.BackColor = Color.White;
                    btnGridTypeUs240.BackColor = Color.DodgerBlue;
                    btnGridTypeAu.BackColor = Color.White;
                    break;
                case GRID_230V_50HZ:
                    btnGridTypeCn.BackColor = Color.White;
                    btnGridTypeUs208.BackColor = Color.White;
                    btnGridTypeUs240.BackColor = Color.White;
                    btnGridTypeAu.BackColor = Color.DodgerBlue;
                    break;
                default:
                    btnGridTypeCn.BackColor = Color.White;
                    btnGridTypeUs208.BackColor = Color.White;
                    btnGridTypeUs240.BackColor = Color.White;
                    btnGridTypeAu.BackColor = Color.White;
                    break;
            }

            // LED_ALARM_WARN
            if ((mg_sInverterInfo.u32PowerStatus == 0) && (mg_sInverterInfo.u32SafetyStatus == 0))
            {
                // The checks run in this order: both words zero gives green; otherwise a NAK
                // marker in either gives white before the red case is reached. For example, a
                // power word of 0 with the safety word at UINT32_NAK gives white, while any other
                // nonzero safety word gives red.
                ledAlarmOrWarn.BackColor = Color.Green;
            }
            else if ((mg_sInverterInfo.u32PowerStatus == UINT32_NAK) || (mg_sInverterInfo.u32SafetyStatus == UINT32_NAK))
            {
                ledAlarmOrWarn.BackColor = Color.White;
            }
            else
            {
                ledAlarmOrWarn.BackColor = Color.Red;
            }
        }

        /**********************************************************************************************************//**
         * \fn	byte Main_GetSizeOfCmdList(byte [] au8List)
         *
         * \brief	Attempt to get size of list. Terminator = Header
         *
         * \date	2018/1/23
         *
         * \return	byte zero = fail
         * 			byte size = success
         **************************************************************************************************************/
        byte Main_GetSizeOfCmdList(byte[] au8List)
        {
            byte u8Return = 0;
            byte u8Length = 0;

            // The loop body is empty and only advances u8Length until the header byte is found or
            // LENGTH_OF_COMMAND_LIST is reached. The element is read before the bound is tested,
            // and read again after the loop, so au8List needs at least LENGTH_OF_COMMAND_LIST plus
            // one entries.
            for (u8Length = 0; (au8List[u8Length] != MARIO_MESSAGE_TYPE_HEADER) && (u8Length < LENGTH_OF_COMMAND_LIST); u8Length++)
            {

            }

            // A list whose header byte sits at position 2 returns 2, the count of entries before
            // it. A list with no header in range returns 0, and so does one that starts with the
            // header, so zero cannot tell an empty list from an unterminated one.
            if (au8List[u8Length] == MARIO_MESSAGE_TYPE_HEADER)
            {
                u8Return = u8Length;
            }
            else
            {
                u8Return = 0;
            }

            return u8Return;
        }

        /**********************************************************************************************************//**
         * \fn	void Main_CopyCmdList(byte [] au8SourceList, byte [] au8DestList)
         *
         * \brief	Main copy command list. Make sure 'au8SourceList' contain terminator "MARIO_MESSAGE_TYPE_HEADER"
         *
         * \date	2018/1/23
         *
         * \param [in,out]	au8SourceList	 	If non-null, the source list.
         * \param [in,out]	au8DestList	If non-null, the destination list.
         **************************************************************************************************************/
        void Main_CopyCmdList(byte[] au8SourceList, byte[] au8DestList)
        {
            byte u8Index = 0;

            // Copies the entries before the header one by one; the destination needs at least as
            // many entries as the source range scanned.
            for (u8Index = 0; (au8SourceList[u8Index] != MARIO_MESSAGE_TYPE_HEADER) && (u8Index < LENGTH_OF_COMMAND_LIST); u8Index++)
            {
                au8DestList[u8Index] = au8SourceList[u8Index];
            }

            // The header is copied too when found, so the destination is itself a terminated list
            // for Main_GetSizeOfCmdList; without a header in range, the copy stops after
            // LENGTH_OF_COMMAND_LIST entries and holds no terminator.
            if (au8SourceList[u8Index] == MARIO_MESSAGE_TYPE_HEADER)
            {
                au8DestList[u8Index] = au8SourceList[u8Index];
            }
        }

        /**********************************************************************************************************//**
         * \fn	byte Main_GetIndexOfCmdList(e_COMMAND_INDEX_t eInputIndex)
         *
         * \brief	Main get index of command list
         *
         * \date	2018/1/23
         *
         * \return	byte 53:fail
         **************************************************************************************************************/
        byte Main_GetIndexOfCmdList(e_COMMAND_INDEX_t eInputIndex)
        {
            byte u8Return = 0;
            byte u8Index = 0;

            // Linear search from entry 0; if two entries share an eIndex, the first one wins.
            for (u8Index = 0; u8Index < LENGTH_OF_COMMAND_LIST; u8Index++)
            {
                if (mg_asCommand[u8Index].eIndex == eInputIndex)
                {
                    break;
                }
            }

            // After a full loop u8Index already equals LENGTH_OF_COMMAND_LIST, so both branches
            // return u8Index; the else only makes the not-found value explicit.
            if (u8Index < LENGTH_OF_COMMAND_LIST)
            {
                u8Return = u8Index;
            }
            else
            {
                u8Return = LENGTH_OF_COMMAND_LIST;
            }

            return u8Return;
        }

        /// <summary>
        /// Builds the text shown for a configuration entry from mg_sInverterInfo. Returns null for
        /// OPEN_LOOP_TEST_INDEX and for any entry not listed.
        /// </summary>
        string Main_ReceivedConfCmdUpdate(e_COMMAND_INDEX_t eIndex)
        {
            string sReturn = null;
            switch (eIndex)
            {
                case e_COMMAND_INDEX_t.INVERTER_TYPE_INDEX:
                    if (mg_sInverterInfo.u16InvType == UINT16_NAK)
                    {
                        sReturn = STRING_NAK;
                    }
                    else if (mg_sInverterInfo.u16InvType == 21)
                    {
                        // A stored type of 21 is shown as "5"; other types print their own number.
                        sReturn = "5";
                    }
                    else
                    {
                        sReturn = mg_sInverterInfo.u16InvType.ToString();
                    }
                    break;
                case e_COMMAND_INDEX_t.OPER_MODE_INDEX:
                    // Reuses the text the ACK or NAK handler put in the mode box, so it is empty
                    // or stale until one of them has run for OPER_MODE_INDEX.
                    sReturn = txtBoxOpMode.Text;
                    break;
                case e_COMMAND_INDEX_t.DC_PV1_CURR_REF_INDEX:
                    // The scale factor is fetched by casting the enum to byte as a table position,
                    // which requires each entry to sit at the position equal to its eIndex value;
                    // Main_GetIndexOfCmdList searches instead and needs no such layout.
                    sReturn = UIntToStringForDisplay(mg_sInverterInfo.u16Pv1CurrRef, mg_asCommand[(byte)e_COMMAND_INDEX_t.DC_PV1_CURR_REF_INDEX].i32ScaleFactor);
                    break;
                case e_COMMAND_INDEX_t.DC_PV2_CURR_REF_INDEX:
                    sReturn = UIntToStringForDisplay(mg_sInverterInfo.u16Pv2CurrRef, mg_asCommand[(byte)e_COMMAND_INDEX_t.DC_PV2_CURR_REF_INDEX].i32ScaleFactor);
                    break;
                case e_COMMAND_INDEX_t.DC_PV3_CURR_REF_INDEX:
                    sReturn = UIntToStringForDisplay(mg_sInverterInfo.u16Pv3CurrRef, mg_asCommand[(byte)e_COMMAND_INDEX_t.DC_PV3_CURR_REF_INDEX].i32ScaleFactor);
                    break;
                case e_COMMAND_INDEX_t.DC_PV4_CURR_REF_INDEX:
                    sReturn = UIntToStringForDisplay(mg_sInverterInfo.u16Pv4CurrRef, mg_asCommand[(byte)e_COMMAND_INDEX_t.DC_PV4_CURR_REF_INDEX].i32ScaleFactor);
                    break;
                case e_COMMAND_INDEX_t.AC_VOLTAGE_REF_INDEX:
                    sReturn = UIntToStringForDisplay(mg_sInverterInfo.u16AcVoltRef, mg_asCommand[(byte)e_COMMAND_INDEX_t.AC_VOLTAGE_REF_INDEX].i32ScaleFactor);
                    break;
                case e_COMMAND_INDEX_t.DEVICE_RUN_STOP:
                    if (mg_sInverterInfo.u16RunStop == DEVICE_RUN)
                    {
                        sReturn = STRING_RUN;
                    }
                    else if (mg_sInverterInfo.u16RunStop == UINT16_NAK)
                    {
                        sReturn = STRING_NAK;
                    }
                    else
                    {
                        // Any value other than DEVICE_RUN and UINT16_NAK reads as STRING_STOP,
                        // including values that Main_CommonBlockUpdateDisplay shows as a blank
                        // status.
                        sReturn = STRING_STOP;
                    }
                    break;
                case e_COMMAND_INDEX_t.OPEN_LOOP_TEST_INDEX:
                    break;
                default:
                    break;
            }
            return sReturn;
        }

        /// <summary>
        /// Clears the button flag, the retry counter and the current configuration index together.
        /// The index takes LENGTH_OF_COMMAND_LIST, the same out-of-range value that
        /// Main_GetIndexOfCmdList returns for no match.
        /// </summary>
        void Main_vResetConfFlagAndIndex()
        {
            main_bButtonClickedFlag = false;
            main_u8CurrentConfIndex = LENGTH_OF_COMMAND_LIST;
            main_i32ConfTryCounter = 0;
        }
    }
}
