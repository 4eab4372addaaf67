/*
 * Runs the diagnosis page, which shows the power, safety and last power status words from
 * mg_sInverterInfo as LEDs and as decoded bit lists. Each call of mg_vDiagnosisPageProcess copies
 * this page's command lists into the shared main lists. It then does either a pending
 * configuration or one update step, and finally redraws the common block, the three LEDs and the
 * decode boxes. A status equal to UINT32_NAK shows as a white LED, the text "NAK" and an empty bit
 * list. Three check boxes choose which of the words fill the two decode boxes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics.Eventing.Reader;


namespace MARIO_GUI
{
    public partial class FormMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Fills the two 32-entry tables that mg_ErrorStatusDecode indexes by bit number, and
        /// blanks the LEDs and text boxes.
        /// </summary>
        private void mg_vDiagnosisPageInit()
        {
            // Command indexes for configuration and for periodic update on this page;
            // mg_vDiagnosisPageProcess copies them into the main lists on every call.
            mg_au8DiagnosisPageConfCmdList = new byte[] { 0, 1, 41, 34, 39, 53 };

            mg_au8DiagnosisPageUpdateCmdList  = new byte[] { 0, 1, 6, 10, 29, 39, 34, 49, 50, 47, 53 };

            // Entry n is the text for bit n of a power status word, so the order must match bit
            // positions. Keep exactly 32 entries, since decoding indexes up to 31.
            mg_asPowerErrorList = new string[]{ "Bit0:  PV Under Voltage;",
                "Bit1:  PV Over Voltage;",
                "Bit2:  Bus Under Voltage (SW);",
                "Bit3:  Bus Over Voltage (SW);",
                "Bit4:  L12 Under Voltage (PWR);",
                "Bit5:  L12 Over Voltage (PWR);",
                "Bit6:  Islanding Detected;",
                "Bit7:  Remote Shutdown;",
                "Bit8:  Safety Relative Function Fault;",
                "Bit9:  Aux Power Under Voltage (PWR);",
                "Bit10: Inverter Over Current (HW);",
                "Bit11: PV1 Over Current (HW);",
                "Bit12: PV2 Over Current (HW);",
                "Bit13: PV3 Over Current (HW);",
                "Bit14: Bus Over Voltage (HW);",
                "Bit15: Backup Mode Setting Conflict;",
                "Bit16: EEPROM Configuration Fail (PWR);",
                "Bit17: DAC Comparator Fail;",
                "Bit18: Phase-Locked Loop Fail;",
                "Bit19: Grid Configuration Ongoing;",
                "Bit20: Reserved;",
                "Bit21: Internal Communication Fail;",
                "Bit22: Synchronous Voltage Build Fail;",
                "Bit23: Inverter Type Configuration Fault;",
                "Bit24: Grid Instantaneous Over Voltage;",
                "Bit25: Backup Over Temperature;",
                "Bit26: Over Load Protection;",
                "Bit27: Grid Transfer_WHB;",
                "Bit28: Reserved;",
                "Bit29: Reserved;",
                "Bit30: Reserved;",
                "Bit31: Reserved;"
            };

            // Same layout for the safety status word: entry n names bit n, 32 entries in all.
            mg_asSafetyErrorList = new string[]{ "Bit0:  L1N Over Voltage;",
                "Bit1:  L1N under voltage;",
                "Bit2:  L2N Over Voltage;",
                "Bit3:  L2N Under Voltage;",
                "Bit4:  L12 Over Voltage;",
                "Bit5:  L12 Under Voltage;",
                "Bit6:  Over Frequency;",
                "Bit7:  Under Frequency;",
                "Bit8:  Software Version Conflict;",
                "Bit9:  Flash Operation Fail;",
                "Bit10: Ground Fault (ISO);",
                "Bit11: RCD Selftest Fail;",
                "Bit12: Ground Fault (RCD);",
                "Bit13: Relay Selftest Fail;",
                "Bit14: Arc Selftest Fail;",
                "Bit15: Arc Fault Detected (Auto reset);",
                "Bit16: Aux Power Voltage Abnormal (SAF);",
                "Bit17: Temperature Sensor Abnormal (SAF);",
                "Bit18: Over Temperature;",
                "Bit19: Under Temperature;",
                "Bit20: Microelectronic Fault;",
                "Bit21: Neutral Line Detection Fail;",
                "Bit22: Grid Reconnection Fail;",
                "Bit23: Arc Warning;",
                "Bit24: Arc Fault Detected (Manual reset);",
                "Bit25: Reserved;",
                "Bit26: Reserved;",
                "Bit27: Reserved;",
                "Bit28: Reserved;",
                "Bit29: Reserved;",
                "Bit30: Reserved;",
                "Bit31: Reserved;"
            };

            // White is the colour mg_DiagnosisPageOverviewDisplay gives a UINT32_NAK status, so
            // the LEDs start out looking like that state.
            ledDiagnosisPagePowErr.BackColor = Color.White;
            ledDiagnosisPageSafErr.BackColor = Color.White;
            ledDiagnosisPagePowErrLast.BackColor = Color.White;

            txtBoxDiagnosisPageErrData1.Text = null;
            txtBoxDiagnosisPageErrData2.Text = null;
            txtBoxDiagnosisPageErrList1.Text = null;
            txtBoxDiagnosisPageErrList2.Text = null;


        }

        /// <summary>
        /// A configuration click calls Main_PageConfigureSingleCmd again on each call until the
        /// index counts as configured. Unlike the debug tool page, there is no round to stop and no
        /// timeout log here.
        /// </summary>
        private void mg_vDiagnosisPageProcess()
        {
            // The lists are copied on every call because the debug tool page writes its own lists
            // into these same main lists.
            main_u8TotalConfIndexNum  = Main_GetSizeOfCmdList( mg_au8DiagnosisPageConfCmdList );
            main_u8TotalUpdateIndexNum  = Main_GetSizeOfCmdList( mg_au8DiagnosisPageUpdateCmdList );
            Main_CopyCmdList( mg_au8DiagnosisPageConfCmdList, main_au8ConfCmdList );
            Main_CopyCmdList( mg_au8DiagnosisPageUpdateCmdList, main_au8UpdateCmdList );

            if (main_bButtonClickedFlag == true)
            {
                if (Main_CmdConfiguredJudge((e_COMMAND_INDEX_t)main_u8CurrentConfIndex))
                {
                    Main_vResetConfFlagAndIndex();
                }
                else
                {
                    Main_PageConfigureSingleCmd((e_COMMAND_INDEX_t)main_u8CurrentConfIndex, main_i32CurrentConfIndexWriteValue, DEFAULT_CONF_TRY_TIMES);
                }
            }
            else
            {
                mg_DiagnosisPageUpdateProcess();
            }
            // The three displays run after either path and read whatever mg_sInverterInfo holds at
            // that moment, so they keep refreshing during configuration too.
            Main_CommonBlockUpdateDisplay();
            mg_DiagnosisPageOverviewDisplay();
            mg_DiagnosisPageErrDecodeDisplay();
        }

        /// <summary>
        /// main_bPageUpdateCycleFlag is cleared in the same step in which it is counted, so each
        /// time it is raised adds one to main_i32UpdateCycleCnt, however many calls come in
        /// between.
        /// </summary>
        private void mg_DiagnosisPageUpdateProcess()
        {
            if (main_bPageUpdateCycleFlag == true)
            {
                main_bPageUpdateCycleFlag = false;
                main_i32UpdateCycleCnt++;

            }

            Main_PageUpdateProcess();

            if (debug_bReportDisEna == false)
            {
                LogMain("Update is ongoing, Cycle Counter = " + main_i32UpdateCycleCnt);
                LogAux("");
            }
        }

        /// <summary>
        /// Each LED follows one status word: 0 gives green, UINT32_NAK gives white, and any other
        /// value gives red. Example: a u32PowerStatus of 0x4 turns the power LED red.
        /// </summary>
        private void mg_DiagnosisPageOverviewDisplay()
        {
            if (mg_sInverterInfo.u32PowerStatus == 0)
            {
                ledDiagnosisPagePowErr.BackColor = Color.Green;
            }
            else if (mg_sInverterInfo.u32PowerStatus == UINT32_NAK)
            {
                ledDiagnosisPagePowErr.BackColor = Color.White;
            }
            else
            {
                ledDiagnosisPagePowErr.BackColor = Color.Red;
            }

            if (mg_sInverterInfo.u32SafetyStatus == 0)
            {
                ledDiagnosisPageSafErr.BackColor = Color.Green;
            }
            else if (mg_sInverterInfo.u32SafetyStatus == UINT32_NAK)
            {
                ledDiagnosisPageSafErr.BackColor = Color.White;
            }
            else
            {
                ledDiagnosisPageSafErr.BackColor = Color.Red;
            }

            if (mg_sInverterInfo.u32PowerStatusLast == 0)
            {
                ledDiagnosisPagePowErrLast.BackColor = Color.Green;
            }
            else if (mg_sInverterInfo.u32PowerStatusLast == UINT32_NAK)
            {
                ledDiagnosisPagePowErrLast.BackColor = Color.White;
            }
            else
            {
                ledDiagnosisPagePowErrLast.BackColor = Color.Red;
            }
        }

        /// <summary>
        /// Fills at most two boxes from three check boxes, taken in the order power, safety, last
        /// power. The first checked word goes to box 1, the next to box 2, and an unused box is
        /// hidden. With all three checked, the last power word is left out, which
        /// mg_DiagnosisDisplayItemSelectChanged warns about.
        /// </summary>
        private void mg_DiagnosisPageErrDecodeDisplay()
        {
            if (checkBoxDiagnosisPagePowErr.Checked == true)
            {
                grpBoxtxtBoxDiagnosisPageErrStatus1.Visible = true;
                grpBoxtxtBoxDiagnosisPageErrStatus1.Text = "Power Error Status:";
                if (mg_sInverterInfo.u32PowerStatus != UINT32_NAK)
                {
                    // The data box shows the raw word through Uint32ToBinaryString, or the text
                    // "NAK" for UINT32_NAK.
                    txtBoxDiagnosisPageErrData1.Text = Uint32ToBinaryString(mg_sInverterInfo.u32PowerStatus);
                }
                else
                {
                    txtBoxDiagnosisPageErrData1.Text = "NAK";
                }
                // mg_ErrorStatusDecode returns null for UINT32_NAK and for a word with no bits
                // listed, so the list box is then empty.
                txtBoxDiagnosisPageErrList1.Text = mg_ErrorStatusDecode(mg_sInverterInfo.u32PowerStatus);

                if (checkBoxDiagnosisPageSafErr.Checked == true)
                {
                    grpBoxtxtBoxDiagnosisPageErrStatus2.Visible = true;
                    grpBoxtxtBoxDiagnosisPageErrStatus2.Text = "Safety Error Status:";
                    if (mg_sInverterInfo.u32SafetyStatus != UINT32_NAK)
                    {
                        txtBoxDiagnosisPageErrData2.Text = Uint32ToBinaryString(mg_sInverterInfo.u32SafetyStatus);
                    }
                    else
                    {
                        txtBoxDiagnosisPageErrData2.Text = "NAK";
                    }
                    // The safety word is decoded with bSafety set, so it uses the safety table
                    // even when it equals a power word.
                    txtBoxDiagnosisPageErrList2.Text = mg_ErrorStatusDecode(mg_sInverterInfo.u32SafetyStatus, true);
                }else if (checkBoxDiagnosisPagePowErrLast.Checked == true)
                {
                    grpBoxtxtBoxDiagnosisPageErrStatus2.Visible = true;
                    grpBoxtxtBoxDiagnosisPageErrStatus2.Text = "Power Error Status Last:";
                    if (mg_sInverterInfo.u32PowerStatusLast != UINT32_NAK)
                    {
                        txtBoxDiagnosisPageErrData2.Text = Uint32ToBinaryString(mg_sInverterInfo.u32PowerStatusLast);
                    }
                    else
                    {
                        txtBoxDiagnosisPageErrData2.Text = "NAK";
                    }
                    // The last power word is decoded without bSafety and matches the power table
                    // through u32PowerStatusLast.
                    txtBoxDiagnosisPageErrList2.Text = mg_ErrorStatusDecode(mg_sInverterInfo.u32PowerStatusLast);
                }
                else
                {
                    grpBoxtxtBoxDiagnosisPageErrStatus2.Visible = false;
                }


            }
            else if (checkBoxDiagnosisPageSafErr.Checked == true)
            {
                grpBoxtxtBoxDiagnosisPageErrStatus1.Visible = true;
                grpBoxtxtBoxDiagnosisPageErrStatus1.Text = "Safety Error Status:";
                if (mg_sInverterInfo.u32SafetyStatus != UINT32_NAK)
                {
                    txtBoxDiagnosisPageErrData1.Text = Uint32ToBinaryString(mg_sInverterInfo.u32SafetyStatus);
                }
                else
                {
                    txtBoxDiagnosisPageErrData1.Text = "NAK";
                }
                txtBoxDiagnosisPageErrList1.Text = mg_ErrorStatusDecode(mg_sInverterInfo.u32SafetyStatus, true);


                if (checkBoxDiagnosisPagePowErrLast.Checked == true)
                {
                    grpBoxtxtBoxDiagnosisPageErrStatus2.Visible = true;
                    grpBoxtxtBoxDiagnosisPageErrStatus2.Text = "Power Error Status Last:";
                    if (mg_sInverterInfo.u32PowerStatusLast != UINT32_NAK)
                    {
                        txtBoxDiagnosisPageErrData2.Text = Uint32ToBinaryString(mg_sInverterInfo.u32PowerStatusLast);
                    }
                    else
                    {
                        txtBoxDiagnosisPageErrData2.Text = "NAK";
                    }
                    txtBoxDiagnosisPageErrList2.Text = mg_ErrorStatusDecode(mg_sInverterInfo.u32PowerStatusLast);
                }
                else
                {
                    grpBoxtxtBoxDiagnosisPageErrStatus2.Visible = false;
                }
            }
            else if (checkBoxDiagnosisPagePowErrLast.Checked == true)
            {
                grpBoxtxtBoxDiagnosisPageErrStatus1.Visible = true;
                grpBoxtxtBoxDiagnosisPageErrStatus1.Text = "Power Error Status Last:";
                if (mg_sInverterInfo.u32PowerStatusLast != UINT32_NAK)
                {
                    txtBoxDiagnosisPageErrData1.Text = Uint32ToBinaryString(mg_sInverterInfo.u32PowerStatusLast);
                }
                else
                {
                    txtBoxDiagnosisPageErrData1.Text = "NAK";
                }
                txtBoxDiagnosisPageErrList1.Text = mg_ErrorStatusDecode(mg_sInverterInfo.u32PowerStatusLast);
                // The last power word alone always fills box 1, so box 2 is hidden.
                grpBoxtxtBoxDiagnosisPageErrStatus2.Visible = false;
            }
            else
            {
                grpBoxtxtBoxDiagnosisPageErrStatus1.Visible = false;
                grpBoxtxtBoxDiagnosisPageErrStatus2.Visible = false;
            }

        }

        /// <summary>
        /// The table is chosen by comparing the value to the current status fields. A safety word
        /// is passed with bSafety, so it is listed with safety texts even when it equals a power
        /// word.
        /// </summary>
        private string mg_ErrorStatusDecode(UInt32 errorStatus, bool bSafety = false)
        {

            // The result stays null when no bit is listed; assigning null to a text box's Text
            // leaves it empty.
            string errorList = null;
            Byte i = 0;

            // Example: a power word of 0x5 (bits 0 and 2) yields the Bit0 "PV Under Voltage"
            // entry, then the Bit2 "Bus Under Voltage (SW)" entry, each followed by a line break.
            if( !bSafety && ((errorStatus == mg_sInverterInfo.u32PowerStatus) || (errorStatus == mg_sInverterInfo.u32PowerStatusLast)) )
            {
                for (i = 0; i < 32; i++)
                {
                    if ( (errorStatus & (1 << i)) == (1 << i) )
                    {
                        errorList = errorList + mg_asPowerErrorList[i] + Environment.NewLine;
                    }
                    
                }               
            }
            else if (errorStatus == mg_sInverterInfo.u32SafetyStatus)
            {
                // Reached when bSafety is set or the value matches neither power field. A value
                // that also differs from u32SafetyStatus leaves the result null.
                for (i = 0; i < 32; i++)
                {
                    if ((errorStatus & (1 << i)) == (1 << i))
                    {
                        errorList = errorList + mg_asSafetyErrorList[i] + Environment.NewLine;
                    }
                    
                }
            }

            // UINT32_NAK is cleared after the loops because it can equal a status field and would
            // otherwise have its set bits listed as errors.
            if(errorStatus == UINT32_NAK)
            {
                errorList = null;
            }

            return errorList;


        }

        /// <summary>
        /// Only warns and changes no check box. With all three checked, the decode display then
        /// leaves out the last power word.
        /// </summary>
        private void mg_DiagnosisDisplayItemSelectChanged(System.Object sender, System.EventArgs e)
        {
            if ((checkBoxDiagnosisPagePowErr.Checked == true) && (checkBoxDiagnosisPageSafErr.Checked == true) && (checkBoxDiagnosisPagePowErrLast.Checked == true))
            {
                MessageBox.Show(this, "Maximum display item is 2, please check!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

    }
}
