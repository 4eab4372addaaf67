using System;
using System.Windows.Forms;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Requests of the access check still to go out, one at a time (null: none running), and
        /// the PIN the write among them carries.
        /// </summary>
        private e_COMMAND_INDEX_t[] debug_aeAccessSteps;
        private int debug_i32AccessStep;
        private int debug_i32AccessPin;

        /// <summary>
        /// Asks the device for the chosen access level. Any level held so far is dropped until
        /// the device grants one again.
        /// </summary>
        private void btnDebugSet_Click(object sender, EventArgs e)
        {
            byte u8Level = CMD_PWD_ACCESS_LVL_INSTALLATION;
            if (comboBoxDebugItemSel.Text == "Installation access")
            {
                debug_i32AccessPin = CMD_INSTALLATION_PIN;
                debug_aeAccessSteps = new e_COMMAND_INDEX_t[] { e_COMMAND_INDEX_t.CMD_INSTALL_PIN, e_COMMAND_INDEX_t.CMD_ACCESS_LEVEL };
            }
            else if (comboBoxDebugItemSel.Text == "Production access")
            {
                if (!uint.TryParse(txtBoxDebugPassword.Text, out uint u32Pin))
                {
                    MessageBox.Show(this, "The password must be a number.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                debug_i32AccessPin = (int)u32Pin;
                u8Level = CMD_PWD_ACCESS_LVL_PRODUCTION;
                debug_aeAccessSteps = new e_COMMAND_INDEX_t[] { e_COMMAND_INDEX_t.CMD_PRODUCTION_KEY, e_COMMAND_INDEX_t.CMD_PRODUCTION_PIN, e_COMMAND_INDEX_t.CMD_ACCESS_LEVEL };
            }
            else
            {
                LogAux("Choose Installation access or Production access, then click Set.");
                return;
            }
            Cmd_vInit();
            // A request whose reply a tab change discarded would otherwise hold back the steps.
            comm_bCmdSentFlag = false;
            cmd_i32GetAccessLevel = u8Level;
            debug_bPasswordCheck = false;
            debug_i32AccessStep = 0;
            LogAux(comboBoxDebugItemSel.Text + " is requested...");
        }

        /// <summary>
        /// Run from the tick on the Debug page: sends the next request once the reply to the one
        /// before has come. A NAK ends the steps with no grant; after the last one the level read
        /// back tells whether the asked level was granted.
        /// </summary>
        private void mg_vDebugAccessProcess()
        {
            if (debug_aeAccessSteps == null || comm_bCmdSentFlag)
            {
                return;
            }

            if (debug_i32AccessStep > 0 && rcvBuffer[1] == ECB_NAK)
            {
                LogAux("Access refused by the device (" + debug_aeAccessSteps[debug_i32AccessStep - 1] + ": No Acknowledge).");
                debug_aeAccessSteps = null;
            }
            else if (debug_i32AccessStep == debug_aeAccessSteps.Length)
            {
                debug_aeAccessSteps = null;
                cmd_bGetAccessSuccessFlag = (cmd_u8AccessLevel == cmd_i32GetAccessLevel);
                debug_bPasswordCheck = cmd_bGetAccessSuccessFlag;
                LogAux((cmd_bGetAccessSuccessFlag ? "Access granted" : "Access not granted") + ", access level = " + cmd_u8AccessLevel);
            }
            else
            {
                e_COMMAND_INDEX_t eIndex = debug_aeAccessSteps[debug_i32AccessStep++];
                bool bWrite = (eIndex == e_COMMAND_INDEX_t.CMD_INSTALL_PIN || eIndex == e_COMMAND_INDEX_t.CMD_PRODUCTION_PIN);
                main_u8CurrentConfIndex = (byte)eIndex;
                Comm_SendCmdInTable(eIndex, bWrite ? AccessType.WRITE : AccessType.READ, debug_i32AccessPin);
            }
        }

        private void btnDebugPageEnaCtrlEnable_Click(object sender, EventArgs e)
        {
            mg_vDebugSwitch(true);
        }

        private void btnDebugPageEnaCtrlDisable_Click(object sender, EventArgs e)
        {
            mg_vDebugSwitch(false);
        }

        /// <summary>
        /// Switches the chosen debug flag, only while the access the device granted holds.
        /// </summary>
        private void mg_vDebugSwitch(bool bEnable)
        {
            if (!debug_bPasswordCheck || !cmd_bGetAccessSuccessFlag)
            {
                LogAux("Access needed: set Installation access or Production access first.");
                return;
            }

            switch (comboBoxDebugItemSel.Text)
            {
                case "Report display": debug_bReportDisEna = bEnable; break;
                case "Timeout monitor": debug_bTimeoutMonEna = bEnable; break;
                case "Page update": debug_bPageUpdateEna = bEnable; break;
                case "Access level display": debug_bAccessLevelDispEna = bEnable; break;
                default:
                    LogAux("Choose a debug item to enable or disable.");
                    return;
            }
            LogAux(comboBoxDebugItemSel.Text + (bEnable ? " is enabled." : " is disabled."));
        }
    }
}
