/*
 * Collects serial bytes into rcvBuffer over several calls until a whole Modbus RTU reply is there,
 * works out its length from the function byte, checks its CRC and passes it on.
 * mg_u32ReceivedCount is the fill level kept between calls. It goes back to 0 once a frame is
 * taken or the buffer would overflow.
 */
using System;
using System.Windows.Forms;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Gathers a Modbus RTU reply in rcvBuffer. A whole frame with a good CRC goes to the BIN
        /// firmware update (function 66) or to the Modbus tool page.
        /// </summary>
        private void mg_vModbusProtocolReceivedProcess()
        {
            int iRxLength = comport.IsOpen ? comport.BytesToRead : 0;
            int iFrameLength;

            if (iRxLength <= 0)
            {
                return;
            }
            // Bytes that would run past rcvBuffer are dropped, along with whatever the port still
            // holds, and gathering starts over.
            if (mg_u32ReceivedCount + iRxLength > rcvBuffer.Length)
            {
                mg_u32ReceivedCount = 0;
                comport.DiscardInBuffer();
                return;
            }
            mg_u32ReceivedCount += (uint)comport.Read(rcvBuffer, (int)mg_u32ReceivedCount, iRxLength);
            // Five bytes are the shortest reply, an exception, and they are enough to read the
            // function and count bytes.
            if (mg_u32ReceivedCount < 5)
            {
                return;
            }

            // Exceptions are 5 bytes, write acknowledges 8; reads and function 66 carry a count.
            if ((rcvBuffer[1] & 0x80) != 0)
            {
                iFrameLength = 5;
            }
            else if (rcvBuffer[1] == MODBUS_FC_WRITE_SINGLE_REG || rcvBuffer[1] == MODBUS_FC_WRITE_MULTI_REGS)
            {
                iFrameLength = 8;
            }
            else
            {
                // A read reply is address, function, count, data and two CRC bytes, so a
                // 2-register read has count 4 and is 9 bytes long.
                iFrameLength = rcvBuffer[2] + 5;
            }
            if (mg_u32ReceivedCount < iFrameLength)
            {
                return;
            }
            // The count is reset before the CRC check, so a bad frame is dropped and not gathered
            // onto.
            mg_u32ReceivedCount = 0;

            if (CRC_GenerateModbusCRC(rcvBuffer, 0, iFrameLength) != 0)
            {
                if (!mg_bBinProgram)
                {
                    mg_ModbusToolPageLog("CRC error: " + ByteArrayToHexString(rcvBuffer, iFrameLength, 0));
                }
                return;
            }

            // Clearing comm_bCmdSentFlag lets Main_PageUpdateProcess and
            // Main_PageConfigureSingleCmd send their next request.
            comm_bCmdSentFlag = false;
            comm_i32RxCounter++;
            Led_CommRxBehavior(e_LED_t.TOGGLE, 0, 0);

            if (rcvBuffer[1] == MODBUS_FC_BIN_UPDATE_REGS)
            {
                mg_vBinUpdateReplyProcess();
            }
            else
            {
                mg_vModbusToolPageReplyProcess(iFrameLength);
            }
        }
    }
}
