/*
 * Drives the stand-alone test page. Init builds its configure and poll command lists and resets
 * the readouts, button and labels; Process installs those lists into the shared main_ fields on
 * every pass, then either advances a pending configuration write or runs one polling step. On each
 * flagged cycle, the polling step picks a run-state message from u16RunStop and u16OperMode.
 * Received type, mode, AC voltage reference, run/stop state and PV voltages are refreshed on every
 * pass, whichever branch ran.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        private void mg_vStandAloneTestPageInit()
        {
            // Configure list for this page; Process publishes its length and contents through the
            // shared main_ fields.
            mg_au8StandAloneTestPageConfCmdList = new
                byte[]
            {
                0, 1, 10, 34,
                39, 41, 46, 53
            };

            mg_au8StandAloneTestPageUpdateCmdList = new
                byte[]
                {
                0, 1, 6, 10, 29, 39,
                16, 18, 20, 22,
                34, 41, 46, 49, 50, 53
                };

            txtBoxStandAlonePagePv1Volt.Text = "";
            txtBoxStandAlonePagePv2Volt.Text = "";
            txtBoxStandAlonePagePv3Volt.Text = "";
            txtBoxStandAlonePagePv4Volt.Text = "";            
            txtBoxStandAlonePageReceivedType.Text = "";
            txtBoxStandAlonePageOperMode.Text = "";            
            txtBoxStandAlonePageAcVoltRef1.Text = "";
            txtBoxStandAlonePageRunStop1.Text = "";
            // The button starts as STRING_RUN and is reassigned from u16RunStop on the first
            // Process pass.
            btnStandAlonePageRunStopSet1.Text = STRING_RUN;
            labelStandAloneTestMonStatus.Text = STRING_STATUS_OUT_OF_DATE;
            labelStandAloneTestMonStatus.ForeColor = Color.Red;
            // Info starts on the communication time-out text until a configure attempt or a
            // flagged poll cycle rewrites it.
            labelStandAlonePageInfo.Text = STRING_COMM_TIME_OUT;
        }

        private void mg_vStandAloneTestPageProcess()
        {
            main_u8TotalConfIndexNum =
                Main_GetSizeOfCmdList(mg_au8StandAloneTestPageConfCmdList);

            main_u8TotalUpdateIndexNum =
                Main_GetSizeOfCmdList(mg_au8StandAloneTestPageUpdateCmdList);

            Main_CopyCmdList(mg_au8StandAloneTestPageConfCmdList, main_au8ConfCmdList);

            Main_CopyCmdList(mg_au8StandAloneTestPageUpdateCmdList, main_au8UpdateCmdList);

            if (main_bButtonClickedFlag)
            {
                // An index judged configured ends the request; otherwise the stored value is sent
                // again with DEFAULT_CONF_TRY_TIMES as the try limit.
                if (Main_CmdConfiguredJudge((e_COMMAND_INDEX_t)main_u8CurrentConfIndex))
                {
                    Main_vResetConfFlagAndIndex();
                }
                else
                {
                    Main_PageConfigureSingleCmd((e_COMMAND_INDEX_t)main_u8CurrentConfIndex,
                        main_i32CurrentConfIndexWriteValue,
                        DEFAULT_CONF_TRY_TIMES);

                    // Below the limit both labels read waiting; at or above it they read time-out.
                    // With a limit of 5, counters 0 to 4 show waiting and 5 shows time-out.
                    if(main_i32ConfTryCounter < DEFAULT_CONF_TRY_TIMES)
                    {
                        labelStandAlonePageInfo.Text = STRING_WAITING_FOR_CONFIGURATION_COMPLETE;
                        labelStandAlonePageInfo.ForeColor = Color.Red;
                        labelStandAloneTestMonStatus.Text = STRING_WAITING_FOR_CONFIGURATION_COMPLETE;
                        labelStandAloneTestMonStatus.ForeColor = Color.Red;
                    }
                    else
                    {
                        labelStandAlonePageInfo.Text = STRING_CONF_TIME_OUT;
                        labelStandAlonePageInfo.ForeColor = Color.Red;
                        labelStandAloneTestMonStatus.Text = STRING_CONF_TIME_OUT;
                        labelStandAloneTestMonStatus.ForeColor = Color.Red;
                    }
                }
            }
            else
            {
                mg_StandAloneTestPageUpdateProcess();
            }

            Main_CommonBlockUpdateDisplay();
            txtBoxStandAlonePageReceivedType.Text = Main_ReceivedConfCmdUpdate(e_COMMAND_INDEX_t.INVERTER_TYPE_INDEX);            
            txtBoxStandAlonePageOperMode.Text = Main_ReceivedConfCmdUpdate(e_COMMAND_INDEX_t.OPER_MODE_INDEX);
            txtBoxStandAlonePageAcVoltRef1.Text = Main_ReceivedConfCmdUpdate(e_COMMAND_INDEX_t.AC_VOLTAGE_REF_INDEX);
            txtBoxStandAlonePageRunStop1.Text = Main_ReceivedConfCmdUpdate(e_COMMAND_INDEX_t.DEVICE_RUN_STOP);
            // u16RunStop equal to DEVICE_RUN makes the button read STRING_STOP; any other value,
            // DEVICE_STOP included, makes it read STRING_RUN.
            btnStandAlonePageRunStopSet1.Text = ((mg_sInverterInfo.u16RunStop == DEVICE_RUN) ? STRING_STOP : STRING_RUN);

            // PV voltages use each voltage command's own scale factor from mg_asCommand.
            txtBoxStandAlonePagePv1Volt.Text = UIntToStringForDisplay(mg_sMeasValue.u16Pv1Volt,
                mg_asCommand[(int)e_COMMAND_INDEX_t.DC_PV1_VOLT_INDEX].i32ScaleFactor);
            txtBoxStandAlonePagePv2Volt.Text = UIntToStringForDisplay(mg_sMeasValue.u16Pv2Volt,
                mg_asCommand[(int)e_COMMAND_INDEX_t.DC_PV2_VOLT_INDEX].i32ScaleFactor);
            txtBoxStandAlonePagePv3Volt.Text = UIntToStringForDisplay(mg_sMeasValue.u16Pv3Volt,
                mg_asCommand[(int)e_COMMAND_INDEX_t.DC_PV3_VOLT_INDEX].i32ScaleFactor);
            txtBoxStandAlonePagePv4Volt.Text = UIntToStringForDisplay(mg_sMeasValue.u16Pv4Volt,
                mg_asCommand[(int)e_COMMAND_INDEX_t.DC_PV4_VOLT_INDEX].i32ScaleFactor);

        }

        private void mg_StandAloneTestPageUpdateProcess()
        {
            // Cycle work happens once per flagged cycle: the counter, the updating status and the
            // mode message.
            if (main_bPageUpdateCycleFlag == true)
            {
                main_bPageUpdateCycleFlag = false;
                main_i32UpdateCycleCnt++;
                labelStandAloneTestMonStatus.Text = STRING_STATUS_UPDATING;
                labelStandAloneTestMonStatus.ForeColor = Color.Green;

                //Standalone Test Status
                if (mg_sInverterInfo.u16RunStop == DEVICE_RUN
                    && mg_sInverterInfo.u16OperMode == STAND_ALONE_MODE)
                {
                    // Running needs both DEVICE_RUN and STAND_ALONE_MODE; DEVICE_STOP with that
                    // mode shows stopped instead.
                    labelStandAlonePageInfo.Text = "Stand Alone Mode is Running.";
                    labelStandAlonePageInfo.ForeColor = Color.Green;
                }
                else if(mg_sInverterInfo.u16RunStop == DEVICE_STOP
                    && mg_sInverterInfo.u16OperMode == STAND_ALONE_MODE)
                {
                    labelStandAlonePageInfo.Text = "Stand Alone Mode is Stopped.";
                    labelStandAlonePageInfo.ForeColor = Color.Red;
                }
                else
                {
                    // Any other mode, or a u16RunStop value matching neither DEVICE_RUN nor
                    // DEVICE_STOP, lands here, so DEVICE_RUN in another mode reads not selected.
                    labelStandAlonePageInfo.Text = "Stand Alone Mode is not Selected.";
                    labelStandAlonePageInfo.ForeColor = Color.Red;
                }
            }

            // Polling runs after the message is chosen, so the message reflects mg_sInverterInfo
            // as it stood before this step.
            Main_PageUpdateProcess();

            // Logs on each pass while debug_bReportDisEna is not true.
            if (debug_bReportDisEna != true)
            {
                LogMain("Update is ongoing, Cycle Counter = " + main_i32UpdateCycleCnt);
                LogAux("");
            }
        }
    }// FormMain
}
