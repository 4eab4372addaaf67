using System;
using System.Windows.Forms;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// A function 66 reply (id 42 02 type status crc) to the BIN frame sent last: status 0 moves
        /// mg_ProgramStatus on (request, blocks, end), RESTART sends the request again, CONFLICT
        /// interrupts; BinFirmwareUpdateProcess then sends the next frame. Any other status is left
        /// to the reply timeout of mg_vProgramUpdateProcess.
        /// </summary>
        private void mg_vBinUpdateReplyProcess()
        {
            if (rcvBuffer[4] == BLE_STAT_FW_UPDATE_RESTART)
            {
                mg_ProgramStatus = eProgramStatus_t.sendUpdateRequest;
                mg_u32PacketNumber = 0;
                mg_bBlockOver = false;
            }
            else if (rcvBuffer[4] == BLE_STAT_FW_UPDATE_FAIL_CONFLICT)
            {
                mg_ProgramStatus = eProgramStatus_t.updateInterrupt;
            }
            else if (rcvBuffer[4] != 0)
            {
                return;
            }
            else if (mg_ProgramStatus == eProgramStatus_t.sendUpdateRequest)
            {
                // A new image starts: the block-over mark of an earlier (or stopped) one goes.
                mg_ProgramStatus = eProgramStatus_t.sendBlockData;
                mg_bBlockOver = false;
            }
            else if (mg_ProgramStatus == eProgramStatus_t.sendBlockData && mg_bBlockOver)
            {
                mg_ProgramStatus = eProgramStatus_t.sendEndBlockData;
            }
            else if (mg_ProgramStatus == eProgramStatus_t.sendEndBlockData)
            {
                mg_ProgramStatus = eProgramStatus_t.updateOver;
            }

            mg_u16PacketTimeOutCnt = 0;
            main_bSendSuccessFlag = true;
            BinFirmwareUpdateProcess();
        }
    }
}
