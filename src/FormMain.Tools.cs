using System;
using System.Windows.Forms;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// START runs the debug tool slots at the period chosen in cmbInterval; STOP returns to
        /// normal polling.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            if (btnStart.Text == STRING_START)
            {
                // A run counts its writes from none. A poll reply still due is dropped, not shown
                // as a slot's result: the first slot waits for it (mg_DebugToolPageDebugToolProcess).
                mg_MultiCmdStop();
                mg_i32MultiCmdWriteCnt = 0;
                btnStart.Text = STRING_STOP;
                MultiCmdInterval_SelectedIndexChanged(sender, e);
            }
            else
            {
                mg_MultiCmdStop();
            }
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            txbFirstResult.Text = "";
            txbSecResult.Text = "";
            txbThirdResult.Text = "";
            mg_u16FirstReceivedCnt = 0;
            mg_u16SecReceivedCnt = 0;
            mg_u16ThirdReceivedCnt = 0;
        }

        /// <summary>
        /// With Read chosen the button switches polling on and off; with Write chosen it sends one
        /// write.
        /// </summary>
        private void btnModbusToolPageStart_Click(object sender, EventArgs e)
        {
            if (mg_bWriteEnable)
            {
                mg_vModbusToolPageWriteProcess();
            }
            else
            {
                btnModbusToolPageStart.Text = (btnModbusToolPageStart.Text == STRING_START) ? STRING_STOP : STRING_START;
            }
        }

        private void btnModbusToolPageClear_Click(object sender, EventArgs e)
        {
            txbModbusToolPageInfo.Text = "";
        }

        private void rbtnModbusToolPageWrite_CheckedChanged(object sender, EventArgs e)
        {
            mg_bWriteEnable = rbtnModbusToolPageWrite.Checked;
            txbModbusToolPageData.Enabled = mg_bWriteEnable;
            btnModbusToolPageStart.Text = STRING_START;
        }

        /// <summary>
        /// Sends the decimal values of the data box (separated by commas or spaces) from the start
        /// address: function 6 for one value, 16 for several. Negative values go out as two's
        /// complement.
        /// </summary>
        private void mg_vModbusToolPageWriteProcess()
        {
            string[] asValue = txbModbusToolPageData.Text.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (asValue.Length == 0)
            {
                MessageBox.Show(this, "Input value is null, please input valid value!!!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (!ushort.TryParse(txbModbusToolPageStartAddr.Text, out _))
            {
                MessageBox.Show(this, "Input value is not valid, please input a number from 0 to 65535!!!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            byte[] sendData = new byte[255];
            ushort modbusStartAddress = (ushort)(mg_u16SunSpecOffset + Convert.ToUInt16(txbModbusToolPageStartAddr.Text));
            ushort i = 0;

            sendData[i++] = mg_u8CommId;
            sendData[i++] = (byte)((asValue.Length == 1) ? MODBUS_FC_WRITE_SINGLE_REG : MODBUS_FC_WRITE_MULTI_REGS);
            sendData[i++] = (byte)(modbusStartAddress >> 8);
            sendData[i++] = (byte)(modbusStartAddress);
            if (asValue.Length != 1)
            {
                sendData[i++] = (byte)(asValue.Length >> 8);
                sendData[i++] = (byte)(asValue.Length);
                sendData[i++] = (byte)(asValue.Length * 2);
            }
            foreach (string sValue in asValue)
            {
                int value = StringToInt(sValue, 0);
                if (value == INT32_MAX)
                {
                    return;
                }
                sendData[i++] = (byte)(value >> 8);
                sendData[i++] = (byte)(value);
            }

            ushort crcData = CRC_GenerateModbusCRC(sendData, 0, i);
            sendData[i++] = (byte)(crcData);
            sendData[i++] = (byte)(crcData >> 8);
            PrepareSendData(true, sendData, i);
        }

        /// <summary>
        /// Logs one Modbus tool reply whose CRC checked out: read data in the chosen format (Comb
        /// joins up to 4 registers big-endian, more are shown as Hex), write acknowledges and
        /// exception codes.
        /// </summary>
        private void mg_vModbusToolPageReplyProcess(int iFrameLength)
        {
            int iRegNum = rcvBuffer[2] / 2;
            int iShift = 64 - 16 * iRegNum;
            ulong u64Comb = 0;
            string sData = "";
            ushort u16Addr;

            if ((rcvBuffer[1] & 0x80) != 0)
            {
                mg_ModbusToolPageLog("Exception 0x" + rcvBuffer[1].ToString("X2") + ": code " + rcvBuffer[2]);
            }
            else if (rcvBuffer[1] == MODBUS_FC_WRITE_SINGLE_REG)
            {
                mg_ModbusToolPageLog("Write " + (rcvBuffer[2] * 256 + rcvBuffer[3]) + ": " + (rcvBuffer[4] * 256 + rcvBuffer[5]));
            }
            else if (rcvBuffer[1] == MODBUS_FC_WRITE_MULTI_REGS)
            {
                mg_ModbusToolPageLog("Write " + (rcvBuffer[2] * 256 + rcvBuffer[3]) + " x" + (rcvBuffer[4] * 256 + rcvBuffer[5]));
            }
            else
            {
                for (int i = 0; i < iRegNum; i++)
                {
                    ushort u16Reg = (ushort)(rcvBuffer[3 + 2 * i] * 256 + rcvBuffer[4 + 2 * i]);
                    u64Comb = (u64Comb << 16) | u16Reg;
                    if (rbtnModbusToolPageFormatDec.Checked)
                    {
                        sData += (chbModbusToolPageFormatSigned.Checked ? ((short)u16Reg).ToString() : u16Reg.ToString()) + " ";
                    }
                    else
                    {
                        sData += "0x" + u16Reg.ToString("X4") + " ";
                    }
                }
                if (rbtnModbusToolPageFormatStr.Checked)
                {
                    sData = ByteArrayToAscii(rcvBuffer, rcvBuffer[2], 3).TrimEnd('\0');
                }
                else if (rbtnModbusToolPageFormatComb.Checked && iRegNum <= 4)
                {
                    // Signed: shifted up to bit 63 and back, which extends the sign of the top register.
                    sData = chbModbusToolPageFormatSigned.Checked ? ((long)(u64Comb << iShift) >> iShift).ToString() : u64Comb.ToString();
                }
                // The address box may have been changed since the request went out; text that is
                // no longer a number counts as 0.
                ushort.TryParse(txbModbusToolPageStartAddr.Text, out u16Addr);
                mg_ModbusToolPageLog("Read " + (ushort)(mg_u16SunSpecOffset + u16Addr) + " x" + iRegNum + ": " + sData.TrimEnd());
            }
        }
    }
}
