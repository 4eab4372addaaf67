/*
 * Drives the monitoring page. Init builds its configure and poll command lists and blanks the
 * readouts; Process installs those lists into the shared main_ fields on every pass, then either
 * advances a pending configuration write or runs one polling step. Unlike the test pages, a
 * pending write here changes no label, so the page shows no waiting or time-out text. The polling
 * step also recolours the alarm LED for main_u8CurrentIndex from that command's LedEn flag in
 * mg_asCommand, one LED per call.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        private void mg_vMonitoringPageInit()
        {
            // Commands Process may configure from this page; Main_GetSizeOfCmdList turns the
            // array's length into main_u8TotalConfIndexNum.
            mg_au8MonitoringPageConfCmdList = new
                byte[]
            {
                0, 1, 41, 34, 39, 53
            };
            // Command indices polled on this page.
            mg_au8MonitoringPageUpdateCmdList = new
                byte[]
                {
                0, 1, 6, 10, 39,
                11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21,
                22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32,
                34, 49, 50, 53
                };

            // Readouts start blank; nothing in this file writes them again, so any later text
            // comes from the shared Main_ routines.
            txtBoxSn.Text = "";
            txtBoxMatGrp.Text = "";
            txtBoxOpStatus.Text = "";
            txtBoxOpMode.Text = "";
            txtBoxInvBriefAcPow.Text = "";
            
            txtBoxTempFilterBoardNtc1.Text = "";
            txtBoxTempFilterBoardNtc2.Text = "";
            txtBoxTempHeatsinkNtc1.Text = "";
            txtBoxTempHeatsinkNtc2.Text = "";
            txtBoxTempSysBoardNtc.Text = "";

            txtBoxPv1Volt.Text = "";
            txtBoxPv1Curr.Text = "";
            txtBoxPv2Volt.Text = "";
            txtBoxPv2Curr.Text = "";
            txtBoxPv3Volt.Text = "";
            txtBoxPv3Curr.Text = "";
            txtBoxPv4Volt.Text = "";
            txtBoxPv4Curr.Text = "";
            txtBoxBusVolt.Text = "";
            txtBoxRiso.Text = "";

            txtBoxAcVolt.Text = "";
            txtBoxAcFreq.Text = "";
            txtBoxAcCurr.Text = "";
            txtBoxAcPower.Text = "";
            txtBoxAcRePower.Text = "";
            txtBoxAcPowF.Text = "";
            txtBoxAcEnergy.Text = "";
        }

        private void mg_vMonitoringPageProcess()
        {
            // Re-installed on every pass, so the shared lists belong to this page even right after
            // another page's Process has run.
            main_u8TotalConfIndexNum = 
                Main_GetSizeOfCmdList(mg_au8MonitoringPageConfCmdList);

            main_u8TotalUpdateIndexNum =
                Main_GetSizeOfCmdList(mg_au8MonitoringPageUpdateCmdList);

            Main_CopyCmdList(mg_au8MonitoringPageConfCmdList, main_au8ConfCmdList);

            Main_CopyCmdList(mg_au8MonitoringPageUpdateCmdList, main_au8UpdateCmdList);

            // While a configuration request is pending, polling and the LED refresh are both
            // skipped.
            if(main_bButtonClickedFlag)
            {
                // If the current index is judged configured, the request is reset. Otherwise the
                // stored value is sent again with DEFAULT_CONF_TRY_TIMES as the limit, and
                // main_i32ConfTryCounter is not checked on this page.
                if(Main_CmdConfiguredJudge((e_COMMAND_INDEX_t)main_u8CurrentConfIndex))
                {
                    Main_vResetConfFlagAndIndex();
                }
                else
                {
                    Main_PageConfigureSingleCmd((e_COMMAND_INDEX_t)main_u8CurrentConfIndex, 
                        main_i32CurrentConfIndexWriteValue, 
                        DEFAULT_CONF_TRY_TIMES);
                }
            }
            else
            {
                mg_MonitoringPageUpdateProcess();
            }

            // The shared display refresh runs after either branch, so it sees the state the
            // configure or poll step left behind.
            Main_CommonBlockUpdateDisplay();

        }

        private void mg_MonitoringPageUpdateProcess()
        {
            // Once per flagged cycle this clears the flag, counts the cycle and wipes the status
            // label, leaving its colour green for any text set later.
            if (main_bPageUpdateCycleFlag == true)
            {
                main_bPageUpdateCycleFlag = false;
                main_i32UpdateCycleCnt++;
                labelMonitoringStatus.Text = "";
                labelMonitoringStatus.ForeColor = Color.Green;
            }

            // Main_PageUpdateProcess runs before the LED refresh, so mg_LedStatusUpdate reads
            // main_u8CurrentIndex and LedEn as that call leaves them.
            Main_PageUpdateProcess();

            //LED STATUS LIGHT UPDATE
            mg_LedStatusUpdate();

            // Logs on every pass while debug_bReportDisEna is not true; the counter shown moves
            // only when a new cycle is flagged.
            if (debug_bReportDisEna != true)
            {
                LogMain("Update is ongoing, Cycle Counter = " + main_i32UpdateCycleCnt);

                LogAux("");
            }
        }

        /// <summary>
        /// Sets one LED per call: the case matching main_u8CurrentIndex paints its LED red when
        /// that command's LedEn is TRUE and white otherwise. Other LEDs keep their last colour, so
        /// the panel is refreshed piecemeal as the current index changes between calls. The same
        /// byte both indexes mg_asCommand and, once cast, selects the case.
        /// </summary>
        private void mg_LedStatusUpdate()
        {
            // Indices with no case here fall to default and change nothing.
            switch ((e_COMMAND_INDEX_t)main_u8CurrentIndex)
            {
                // ledFilterBoardNtc1 is driven by the command at MON_START_INDEX; renumbering that
                // enum member changes which command's LedEn lights it.
                case e_COMMAND_INDEX_t.MON_START_INDEX:
                    {
                        // LedEn is compared to e_bool_t.TRUE, so any other e_bool_t value, not
                        // only FALSE, gives white.
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledFilterBoardNtc1.BackColor = Color.Red;
                        }
                        else
                        {
                            ledFilterBoardNtc1.BackColor = Color.White;
                        }
                        break;
                    }

                // Adding an LED means adding a case keyed on its command index with the same
                // red-on-TRUE, white-otherwise test; an index without a case leaves its LED at its
                // last colour.
                case e_COMMAND_INDEX_t.TEMP_FILTER_BOARD_NTC2_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledFilterBoardNtc2.BackColor = Color.Red;
                        }
                        else
                        {
                            ledFilterBoardNtc2.BackColor = Color.White;
                        }
                        break;
                    }

                // Heatsink and filter-board cases read mg_asCommand at main_u8CurrentIndex, which
                // here equals the case's own enum value, so the flag always comes from the
                // matching command.
                case e_COMMAND_INDEX_t.TEMP_HEATSINK_NTC1_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledHeatsinkNtc1.BackColor = Color.Red;
                        }
                        else
                        {
                            ledHeatsinkNtc1.BackColor = Color.White;
                        }
                        break;
                    }

                case e_COMMAND_INDEX_t.TEMP_HEATSINK_NTC2_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledHeatsinkNtc2.BackColor = Color.Red;
                        }
                        else
                        {
                            ledHeatsinkNtc2.BackColor = Color.White;
                        }
                        break;
                    }

                // White means only that LedEn is not TRUE; the test says nothing about whether a
                // fresh reading arrived for this command.
                case e_COMMAND_INDEX_t.TEMP_SYS_BOARD_NTC_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledSysBoardNtc.BackColor = Color.Red;
                        }
                        else
                        {
                            ledSysBoardNtc.BackColor = Color.White;
                        }
                        break;
                    }

                // Each PV string has separate voltage and current LEDs, so PV1 to PV4 take eight
                // cases keyed on their own VOLT and CURR indices.
                case e_COMMAND_INDEX_t.DC_PV1_VOLT_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledPv1Volt.BackColor = Color.Red;
                        }
                        else
                        {
                            ledPv1Volt.BackColor = Color.White;
                        }
                        break;
                    }

                case e_COMMAND_INDEX_t.DC_PV1_CURR_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledPv1Curr.BackColor = Color.Red;
                        }
                        else
                        {
                            ledPv1Curr.BackColor = Color.White;
                        }
                        break;
                    }

                case e_COMMAND_INDEX_t.DC_PV2_VOLT_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledPv2Volt.BackColor = Color.Red;
                        }
                        else
                        {
                            ledPv2Volt.BackColor = Color.White;
                        }
                        break;
                    }

                case e_COMMAND_INDEX_t.DC_PV2_CURR_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledPv2Curr.BackColor = Color.Red;
                        }
                        else
                        {
                            ledPv2Curr.BackColor = Color.White;
                        }
                        break;
                    }

                case e_COMMAND_INDEX_t.DC_PV3_VOLT_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledPv3Volt.BackColor = Color.Red;
                        }
                        else
                        {
                            ledPv3Volt.BackColor = Color.White;
                        }
                        break;
                    }

                case e_COMMAND_INDEX_t.DC_PV3_CURR_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledPv3Curr.BackColor = Color.Red;
                        }
                        else
                        {
                            ledPv3Curr.BackColor = Color.White;
                        }
                        break;
                    }

                // PV4 closes the DC string group; like the other strings, its voltage and current
                // LEDs change on separate calls, since only one case runs per call.
                case e_COMMAND_INDEX_t.DC_PV4_VOLT_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledPv4Volt.BackColor = Color.Red;
                        }
                        else
                        {
                            ledPv4Volt.BackColor = Color.White;
                        }
                        break;
                    }

                case e_COMMAND_INDEX_t.DC_PV4_CURR_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledPv4Curr.BackColor = Color.Red;
                        }
                        else
                        {
                            ledPv4Curr.BackColor = Color.White;
                        }
                        break;
                    }

                // The bus-voltage and DC_RISO_INDEX LEDs sit outside the PV groups but follow the
                // same LedEn rule.
                case e_COMMAND_INDEX_t.DC_BUS_VOLT_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledBusVolt.BackColor = Color.Red;
                        }
                        else
                        {
                            ledBusVolt.BackColor = Color.White;
                        }
                        break;
                    }

                case e_COMMAND_INDEX_t.DC_RISO_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledRiso.BackColor = Color.Red;
                        }
                        else
                        {
                            ledRiso.BackColor = Color.White;
                        }
                        break;
                    }

                // AC-side cases, from AC_VOLT_INDEX through AC_ENERGY_INDEX, each own one LED and
                // are refreshed only on a call where that index is current.
                case e_COMMAND_INDEX_t.AC_VOLT_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledAcVolt.BackColor = Color.Red;
                        }
                        else
                        {
                            ledAcVolt.BackColor = Color.White;
                        }
                        break;
                    }

                case e_COMMAND_INDEX_t.AC_FREQ_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledAcFreq.BackColor = Color.Red;
                        }
                        else
                        {
                            ledAcFreq.BackColor = Color.White;
                        }
                        break;
                    }

                case e_COMMAND_INDEX_t.AC_CURR_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledAcCurr.BackColor = Color.Red;
                        }
                        else
                        {
                            ledAcCurr.BackColor = Color.White;
                        }
                        break;
                    }

                case e_COMMAND_INDEX_t.AC_POWER_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledAcPower.BackColor = Color.Red;
                        }
                        else
                        {
                            ledAcPower.BackColor = Color.White;
                        }
                        break;
                    }

                case e_COMMAND_INDEX_t.AC_REPOWER_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledAcRePower.BackColor = Color.Red;
                        }
                        else
                        {
                            ledAcRePower.BackColor = Color.White;
                        }
                        break;
                    }

                case e_COMMAND_INDEX_t.AC_PF_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledAcPowF.BackColor = Color.Red;
                        }
                        else
                        {
                            ledAcPowF.BackColor = Color.White;
                        }
                        break;
                    }

                // The energy LED is the last of 22 LED cases in this switch.
                case e_COMMAND_INDEX_t.AC_ENERGY_INDEX:
                    {
                        if (mg_asCommand[main_u8CurrentIndex].LedEn == e_bool_t.TRUE)
                        {
                            ledAcEnergy.BackColor = Color.Red;
                        }
                        else
                        {
                            ledAcEnergy.BackColor = Color.White;
                        }
                        break;
                    }

                // Unmapped indices leave every LED as it was; no LED is reset to white here.
                default:
                    {
                        break;
                    }
            }
        }
    }// FormMain
}
