/*
 * Drives the grid-connected test page on each pass. Process installs the page's configure and poll
 * command lists into the shared main_ fields, then either pushes one pending configuration write
 * or runs one polling step, and finally refreshes the page from the shared received values.
 * mg_vGridConnTestPageInit must run first, because Process copies the two arrays it creates. While
 * main_bButtonClickedFlag is set, polling is skipped until Main_CmdConfiguredJudge accepts the
 * pending index.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        
        private void mg_vGridConnTestPageInit()
        {
            // Index lists handed to the shared Main_ routines by mg_vGridConnTestPageProcess;
            // their lengths become main_u8TotalConfIndexNum and main_u8TotalUpdateIndexNum.
            mg_au8GridConnTestPageConfCmdList = new
                byte[]
            {
                0, 1, 41, 10, 34,
                42, 43, 44, 45,
                39, 53
            };

            mg_au8GridConnTestPageUpdateCmdList = new
                byte[]
                {
                0, 1, 6, 10, 29, 39, 41,
                42, 43, 44, 45,
                16, 18, 20, 22,
                34, 49, 50, 53
                };

            // Blank every readout and mark the page stale in red; Process overwrites these boxes
            // and the run/stop button text on its first pass.
            txtBoxGridConnPagePv1Volt.Text = "";
            txtBoxGridConnPagePv2Volt.Text = "";
            txtBoxGridConnPagePv3Volt.Text = "";
            txtBoxGridConnPagePv4Volt.Text = "";            
            txtBoxGridConnPageReceivedType.Text = "";
            txtBoxGridConnPageOperMode.Text = "";            
            txtBoxGridConnPageDcCurrRef1Received.Text = "";
            txtBoxGridConnPageDcCurrRef2Received.Text = "";
            txtBoxGridConnPageDcCurrRef3Received.Text = "";
            txtBoxGridConnPageDcCurrRef4Received.Text = "";            
            txtBoxGridConnPageRunStop.Text = "";
            btnGridConnPageRunStopSet.Text = STRING_RUN;
            labelGridConnTestMonStatus.Text = STRING_STATUS_OUT_OF_DATE;
            labelGridConnTestMonStatus.ForeColor = Color.Red;            
            // Starts on the communication time-out text; in this file only the configuration
            // branch of Process rewrites this label.
            labelGridConnPageInfo.Text = STRING_COMM_TIME_OUT;
        }

        private void mg_vGridConnTestPageProcess()
        {
            // Counts are set and lists copied on every pass, so after this call the shared fields
            // hold this page's lists, replacing any other page's.
            main_u8TotalConfIndexNum =
                Main_GetSizeOfCmdList(mg_au8GridConnTestPageConfCmdList);

            main_u8TotalUpdateIndexNum =
                Main_GetSizeOfCmdList(mg_au8GridConnTestPageUpdateCmdList);

            Main_CopyCmdList(mg_au8GridConnTestPageConfCmdList, main_au8ConfCmdList);

            Main_CopyCmdList(mg_au8GridConnTestPageUpdateCmdList, main_au8UpdateCmdList);

            if (main_bButtonClickedFlag)
            {
                // When Main_CmdConfiguredJudge accepts the current index, the request is reset
                // through Main_vResetConfFlagAndIndex and nothing is sent on this pass.
                if (Main_CmdConfiguredJudge((e_COMMAND_INDEX_t)main_u8CurrentConfIndex))
                {
                    Main_vResetConfFlagAndIndex();
                }
                else
                {
                    Main_PageConfigureSingleCmd((e_COMMAND_INDEX_t)main_u8CurrentConfIndex,
                        main_i32CurrentConfIndexWriteValue,
                        DEFAULT_CONF_TRY_TIMES);

                    // Main_PageConfigureSingleCmd was given DEFAULT_CONF_TRY_TIMES as its limit;
                    // below it the page shows waiting, at or above it time-out. With a limit of 3,
                    // a counter of 2 shows waiting and 3 shows time-out.
                    if (main_i32ConfTryCounter < DEFAULT_CONF_TRY_TIMES)
                    {
                        labelGridConnPageInfo.Text = STRING_WAITING_FOR_CONFIGURATION_COMPLETE;
                        labelGridConnPageInfo.ForeColor = Color.Red;
                        labelGridConnTestMonStatus.Text = STRING_WAITING_FOR_CONFIGURATION_COMPLETE;
                        labelGridConnTestMonStatus.ForeColor = Color.Red;
                    }
                    else
                    {
                        labelGridConnPageInfo.Text = STRING_CONF_TIME_OUT;
                        labelGridConnPageInfo.ForeColor = Color.Red;
                        labelGridConnTestMonStatus.Text = STRING_CONF_TIME_OUT;
                        labelGridConnTestMonStatus.ForeColor = Color.Red;
                    }
                }
            }
            else
            {
                mg_GridConnTestPageUpdateProcess();
            }

            // Runs in both branches, so received values keep refreshing while a configuration
            // write is pending.
            Main_CommonBlockUpdateDisplay();
            txtBoxGridConnPageReceivedType.Text = Main_ReceivedConfCmdUpdate(e_COMMAND_INDEX_t.INVERTER_TYPE_INDEX);
            txtBoxGridConnPageOperMode.Text = Main_ReceivedConfCmdUpdate(e_COMMAND_INDEX_t.OPER_MODE_INDEX);
            txtBoxGridConnPageDcCurrRef1Received.Text = Main_ReceivedConfCmdUpdate(e_COMMAND_INDEX_t.DC_PV1_CURR_REF_INDEX);
            txtBoxGridConnPageDcCurrRef2Received.Text = Main_ReceivedConfCmdUpdate(e_COMMAND_INDEX_t.DC_PV2_CURR_REF_INDEX);
            txtBoxGridConnPageDcCurrRef3Received.Text = Main_ReceivedConfCmdUpdate(e_COMMAND_INDEX_t.DC_PV3_CURR_REF_INDEX);
            txtBoxGridConnPageDcCurrRef4Received.Text = Main_ReceivedConfCmdUpdate(e_COMMAND_INDEX_t.DC_PV4_CURR_REF_INDEX);            
            txtBoxGridConnPageRunStop.Text = Main_ReceivedConfCmdUpdate(e_COMMAND_INDEX_t.DEVICE_RUN_STOP);
            // The button offers the opposite of the reported state: u16RunStop equal to DEVICE_RUN
            // reads STRING_STOP, any other value reads STRING_RUN.
            btnGridConnPageRunStopSet.Text = ((mg_sInverterInfo.u16RunStop == DEVICE_RUN) ? STRING_STOP : STRING_RUN);

            // Each raw 16-bit PV voltage is formatted with the i32ScaleFactor of its own voltage
            // command entry in mg_asCommand.
            txtBoxGridConnPagePv1Volt.Text = UIntToStringForDisplay(mg_sMeasValue.u16Pv1Volt,
                mg_asCommand[(int)e_COMMAND_INDEX_t.DC_PV1_VOLT_INDEX].i32ScaleFactor);
            txtBoxGridConnPagePv2Volt.Text = UIntToStringForDisplay(mg_sMeasValue.u16Pv2Volt,
                mg_asCommand[(int)e_COMMAND_INDEX_t.DC_PV2_VOLT_INDEX].i32ScaleFactor);
            txtBoxGridConnPagePv3Volt.Text = UIntToStringForDisplay(mg_sMeasValue.u16Pv3Volt,
                mg_asCommand[(int)e_COMMAND_INDEX_t.DC_PV3_VOLT_INDEX].i32ScaleFactor);
            txtBoxGridConnPagePv4Volt.Text = UIntToStringForDisplay(mg_sMeasValue.u16Pv4Volt,
                mg_asCommand[(int)e_COMMAND_INDEX_t.DC_PV4_VOLT_INDEX].i32ScaleFactor);

        }

        private void mg_GridConnTestPageUpdateProcess()
        {        
            // The cycle flag is consumed here, so main_i32UpdateCycleCnt rises once per flagged
            // cycle however many passes run in between.
            if (main_bPageUpdateCycleFlag == true)
            {
                main_bPageUpdateCycleFlag = false;
                main_i32UpdateCycleCnt++;                
            }

            Main_PageUpdateProcess();

            // Logs on every pass unless debug_bReportDisEna is true, not once per cycle.
            if (debug_bReportDisEna != true)
            {
                LogMain("Update is ongoing, Cycle Counter = " + main_i32UpdateCycleCnt);
                LogAux("");
            }
        }
    }// FormMain
}
