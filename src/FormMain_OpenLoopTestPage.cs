/*
 * Drives the open-loop test page. Init builds its configure and poll command lists, blanks the
 * readouts and marks the status stale; Process installs those lists into the shared main_ fields
 * on each pass, then either advances a pending configuration write or runs one polling step. At
 * the start of each flagged cycle, the polling step reports whether i32OpenLoopTestRegister holds
 * one of three open-loop enable values. Received inverter type, operating mode and PV voltages are
 * refreshed on every pass.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        
        private void mg_vOpenLoopTestPageInit()
        {
            // These entries are sent as e_COMMAND_INDEX_t values.
            mg_au8OpenLoopTestPageConfCmdList = new
                byte[]
            {
                0, 1, 10, 34,
                39, 40, 41, 53
            };

            // Poll list whose length Process publishes as main_u8TotalUpdateIndexNum.
            mg_au8OpenLoopTestPageUpdateCmdList = new
                byte[]
                {
                0, 1, 6, 10, 29, 39,
                16, 18, 20, 22,
                34, 40, 41, 49, 50, 53
                };

            // Only the type, mode and PV voltage boxes are cleared; labelOpenLoopTestPageInfo
            // keeps its existing text until the first configure attempt or flagged cycle.
            txtBoxOpenLoopPageReceivedType.Text = "";            
            txtBoxOpenLoopPageOperMode.Text = "";
            txtBoxOpenLoopPagePv1Volt.Text = "";
            txtBoxOpenLoopPagePv2Volt.Text = "";
            txtBoxOpenLoopPagePv3Volt.Text = "";
            txtBoxOpenLoopPagePv4Volt.Text = "";
            labelOpenLoopTestMonStatus.Text = STRING_STATUS_OUT_OF_DATE;
            labelOpenLoopTestMonStatus.ForeColor = Color.Red;
        }

        private void mg_vOpenLoopTestPageProcess()
        {
            main_u8TotalConfIndexNum =
                Main_GetSizeOfCmdList(mg_au8OpenLoopTestPageConfCmdList);

            main_u8TotalUpdateIndexNum =
                Main_GetSizeOfCmdList(mg_au8OpenLoopTestPageUpdateCmdList);

            // Copying on each pass makes this page's lists the shared ones, replacing any set by
            // another page's Process.
            Main_CopyCmdList(mg_au8OpenLoopTestPageConfCmdList, main_au8ConfCmdList);

            Main_CopyCmdList(mg_au8OpenLoopTestPageUpdateCmdList, main_au8UpdateCmdList);

            if (main_bButtonClickedFlag)
            {
                if (Main_CmdConfiguredJudge((e_COMMAND_INDEX_t)main_u8CurrentConfIndex))
                {
                    Main_vResetConfFlagAndIndex();
                }
                else
                {
                    Main_PageConfigureSingleCmd((e_COMMAND_INDEX_t)main_u8CurrentConfIndex,
                        main_i32CurrentConfIndexWriteValue,
                        DEFAULT_CONF_TRY_TIMES);

                    // Both labels show waiting while the try counter is below
                    // DEFAULT_CONF_TRY_TIMES and time-out once it reaches that limit; the next
                    // flagged poll cycle overwrites them with the updating and enable state.
                    if (main_i32ConfTryCounter < DEFAULT_CONF_TRY_TIMES)
                    {
                        labelOpenLoopTestPageInfo.Text = STRING_WAITING_FOR_CONFIGURATION_COMPLETE;
                        labelOpenLoopTestPageInfo.ForeColor = Color.Red;
                        labelOpenLoopTestMonStatus.Text = STRING_WAITING_FOR_CONFIGURATION_COMPLETE;
                        labelOpenLoopTestMonStatus.ForeColor = Color.Red;
                    }
                    else
                    {
                        labelOpenLoopTestPageInfo.Text = STRING_CONF_TIME_OUT;
                        labelOpenLoopTestPageInfo.ForeColor = Color.Red;
                        labelOpenLoopTestMonStatus.Text = STRING_CONF_TIME_OUT;
                        labelOpenLoopTestMonStatus.ForeColor = Color.Red;
                    }
                }
            }
            else
            {
                mg_OpenLoopTestPageUpdateProcess();
            }

            // Runs whether or not a write is pending, so received values keep refreshing during
            // configuration.
            Main_CommonBlockUpdateDisplay();
            txtBoxOpenLoopPageReceivedType.Text = Main_ReceivedConfCmdUpdate(e_COMMAND_INDEX_t.INVERTER_TYPE_INDEX);
            txtBoxOpenLoopPageOperMode.Text = Main_ReceivedConfCmdUpdate(e_COMMAND_INDEX_t.OPER_MODE_INDEX);

            txtBoxOpenLoopPagePv1Volt.Text = UIntToStringForDisplay(mg_sMeasValue.u16Pv1Volt,
                mg_asCommand[(int)e_COMMAND_INDEX_t.DC_PV1_VOLT_INDEX].i32ScaleFactor);
            txtBoxOpenLoopPagePv2Volt.Text = UIntToStringForDisplay(mg_sMeasValue.u16Pv2Volt,
                mg_asCommand[(int)e_COMMAND_INDEX_t.DC_PV2_VOLT_INDEX].i32ScaleFactor);
            txtBoxOpenLoopPagePv3Volt.Text = UIntToStringForDisplay(mg_sMeasValue.u16Pv3Volt,
                mg_asCommand[(int)e_COMMAND_INDEX_t.DC_PV3_VOLT_INDEX].i32ScaleFactor);
            txtBoxOpenLoopPagePv4Volt.Text = UIntToStringForDisplay(mg_sMeasValue.u16Pv4Volt,
                mg_asCommand[(int)e_COMMAND_INDEX_t.DC_PV4_VOLT_INDEX].i32ScaleFactor);

        }

        private void mg_OpenLoopTestPageUpdateProcess()
        {
            // Status and enable text are rewritten only when a cycle is flagged, not on every
            // pass.
            if (main_bPageUpdateCycleFlag == true)
            {
                main_bPageUpdateCycleFlag = false;
                main_i32UpdateCycleCnt++;
                labelOpenLoopTestMonStatus.Text = STRING_STATUS_UPDATING;
                labelOpenLoopTestMonStatus.ForeColor = Color.Green;

                //Open Loop Test Status
                if (mg_sInverterInfo.i32OpenLoopTestRegister == BOOST_OPEN_LOOP_TEST_ENABLE ||
                    mg_sInverterInfo.i32OpenLoopTestRegister == INV_OPEN_LOOP_TEST_ENABLE ||
                    mg_sInverterInfo.i32OpenLoopTestRegister == BOOST_INV_OPEN_LOOP_TEST_ENABLE)
                {
                    // The register must equal one of BOOST_, INV_ or
                    // BOOST_INV_OPEN_LOOP_TEST_ENABLE exactly; any other value shows disabled in
                    // red.
                    labelOpenLoopTestPageInfo.Text = "Open Loop Test is Enabled !";
                    labelOpenLoopTestPageInfo.ForeColor = Color.DarkGreen;
                }
                else
                {
                    labelOpenLoopTestPageInfo.Text = "Open Loop Test is Disabled !";
                    labelOpenLoopTestPageInfo.ForeColor = Color.Red;
                }
            }
            // Polling runs after the label check, so the register tested is the value held before
            // this step.
            Main_PageUpdateProcess();

            // Logs every pass unless debug_bReportDisEna is true.
            if (debug_bReportDisEna != true)
            {
                LogMain("Update is ongoing, Cycle Counter = " + main_i32UpdateCycleCnt);
                LogAux("");
            }
        }
    }// FormMain
}
