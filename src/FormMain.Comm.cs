/*
 * Converts between raw integers, byte arrays and display strings, builds and sends command frames
 * over the serial port, reassembles replies, and drives the two traffic LEDs and the reply
 * timeouts. Comm_SendCmdInTable and Comm_SendStringCmdInTable build a frame and hand it to
 * PrepareSendData. That method writes it raw or splits it into BLE dongle packets, and either way
 * sets comm_bCmdSentFlag. Comm_PortDataReceived routes incoming data; the G4 handler reads only
 * while that flag is set, gathers bytes in rcvBuffer with comm_i32RxLength and mg_eInitBle, checks
 * the CRC, then clears the flag and the timeout counters. Comm_TimeoutMon counts ticks and resets
 * the communication state when no valid reply arrives in time.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO.Ports;//Serial Port
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Resources;

using System.Net.Sockets;

using System.Linq;


namespace MARIO_GUI
{
    public partial class FormMain :Form
    {
        /// <summary>
        /// Formats a raw value for display. A negative scaleFactor moves a decimal point that many
        /// digits left, and a positive one appends that many zeros by multiplying. UINT32_NAK or
        /// UINT16_NAK give STRING_NAK instead of a number.
        /// </summary>
        private string UIntToStringForDisplay(uint value, int scaleFactor)
        {
            string sValue;

            // Both the 32-bit and the 16-bit NAK markers are shown as NAK text.
            if (value == UINT32_NAK || value == UINT16_NAK)
            {
               sValue = STRING_NAK;
            }
            else
            {
                uint uiValue = value;

                sValue = uiValue.ToString();
                int length = sValue.Length;

                // The point is inserted scaleFactor characters from the right end. For example,
                // 1234 with -2 gives "12.34".
                if (scaleFactor < 0)
                {
                    if (length + scaleFactor <= 0)
                    {
                        // Left-pads with zeros until at least one digit stands before the point.
                        // For example, 5 with -2 has length 1; the loop inserts two zeros to make
                        // "005", and the point then goes in at index 1, giving "0.05". With 12 and
                        // -2, one zero gives "012" and then "0.12".
                        for (int k = 0; k + (length + scaleFactor) <= 0; k++)
                        {
                            sValue = sValue.Insert(0, "0");
                        }
                    }
                    sValue = sValue.Insert((sValue.Length + scaleFactor), ".");
                }
                else
                {
                    // A positive scaleFactor works on the number, not the text: 7 with 2 becomes
                    // 700 before it is turned into a string.
                    for (int k = 0; k < scaleFactor; k++)
                    {
                        uiValue = uiValue * 10;
                    }
                    sValue = uiValue.ToString();
                }
            }

            return sValue;

        }

        /// <summary>
        /// Parses an optional leading '-' and at most an inner '.', then scales by 10^-scaleFactor.
        /// For example, "1.5" with -1 gives 15 * 10 / 10 = 15. An empty string returns 0, and bad
        /// input returns INT32_MAX after a warning.
        /// </summary>
        private int StringToInt(string sData, int scaleFactor)
        {

            int iData;
            int i = 0;
            bool bScaleValid = true;
            bool bSDataValid = true;
            string sDataTemp;
            int positionOfDot = 0;
            bool bMinus = false;
            bool bDecimal = false;

            if (sData == "")
            {
                bSDataValid = false;
                return (0);
            }

            // Checks the input character by character. Only digits, one leading '-' and one inner
            // '.' keep bSDataValid true, and the loop stops at the first bad character.
            i = 0; while ((i < sData.Length) & bSDataValid)
            {
                switch (sData.Substring(i, 1))
                {
                    case "0": break;
                    case "1": break;
                    case "2": break;
                    case "3": break;
                    case "4": break;
                    case "5": break;
                    case "6": break;
                    case "7": break;
                    case "8": break;
                    case "9": break;
                    // A '-' anywhere but index 0 makes the input invalid, so "1-2" is rejected.
                    case "-":
                        {
                            if (i != 0)
                                bSDataValid = false;
                            break;
                        }
                    case ".":
                        {
                            // A '.' is not accepted first or last, nor after another '.'.
                            if ((i == 0) | (i == (sData.Length - 1)) | (sData.IndexOf(".") != i))
                                bSDataValid = false;
                            break;
                        }
                    default: bSDataValid = false; break;
                }
                i++;
            }


            // 10^7 is the largest power of ten used below. It still fits in an int, so the scale
            // multiply and divide stay within the int type.
            if (scaleFactor > 7 || scaleFactor < -7)
            {
                bScaleValid = false;
            }

            // A lone '-' or more digits than an int holds is no number either.
            if (bSDataValid == false || bScaleValid == false || !int.TryParse(sData.Replace(".", "").TrimStart('-'), out iData))
            {
                // Every rejection shows the same warning and adds one to mg_u32MonThreSetErrCnt.
                // Callers must treat the INT32_MAX return as "no value".
                MessageBox.Show(this, "Input string is not valid, please check the input!!!\n[1] Only number 0 to 9 are valid numbers.\n[2] Minus flag '-' is at the front, and decimal point '.' is in the middle.\n[3] ScaleFactor from -7 to 7 is valid",
                                       "Warning",
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                mg_u32MonThreSetErrCnt++;
                return (INT32_MAX);
            }

            // The sign is removed here and put back only at the end, so all of the scaling works
            // on a non-negative number.
            if (sData.StartsWith("-"))
            {
                sDataTemp = sData.Substring(1, sData.Length - 1);

                bMinus = true;
            }
            else
            {
                sDataTemp = sData;
                bMinus = false;
            }

            // positionOfDot records how many digits come before the point, and the digits after it
            // stay in sDataTemp. For "2.25" this gives positionOfDot 1 and sDataTemp "225".
            if (sDataTemp.Contains("."))
            {
                positionOfDot = sDataTemp.IndexOf(".");
                bDecimal = true;
                sDataTemp = sDataTemp.Replace(".", "");
            }
            else
            {
                // With no point, positionOfDot equals the digit count, and no fraction division is
                // done later.
                positionOfDot = sDataTemp.Length;
                bDecimal = false;
            }

            // This cannot fail, because TryParse above has already accepted the same digit string.
            iData = Convert.ToInt32(sDataTemp);

            if (scaleFactor != 0)
            {
                // The integer is scaled before the decimal digits are divided away, so precision
                // is kept. The sum can overflow int for long inputs. A positive scaleFactor divides,
                // the reverse of UIntToStringForDisplay.
                iData = (scaleFactor < 0) ? iData * (int)Math.Pow(10, -scaleFactor) : iData / (int)Math.Pow(10, scaleFactor);
            }

            // Divides by 10 to the number of fraction digits. For example, "2.25" with -1 becomes
            // 225 * 10 = 2250, then 2250 / 100 = 22. Fraction digits beyond the scale are cut off,
            // not rounded.
            if (bDecimal)
            {
                iData = iData / (int)Math.Pow(10, sDataTemp.Length - positionOfDot);
            }

            // The sign is applied after the integer divisions, so "-2.25" with -1 gives -22.
            // Truncation goes toward zero.
            if(bMinus)
            {
                iData = -(iData);
            }
            
            return (iData);

        }

        /// <summary>
        /// Combines bytes big-endian, starting at index 6 of data, which is where payload bytes
        /// begin in a received frame. A maxLen other than 8, 4 or 2 returns 0.
        /// </summary>
        private uint ByteArrayToUint(byte[] data, int maxLen, int start)
        {
            ulong result = 0;

            if (maxLen == 8)
            {
                result = (((ulong)data[6] << 56)
                       + ((ulong)data[7] << 48)
                       + ((ulong)data[8] << 40)
                       + ((ulong)data[9] << 32)
                       + ((ulong)data[10] << 24)
                       + ((ulong)data[11] << 16)
                       + ((ulong)data[12] << 8)
                       + ((ulong)data[13]));
            }
            else if (maxLen == 4)
            {
                result = (((ulong)data[6] << 24)
                       + ((ulong)data[7] << 16)
                       + ((ulong)data[8] << 8)
                       + ((ulong)data[9]));
            }
            else if (maxLen == 2)
            {
                result = (((ulong)data[6] << 8)
                       + ((ulong)data[7]));
            }
            
            
            // For maxLen 8 the 64-bit sum is built in full, but this cast keeps only its low 32
            // bits.
            return ((uint)result);
        }

        /// <summary>
        /// Reads a big-endian signed value of 1 to 4 bytes beginning at start. Any other maxLen
        /// returns INT32_NAK.
        /// </summary>
        private int ByteArrayToInt32(byte[] data, int maxLen, int start)
        {
            int iRet = INT32_NAK;

            if (maxLen == 4)
            {
                iRet = (int)(((uint)data[start + 0] << 24)
                          + ((uint)data[start + 1] << 16)
                          + ((uint)data[start + 2] << 8)
                          + ((uint)data[start + 3]));
                return (iRet);
            }
            else if (maxLen == 3)
            {
                // Three bytes are not sign-extended, so the result is always from 0 to 16777215.
                // For example, FF FF FF gives 16777215, not -1.
                iRet = (int)(((uint)data[start + 0] << 16)
                          + ((uint)data[start + 1] << 8)
                          + ((uint)data[start + 2]));
                return (iRet);
            }
            else if (maxLen == 2)
            {
                // The cast to short sign-extends two bytes: FF FE gives -2 and 01 00 gives 256.
                iRet = (short)(((uint)data[start + 0] << 8)
                             + data[start + 1]);
                return (iRet);
            }
            else if (maxLen == 1)
            {
                // A single byte is taken as unsigned, from 0 to 255.
                iRet = data[start + 0];
                return (iRet);
            }
            return (iRet);
        }

        /// <summary>
        /// Decodes maxLen bytes from start, one byte at a time, with the ASCII encoding, and
        /// returns them as one string.
        /// </summary>
        private string ByteArrayToAscii(byte[] data, int maxLen, int start)
        {
            StringBuilder result = new StringBuilder(data.Length * 3);

            for (int i = start; i < start + maxLen; i++)
            {
                result.Append(Encoding.ASCII.GetString(data, i, 1));
            }

            return result.ToString();
        }

        /// <summary>
        /// Writes each byte as three decimal digits plus a space. For example, {7, 200} becomes
        /// "007 200 ".
        /// </summary>
        private string ByteArrayToString(byte[] data, int maxLen, int start)
        {
            StringBuilder result = new StringBuilder(data.Length * 3);

            for (int i = start; i < start + maxLen; i++)
            {
                result.Append(Convert.ToString(data[i], 10).PadLeft(3, '0').PadRight(4, ' '));
            }

            return result.ToString();
        }

        /// <summary>
        /// Gives the payload byte count for a command's value format. Comm_SendCmdInTable adds 2
        /// for the command and sub-command bytes to get the frame's length byte. Formats not listed
        /// count as 2.
        /// </summary>
        private byte mg_GetFormatLength(e_FORMAT_t eFormat)
        {
            byte u8Length = 2;

            switch (eFormat)
            {
                case e_FORMAT_t.FORMAT_UINT8:
                case e_FORMAT_t.FORMAT_INT8:
                    {
                        u8Length = 1;
                        break;
                    }
                case e_FORMAT_t.FORMAT_UINT16:
                case e_FORMAT_t.FORMAT_INT16:
                    {
                        u8Length = 2;
                        break;
                    }
                case e_FORMAT_t.FORMAT_VERSION:
                case e_FORMAT_t.FORMAT_TIME:
                    {
                        u8Length = 3;
                        break;
                    }
                case e_FORMAT_t.FORMAT_UINT32:
                case e_FORMAT_t.FORMAT_INT32:
                case e_FORMAT_t.FORMAT_DATE:
                    {
                        u8Length = 4;
                        break;
                    }
                default:
                    {
                        u8Length = 2;
                        break;
                    }
            }
            return (u8Length);
        }
  
        //The behavior of LED
        private void Led_vInit()
        {
            // Turns both LEDs off. Each call still advances its LED's behavior counter by one.
            Led_CommTxBehavior(e_LED_t.OFF, 0, 0);
            Led_CommRxBehavior(e_LED_t.OFF, 0, 0);
        }
        /// <summary>
        /// Sets the Tx LED colour. The OFF, ON and TOGGLE cases act at once. PROGRAM makes a
        /// repeating blink across successive calls, using led_i32TxBehaviorCnt as a call counter.
        /// </summary>
        private void Led_CommTxBehavior(e_LED_t behavior,int PeriodNum, int OnWidthNum)
        {
            // The counter advances on every call whatever the behavior, so the PROGRAM blink phase
            // also moves on calls made in other modes.
            led_i32TxBehaviorCnt += 1;
            switch (behavior)
            {
                case e_LED_t.OFF:
                    {
                        ledCommTx.BackColor = Color.White;
                        break;
                    }
                case e_LED_t.ON:
                    {
                        ledCommTx.BackColor = Color.Green;
                        break;
                    }
                case e_LED_t.TOGGLE:
                    {
                        if (ledCommTx.BackColor == Color.White)
                            ledCommTx.BackColor = Color.Green;
                        else
                            ledCommTx.BackColor = Color.White;
                        break;
                    }
                // The counter wraps to 0 once it passes the period, and the LED is lit while the
                // counter is at or below the on width. With period 10 and width 3, one cycle sees
                // counter values 0 to 10: lit for 4 calls (0 to 3) and off for 7 calls. The width
                // is capped at the period, so it can never exceed the cycle.
                case e_LED_t.PROGRAM:
                    {

                        led_i32TxPeriodNum = PeriodNum;
                        led_i32TxOnWidthNum = OnWidthNum;
                        if (led_i32TxOnWidthNum > led_i32TxPeriodNum)
                        {
                            led_i32TxOnWidthNum = led_i32TxPeriodNum;
                        }
                        if (led_i32TxBehaviorCnt > led_i32TxPeriodNum)
                        {
                            led_i32TxBehaviorCnt = 0;
                        }
                        if (led_i32TxBehaviorCnt <= led_i32TxOnWidthNum)
                            ledCommTx.BackColor = Color.Green;
                        else
                            ledCommTx.BackColor = Color.White;
                        break;
                    }
                // An unknown behavior turns the LED off and restarts the blink phase.
                default:
                    {
                        ledCommTx.BackColor = Color.White;
                        led_i32TxBehaviorCnt = 0;
                        break;
                    }
            }

        }

        /// <summary>
        /// Works the same way as Led_CommTxBehavior, but for the Rx LED, with its own counter and
        /// period fields and dark orange as the lit colour.
        /// </summary>
        private void Led_CommRxBehavior(e_LED_t behavior, int PeriodNum, int OnWidthNum)
        {
            led_i32RxBehaviorCnt += 1;
            switch (behavior)
            {
                case e_LED_t.OFF:
                    {
                        ledCommRx.BackColor = Color.White;
                        break;
                    }
                case e_LED_t.ON:
                    {
                        ledCommRx.BackColor = Color.DarkOrange;
                        break;
                    }
                case e_LED_t.TOGGLE:
                    {
                        if (ledCommRx.BackColor == Color.White)
                            ledCommRx.BackColor = Color.DarkOrange;
                        else
                            ledCommRx.BackColor = Color.White;
                        break;
                    }
                case e_LED_t.PROGRAM:
                    {

                        led_i32RxPeriodNum = PeriodNum;
                        led_i32RxOnWidthNum = OnWidthNum;
                        if (led_i32RxOnWidthNum > led_i32RxPeriodNum)
                        {
                            led_i32RxOnWidthNum = led_i32RxPeriodNum;
                        }
                        if (led_i32RxBehaviorCnt > led_i32RxPeriodNum)
                        {
                            led_i32RxBehaviorCnt = 0;
                        }
                        if (led_i32RxBehaviorCnt <= led_i32RxOnWidthNum)
                            ledCommRx.BackColor = Color.DarkOrange;
                        else
                            ledCommRx.BackColor = Color.White;
                        break;
                    }
                default:
                    {
                        ledCommRx.BackColor = Color.White;
                        led_i32RxBehaviorCnt = 0;
                        break;
                    }
            }

        }
  
        
        //Transmit and repsonse control
        private void Comm_vInit()
        {
            //General
            comm_u32TimeoutCnt = 0;
            // Clearing comm_bCmdSentFlag makes the G4 receive handler ignore input until the next
            // send. Comm_TimeoutMon calls this after a reply timeout so that polling can start
            // again.
            comm_bTimeoutFlag = false;
            comm_bTxEna = true;
            comm_bNAKFlag = false;
            comm_bNewCmd = false;
            comm_bCmdSentFlag = false;
            comm_i32TxCounter = 0;
            comm_i32RxCounter = 0;

            comm_i32TxCycleNum = 0;
            comm_i32RxCycleNum = 0;
            comm_i32RxLength = 0;

            // Reports are set back to hex format on every reset.
            comm_u8ReportFormat = REPORT_HEX_FORMAT;  
        }

        // Summary:
        //       Prepare the data to post.
        // Parameters:
        //      IN:
        //       isWrite: is a write operation
        //      payload: payload
        //      len: length  
        public void PrepareSendData(  bool isWrite,
                                      byte[] payload,
                                      UInt16 len)
        {
            // In BLE mode the frame is split into dongle packets by sendArray; otherwise the frame
            // bytes go to the port as they are.
            if (main_bBLEProtocol)
            {
            	sendArray(payload, len);
            }
            else
            {
                Comm_WriteDataToPort(true, payload, len);
            }            
        }

        // Summary:
        //       Send one array.
        // Parameters:
        //       IN:
        //       dataArray + length.
        private void sendArray(byte[] dataArray, UInt16 length)
        {
            // Each packet has a 9-byte header followed by up to 20 payload bytes, which fills the
            // 29-byte array. remainLen counts the payload bytes already sent.
            int packetNo = 0;
            int remainLen = 0;
            byte[] transmitPacket = new byte[29];
            if (!this.comport.IsOpen)
            {
                MessageBox.Show(this, "Please open the port first!",
                                      "Warning",
                                       MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return;
            }
            else
            {

                // These three fixed header bytes are the same in every packet and are never
                // changed inside the loop.
                transmitPacket[0] = 0x01;
                transmitPacket[1] = 0x23;
                transmitPacket[2] = 0xFD;

                // The connection handle bytes are the ones stored by the NOTIFY step of
                // mg_vG4ProtocolReceivedProcess, so they must be captured before data is sent.
                transmitPacket[4] = mg_u8ConnectHandleLow;
                transmitPacket[5] = mg_u8ConnectHandleHigh;
                transmitPacket[6] = 0x22;
                transmitPacket[7] = 0x00;
                //spec.4.1 P65: Att_Value_Request: Data Payload (by VSD for Sensor)

                transmitPacket[8] = Convert.ToByte(length);
                // Byte 8 holds the chunk length and byte 3 holds the chunk length plus 5. The loop
                // sets both again for each packet. Convert.ToByte throws an OverflowException when
                // length + 5 exceeds 255.
                transmitPacket[3] = Convert.ToByte(length + 5);


                // tempRemain equals the bytes still unsent, because packetNo grows only with full
                // packets. For example, a length of 45 sends two 29-byte packets and then one
                // 14-byte packet. A length of 0 sends nothing, but the sent flags below are still
                // set.
                while (remainLen < length)
                {
                    int tempRemain = length - packetNo * 20;

                    if (tempRemain > 20)
                    {
                        transmitPacket[8] = 0x14;
                        transmitPacket[3] = 0x19;
                        Array.Copy(dataArray, remainLen, transmitPacket, 9, 20);
                        remainLen += 20;

                        // Packets are logged only while a firmware programming run is shown as in
                        // progress and the update form is open. The index logged depends on
                        // whether binary programming is active.
                        if ((FirmwareUpdate.btnProgram.Text == "Progress" || FirmwareUpdate.btnCycleProgram.Text == "CycleProgress") && FirmwareUpdate.bClosed == false)
                        {
                          if(mg_bBinProgram == false)
                            {
                                LogAux("Tx[" + mg_u32FirmwareDataIndex + "]:" + ByteArrayToVariableString(transmitPacket, 29, 0));
                            }
                            else
                            {
                                LogAux("Tx[" + mg_u32PacketNumber + "]:" + ByteArrayToVariableString(transmitPacket, 29, 0));
                            }
                        }

                        comport.Write(transmitPacket, 0, 29);

                        packetNo++;

                    }
                    else
                    {
                        // The final chunk has at most 20 bytes. Byte 8 and byte 3 are set to its
                        // size, so 5 bytes give 5 and 10.
                        transmitPacket[8] = Convert.ToByte(tempRemain);
                        transmitPacket[3] = Convert.ToByte(tempRemain + 5);
                        Array.Copy(dataArray, remainLen, transmitPacket, 9, tempRemain);
                        remainLen += tempRemain;
                        if ((FirmwareUpdate.btnProgram.Text == "Progress" || FirmwareUpdate.btnCycleProgram.Text == "CycleProgress") && FirmwareUpdate.bClosed == false)
                        {
                            if (mg_bBinProgram == false)
                            {
                                LogAux("Tx[" + mg_u32FirmwareDataIndex + "]:" + ByteArrayToVariableString(transmitPacket, tempRemain + 9, 0));
                            }
                            else
                            {
                                LogAux("Tx[" + mg_u32PacketNumber + "]:" + ByteArrayToVariableString(transmitPacket, tempRemain + 9, 0));
                            }
                        }

                        // Only the header and this chunk are written. Bytes left in the reused
                        // array from an earlier full packet are not sent.
                        comport.Write(transmitPacket, 0, tempRemain + 9);
                    }
                   
                }

                // Setting comm_bCmdSentFlag allows mg_vG4ProtocolReceivedProcess to read the
                // reply.
                comm_bNewCmd = false;
                comm_bCmdSentFlag = true;
            }
        }
        
        /// <summary>
        /// Writes len bytes of payload without wrapping them. It then marks a command as sent and
        /// pulses the Tx LED: as a blink pattern on the monitor page, and as a toggle on any other
        /// page.
        /// </summary>
        private void Comm_WriteDataToPort(
                                          bool isWrite,
                                          byte[] payload,
                                          UInt16 len)
        {
            if (!this.comport.IsOpen)
            {
                MessageBox.Show(this, "Please open the port first!",
                                      "Warning",
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // comm_bCmdSentFlag gates reception, so it is set only after a successful write; if
            // Write throws, the flags are not changed.
            comport.Write(payload, 0, len);
            comm_bNewCmd = false;
            comm_bCmdSentFlag = true;

            if (tabControl1.SelectedTab == tabPageMon)
            {
                Led_CommTxBehavior(e_LED_t.PROGRAM, LED_PERIOD_NUM, LED_ON_WIDTH_NUM);
            }
            else
            {
                Led_CommTxBehavior(e_LED_t.TOGGLE, 0, 0);
            }
        }

        /// <summary>
        /// Sends received data to the Modbus handler while the Modbus tool page is running or in
        /// write mode, or while binary programming is active. All other data goes to the G4 frame
        /// handler.
        /// </summary>
        private void Comm_PortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (comport.IsOpen)
            {
                if (tabControl1.SelectedTab == tabPageModbusTool && (btnModbusToolPageStart.Text == STRING_STOP || rbtnModbusToolPageWrite.Checked))
                {
                    mg_vModbusProtocolReceivedProcess();
                }
                else if (mg_bBinProgram == true)
                {
                    mg_vModbusProtocolReceivedProcess();
                }
                else
                {
                    mg_vG4ProtocolReceivedProcess();
                }
            }
        }

        /// <summary>
        /// Builds a frame from the command table entry at index. The layout is 0x02, ECB_ENQ,
        /// mg_u8CommId, a length byte N, cmd, sub-command, N - 2 big-endian data bytes, a two-byte
        /// CRC and 0x03, so the frame is N + 7 bytes long. A read has N = 2, has no data bytes and
        /// ignores data.
        /// </summary>
        private void Comm_SendCmdInTable(e_COMMAND_INDEX_t index, AccessType access, int data)
        {
            const int SIZE_OUTPUT = 255;
            UInt16 size = 0;
            byte[] dataOut = new byte[SIZE_OUTPUT];
            byte i = 0;

            i = (byte)index;

            dataOut[0] = 0x02;
            dataOut[1] = ECB_ENQ;
            dataOut[2] = mg_u8CommId;

            // For a read, data is ignored and only the command pair is sent.
            if (access == AccessType.RWF_READ)
            {
                dataOut[3] = 0x02;
                dataOut[4] = mg_asCommand[i].u8Cmd;
                dataOut[5] = mg_asCommand[i].u8SubCmd;
            }
            else
            {
                // For a write, N is the format's byte count plus 2, and bit 7 is set in the
                // sub-command. For example, a 16-bit format gives N = 4, and data 0x1234 is sent
                // as 0x12 0x34 in bytes 6 and 7.
                dataOut[3] = mg_GetFormatLength(mg_asCommand[i].eFormat);
                dataOut[3] += 2;
                dataOut[4] = mg_asCommand[i].u8Cmd;
                dataOut[5] = mg_asCommand[i].u8SubCmd;
                dataOut[5] += 128; //write command = Get command + 0x80(bit7)

                // Lengths 3 to 6 match 1 to 4 data bytes. Higher-order bits of data that do not
                // fit are dropped by the masks.
                switch (dataOut[3])
                {
                    case 3:
                        {
                            dataOut[6] = Convert.ToByte(data & 0xFF);
                            break;
                        }
                    case 4:
                        {
                            dataOut[6] = Convert.ToByte((data >> 8) & 0xFF);
                            dataOut[7] = Convert.ToByte(data & 0xFF);
                            break;
                        }
                    case 5:
                        {
                            dataOut[6] = Convert.ToByte((data >> 16) & 0xFF);
                            dataOut[7] = Convert.ToByte((data >> 8) & 0xFF);
                            dataOut[8] = Convert.ToByte(data & 0xFF);
                            break;
                        }
                    case 6:
                        {
                            dataOut[6] = Convert.ToByte((data >> 24) & 0xFF);
                            dataOut[7] = Convert.ToByte((data >> 16) & 0xFF);
                            dataOut[8] = Convert.ToByte((data >> 8) & 0xFF);
                            dataOut[9] = Convert.ToByte(data & 0xFF);
                            break;
                        }
                }
            }

            //CRC
            dataOut[dataOut[3] + 4] = Convert.ToByte(CRC_DeltaCRC16(dataOut, dataOut[3] + 4) & 0xFF);
            // The CRC covers bytes 0 to N + 3, and its low byte is placed first. For N = 4, the
            // CRC is over 8 bytes, goes in bytes 8 and 9, the end byte is byte 10, and size is 11.
            dataOut[dataOut[3] + 5] = Convert.ToByte((CRC_DeltaCRC16(dataOut, dataOut[3] + 4) >> 8) & 0xFF);
            dataOut[dataOut[3] + 6] = 0x03;
            size = Convert.ToUInt16(dataOut[3] + 7);

            this.PrepareSendData(true, dataOut, size);
        }

        /// <summary>
        /// Same frame as Comm_SendCmdInTable, except that a write carries the characters of au8Data
        /// as data bytes, so N is the character count plus 2.
        /// </summary>
        private void Comm_SendStringCmdInTable(e_COMMAND_INDEX_t index, AccessType access, char[] au8Data)
        {
            const int SIZE_OUTPUT = 255;
            UInt16 size = 0;
            byte[] dataOut = new byte[SIZE_OUTPUT];
            byte i = 0;
            i = (byte)index;

            dataOut[0] = 0x02;
            dataOut[1] = ECB_ENQ;
            dataOut[2] = mg_u8CommId;

            if (access == AccessType.RWF_READ)
            {
                dataOut[3] = 0x02;
                dataOut[4] = mg_asCommand[i].u8Cmd;
                dataOut[5] = mg_asCommand[i].u8SubCmd;
            }
            else
            {
                // Each char is cast to byte, which keeps only its low 8 bits.
                dataOut[3] = (byte)(au8Data.Length + 2);
                dataOut[4] = mg_asCommand[i].u8Cmd;
                dataOut[5] = mg_asCommand[i].u8SubCmd;
                dataOut[5] += 128; //write command = Get command + 0x80(bit7)

                // i is reused as the loop index here. This is safe because the table entry was
                // already read through it above.
                for (i = 0; i < au8Data.Length; i++)
                {
                    dataOut[6 + i] = (byte)au8Data[i];
                }
            }

            //CRC
            dataOut[dataOut[3] + 4] = Convert.ToByte(CRC_DeltaCRC16(dataOut, dataOut[3] + 4) & 0xFF);
            dataOut[dataOut[3] + 5] = Convert.ToByte((CRC_DeltaCRC16(dataOut, dataOut[3] + 4) >> 8) & 0xFF);
            dataOut[dataOut[3] + 6] = 0x03;
            size = Convert.ToUInt16(dataOut[3] + 7);

            this.PrepareSendData(true, dataOut, size);
        }
           
        //Communication Monitor
        private void Comm_TimeoutMon()
        {
            // Each call counts one tick toward two limits. The reply timeout resets communication
            // state, and the much longer command timeout drops the access level.
            UInt32 maxTimeOutCnt = 0;

            // Monitoring stops while either debug switch is off, and the counters then keep their
            // values.
            if (!debug_bTimeoutMonEna || !debug_bPageUpdateEna) return;

            // The Modbus tool page does its own reply handling, so no timeout is counted here.
            if (tabControl1.SelectedTab == tabPageModbusTool)
            {
                return;
            }

            comm_u32TimeoutCnt++;

            // The tick limit is chosen so that the timeout lasts about the same time at any timer
            // period. For example, 1 ms × 5000 = 5 s and 200 ms × 25 = 5 s. Any unknown interval
            // uses 100 ticks.
            if (tmrPeriod.Interval.Equals(1))
                {
                    maxTimeOutCnt = 5000;
                }
            else if (tmrPeriod.Interval.Equals(TIMER_PERIOD_SMALL))
                {
                    maxTimeOutCnt = 250;
                }
            else if (tmrPeriod.Interval.Equals(TIMER_PERIOD_MEDIUM))
                {
                    maxTimeOutCnt = 100;
                }
            else if (tmrPeriod.Interval.Equals(TIMER_PERIOD_BLE))
                {
                    maxTimeOutCnt = 50;
                }
            else if (tmrPeriod.Interval.Equals(TIMER_PERIOD_BLE))
                {
                    maxTimeOutCnt = 50;
                }
            else if (tmrPeriod.Interval.Equals(200))
                {
                    maxTimeOutCnt = 25;
                }
            else if (tmrPeriod.Interval.Equals(TIMER_PERIOD_LARGE))
                {
                    maxTimeOutCnt = 10;
                }
                else
                {
                    maxTimeOutCnt = 100;
                }

                
            // Once the limit is passed, the flag is raised and the counter restarts. The
            // communication, LED and command states are then reset, so the next poll starts
            // afresh; comm_u32TimeoutCycleCnt counts how many timeouts have come in a row.
            if (comm_u32TimeoutCnt > maxTimeOutCnt)
            {
                comm_bTimeoutFlag = true;
                comm_u32TimeoutCnt = 0;
                comm_u32TimeoutCycleCnt++;
                
                Comm_vInit();
                Led_vInit();
                Cmd_vInit();
                LogAux("Timeout occur...   Cycle counter = " + comm_u32TimeoutCycleCnt
                        + "\nNo data is received for more than " + comm_u32TimeoutCycleCnt * 5 + " seconds.");
            }

            // The command timeout limit is 360 times the reply limit. At a 200 ms period this is
            // 25 × 360 = 9000 ticks, or 1800 s.
            cmd_u32TimeoutCnt++;

            //Handle CMD Timeout
            if (cmd_u32TimeoutCnt > (maxTimeOutCnt * 360))
            {
                // Clearing the access flag and setting the level to UINT8_NAK means access must be
                // gained again before protected commands are used.
                cmd_u32TimeoutCnt = 0;

                //Reset all variables related with Access Level Function!
                cmd_bGetAccessSuccessFlag = false;
                cmd_u8AccessLevel = UINT8_NAK;
                LogAux("CMD Timeout occur! \nAfter " + CMD_TIMEOUT_SECONDS + " seconds.");

            }
         
        }

        /// <summary>
        /// Reads the bytes waiting on the port and adds them to rcvBuffer: a frame passes either
        /// raw or through the BLE dongle state machine in mg_eInitBle. Once a complete frame with a
        /// valid CRC is present, the handler copies its payload, runs the firmware-update or
        /// monitor-value steps, and ends the wait for a reply.
        /// </summary>
        private void mg_vG4ProtocolReceivedProcess()
        {
            //Receive data now
            int iRxLength;

            if (comport.IsOpen)
                iRxLength = comport.BytesToRead;
            else
                iRxLength = 0;

            // buffer is given the size of this chunk. In BLE mode it keeps that size even when the
            // read loop stops early.
            buffer = new byte[iRxLength];

            // With no command outstanding, nothing is read, and the bytes stay in the port's input
            // buffer for a later event.
            if (comm_bCmdSentFlag == false)
            {
                return;
            }

            // Reads one byte at a time until the chunk is full. mg_u8BufIndex is the write
            // position and is reset to 0 after the loop.
            while ((comm_bCmdSentFlag == true) && (comport.IsOpen == true)  && (mg_u8BufIndex < iRxLength))
            {
                try
                {
                    //Get a new byte
                    byte u8Receive = Convert.ToByte(comport.ReadByte());
                    buffer[mg_u8BufIndex++] = u8Receive;
                }
                catch (Exception ex)
                {
                    // A read failure stops the BLE timer, closes the port and puts the controls
                    // and main state back to their start.
                    MessageBox.Show("Read buffer failed!", "Warning");
                    if (InitBleTimer != null)
                    {
                        InitBleTimer.Stop();
                    }
                    comport.Close();
                    Init_EnableControls();
                    Main_vInit();
                    break;
                }
            }
            mg_u8BufIndex = 0;

            // Drops all data when the gathered total or this chunk reaches 255, or when the chunk
            // will not fit in rcvBuffer. The frame being gathered is then lost and must be sent
            // again.
            if (comm_i32RxLength >= 255 || iRxLength >= 255 || comm_i32RxLength + iRxLength > rcvBuffer.Length)
            {
                comm_i32RxLength = 0;
                comport.DiscardInBuffer();
                return;
            }

            // Without BLE, each chunk is added after the bytes already gathered, so one frame may
            // arrive over several events.
            if (main_bBLEProtocol == false)
            {
                comm_i32RxLength += iRxLength;
                buffer.CopyTo(rcvBuffer, comm_i32RxLength - iRxLength);
            }
            else
            {
                switch (mg_eInitBle)
                {
                    case eInitBle_t.START_GENERAL_DISCOVER:
                        {
                            comm_i32RxLength += iRxLength;
                            buffer.CopyTo(rcvBuffer, comm_i32RxLength - iRxLength);

                            // Both discovery cases use only the bytes gathered from this event,
                            // because the buffer is cleared at the end of this case.
                            if (rcvBuffer[2] == 0x26 || rcvBuffer[2] == 0x29)
                            {
                                getDeviceList(rcvBuffer);
                                //if it is Barcode match fail,do not stop, but continue to scan on UI.
                                if (chbScanBarcode.Checked == false && mg_bBarcodeMatchFail == false)
                                {
                                    this.chbScanBarcode.Enabled = true;
                                    this.cmbBLEDevice.Text = "Select device manually or scan barcode and click connect.";
                                    this.cmbBLEDevice.Enabled = true;
                                }

                            }
                            else if (rcvBuffer[1] == 0xFF && comm_i32RxLength == mg_au8DiscoverOver.Length)
                            {
                                // Any byte that differs from mg_au8DiscoverOver counts as a failed
                                // search and closes the port. Even so, the state still moves on to
                                // DISCOVER_OVER.
                                for (int index = 0; index < mg_au8DiscoverOver.Length; index++)
                                {
                                    if (rcvBuffer[index] != mg_au8DiscoverOver[index])
                                    {
                                        this.cmbBLEDevice.Text = "Device search failed! Please reopen the serial port.";
                                        this.cmbBLEDevice.Items.Clear();
                                        this.btnOpen.Text = "OPEN";
                                        comport.Close();
                                        break;
                                    }
                                }
                                mg_eInitBle = eInitBle_t.DISCOVER_OVER;
                            }
                            iRxLength = 0;
                            comm_i32RxLength = 0;
                            Array.Clear(rcvBuffer, 0, rcvBuffer.Length);
                        }
                        break;
                    case eInitBle_t.NOTIFY:
                        {
                            comm_i32RxLength += iRxLength;
                            buffer.CopyTo(rcvBuffer, comm_i32RxLength - iRxLength);

                            // When the bytes at 8 and 10 match, bytes 12 and 13 are taken as the
                            // connection handle. sendArray uses this handle, and it is also
                            // patched into the notify request that is sent next. Any other chunk
                            // is thrown away.
                            if (rcvBuffer[8] == 0x3E && rcvBuffer[10] == 0x01)
                            {
                                mg_u8ConnectHandleLow = rcvBuffer[12];
                                mg_u8ConnectHandleHigh = rcvBuffer[13];

                                mg_au8SetNotify[4] = mg_u8ConnectHandleLow;
                                mg_au8SetNotify[5] = mg_u8ConnectHandleHigh;
                                Comm_WriteDataToPort(true, mg_au8SetNotify, (ushort)mg_au8SetNotify.Length);
                                mg_eInitBle = eInitBle_t.SEND_DATA;
                            }
                            else
                            {
                                comm_i32RxLength = 0;
                                Array.Clear(rcvBuffer, 0, rcvBuffer.Length);
                            }
                        }
                        break;
                    case eInitBle_t.SEND_DATA:
                           // In SEND_DATA, a notification is recognised by bytes 1, 3 and 4 (0xFF,
                           // 0x0F, 0x0C). The first 10 bytes are a dongle header and are stripped
                           // when the whole notification (byte 2 + 3) arrived in one chunk.
                           // Otherwise the chunk, also one too short to show those bytes, is kept
                           // raw and DECODE_DATA gathers the rest.
                                if (iRxLength > 0 && (iRxLength < 5 || (buffer[1] == 0xFF && buffer[3] == 0x0F && buffer[4] == 0x0C)))
                                {
                                    if ((iRxLength > 10) && iRxLength == buffer[2] + 3)
                                    {
                                        Array.Copy(buffer, 10, rcvBuffer, comm_i32RxLength, iRxLength - 10);
                                        comm_i32RxLength += iRxLength - 10;
                                    }
                                    else
                                    {
                                        Array.Copy(buffer, 0, rcvBuffer, comm_i32RxLength, iRxLength);
                                        comm_i32RxLength += iRxLength;
                                        mg_eInitBle = eInitBle_t.DECODE_DATA;
                                    }
                                }
                        break;
                    case eInitBle_t.DECODE_DATA:
                            // Adds each chunk to the partial notification. Byte 2 + 3 is the
                            // complete size, and it includes the 10-byte header.
                            Array.Copy(buffer, 0, rcvBuffer, comm_i32RxLength, iRxLength);
                            comm_i32RxLength += iRxLength;
                            // Once the notification is complete, the 10-byte header is shifted out
                            // so that the G4 frame starts at index 0. The state then goes back to
                            // SEND_DATA.
                            if (comm_i32RxLength > 10 && comm_i32RxLength == rcvBuffer[2] + 3)
                            {
                                Array.Copy(rcvBuffer, 10, rcvBuffer, 0, comm_i32RxLength - 10);
                                comm_i32RxLength -= 10;
                                mg_eInitBle = eInitBle_t.SEND_DATA;
                            }
                            else if (comm_i32RxLength > rcvBuffer[2] + 3)
                            {
                                // A notification longer than its size byte allows is dropped.
                                comm_i32RxLength = 0;
                                mg_eInitBle = eInitBle_t.SEND_DATA;
                            }
                        break;
                    default:
                            // In the other BLE states, received bytes are thrown away.
                            comm_i32RxLength = 0;
                            Array.Clear(rcvBuffer, 0, rcvBuffer.Length);
                        break;
                }

                // A notification still being gathered holds no whole frame to check yet.
                if (mg_eInitBle == eInitBle_t.DECODE_DATA)
                {
                    return;
                }
            }
            

            //Do not receive or receive enough data, calculate CRC after decoding
            if (comm_i32RxLength == rcvBuffer[3] + 7)
            {
                // A frame passes when the CRC over everything except the final end byte, CRC bytes
                // included, comes out as zero.
                if (CRC_DeltaCRC16(rcvBuffer, comm_i32RxLength - 1) == 0)
                {
                    // A valid frame ends the wait: comm_bCmdSentFlag is cleared so no more bytes
                    // are read until the next send, and the Rx LED and the timeout counters are
                    // updated.
                    main_bSendSuccessFlag = true;

                    comm_bNewCmd = true;
                    comm_bCmdSentFlag = false;
                    comm_i32RxCounter++;//COM Rx Cnt
                    if (tabControl1.SelectedTab == tabPageMon)
                    {
                        Led_CommRxBehavior(e_LED_t.PROGRAM, LED_PERIOD_NUM, LED_ON_WIDTH_NUM);
                    }
                    else
                    {
                        Led_CommRxBehavior(e_LED_t.TOGGLE, 0, 0);
                    }
                    comm_u32TimeoutCnt = 0;
                    comm_u32TimeoutCycleCnt = 0;
                    //Clear the timer of no data received 
                    mg_u16PacketTimeOutCnt = 0;

                    // ECB_NAK in byte 1 marks a NAK reply. This branch only takes it for frames
                    // shorter than 10 bytes.
                    if (comm_i32RxLength < 10 && rcvBuffer[1] == ECB_NAK)//Response failed
                    {
                        comm_i32RxLength = 0;
                        comm_bNAKFlag = true;
                        if (debug_bReportDisEna) LogAux("Rx Data: " + ByteArrayToVariableString(rcvBuffer, rcvBuffer[3] + 7, 0) + "\nResult: No Acknowledge");
                    }
                    else //Response Successfully
                    {
                        // Copies the N - 2 payload bytes, which start at index 6, into
                        // mg_au8RxBuf, stopping at that buffer's length.
                        for (uint i = 0; i < rcvBuffer[3] - 2 && i < mg_au8RxBuf.Length; i++)
                        {
                            mg_au8RxBuf[i] = rcvBuffer[6 + i];
                        }

                        if (debug_bReportDisEna) LogAux("Rx Data: " + ByteArrayToVariableString(rcvBuffer, rcvBuffer[3] + 7, 0)
                                                                                + "\nResult  : (" + Convert.ToString(rcvBuffer[4]).PadLeft(3, ' ') + "," + Convert.ToString(rcvBuffer[5]).PadLeft(3, ' ') + "): "
                                                                                + ByteArrayToVariableString(rcvBuffer, rcvBuffer[3] - 2, 6) + "    √");

                        comm_i32RxLength = rcvBuffer[3] - 2;
                    }

                    // To display the data if reading energy.
                    if (rcvBuffer[4] == 0x19 && rcvBuffer[5] == 0x01 && FirmwareUpdate.btnCycleProgram.Text == "CycleProgress" && FirmwareUpdate.bClosed == false)
                    {
                        // The energy reply is decoded by its cmd/sub-command pair in bytes 4 and
                        // 5, but only during a cycle programming run.
                        if (rcvBuffer[1] == ECB_NAK)  // read energy NAK
                        {
                            u64ReadEnergy = UINT64_NAK;
                        }
                        else if (rcvBuffer[6] == 0 && rcvBuffer[7] == 0 && rcvBuffer[8] == 0 && rcvBuffer[9] == 0 && rcvBuffer[10] == 0 && rcvBuffer[11] == 0 && rcvBuffer[12] == 0 && rcvBuffer[13] == 0) // is cleared
                        {
                            // An all-zero 8-byte value counts as cleared energy. It ends the cycle
                            // run and unlocks the list buttons.
                            FirmwareUpdate.btnCycleProgram.Text = "CycleProgram";
                            FirmwareUpdate.btnAdd.Enabled = true;
                            FirmwareUpdate.btnDelete.Enabled = true;
                            FirmwareUpdate.btnClear.Enabled = true;

                            bReadEnergy = true;
                            bWaitTenMinutes = false;
                            MessageBox.Show("Energy is cleared! Please check.");
                        }
                        else
                        {
                            // Any other energy value is only logged with the cycle number and the
                            // MCU index.
                            bReadEnergy = false;
                            LogAux("\nCycle " + u32CycleNum + "- Version " + mg_u16McuIndex + ": " + ByteArrayToHexString(rcvBuffer, rcvBuffer[3] - 2, 6) + "\n");

                        }

                    }
                    else if (FirmwareUpdate.btnProgram.Text == "Progress" || FirmwareUpdate.btnCycleProgram.Text == "CycleProgress")
                    {
                        if (FirmwareUpdate.bClosed == false)
                        {
                            // A reply that arrives after the UPDATA_OVER step finishes one MCU.
                            // Its row is marked successful, the next MCU is selected, the update
                            // indexes are cleared and both step fields are put back to
                            // READ_SIGNATURE_PART1 for that MCU. This also starts the ten-minute
                            // wait before the energy read.
                            if (eFirmwareUpdateLastStep == eFirmwareUpdateStep_t.UPDATA_OVER)
                            {
                                startTime = DateTime.Now;
                                bWaitTenMinutes = true;
                                bReadEnergy = true;
                                FirmwareUpdate.dgvFileLoad.Rows[mg_u16McuIndex].Cells[3].Value = "√";
                                FirmwareUpdate.dgvFileLoad.Rows[mg_u16McuIndex].Cells[4].Value = "Success";

                                sTest = "Success";
                                u64TestCnt++;

                                mg_u16McuIndex++;

                                mg_bProgramIsGoing = false;
                                comm_bNAKFlag = false;
                                mg_u32FirmwareDataIndex = 0;
                                mg_u32FirmwareDataLastIndex = 0;
                                eFirmwareUpdateStep = eFirmwareUpdateStep_t.READ_SIGNATURE_PART1;
                                eFirmwareUpdateLastStep = eFirmwareUpdateStep_t.READ_SIGNATURE_PART1;

                            }
                            else
                            {
                                // For any other step, each valid reply moves the update state
                                // machine forward by calling FirmwareUpdateProcess.
                                FirmwareUpdateProcess();
                            }
                        }
                    }
                }

                // The gathered length is cleared once a frame of the expected size has been
                // handled, even when its CRC failed, so a frame with a bad CRC is dropped.
                comm_i32RxLength = 0;
            }
            else if (comm_i32RxLength > rcvBuffer[3] + 7)
            {
                // More bytes than the length byte allows cannot be one frame, so everything
                // gathered is thrown away.
                comm_i32RxLength = 0;
            }

            if ((btnStart.Text == STRING_STOP) || (FirmwareUpdate.bClosed == false))
            {
                return;//using return instead of else is for the coding standard
            }
            else
            {
                // LENGTH_OF_COMMAND_LIST means no configuration is pending, so the current command
                // comes from the update list instead of the configuration index.
                main_u8CurrentIndex = (main_u8CurrentConfIndex == LENGTH_OF_COMMAND_LIST) ? main_au8UpdateCmdList[main_u8CurrentUpdateListIndex] : main_u8CurrentConfIndex;
                // main_bSendSuccessFlag is set only by a frame that passed the CRC check above. A
                // NAK reply clears comm_bNAKFlag here and takes the NAK update path.
                if (main_bSendSuccessFlag == true)
                {
                    if (comm_bNAKFlag == false)
                    {
                        Main_MonitoringValueUpdateWhenACK(main_u8CurrentIndex);
                    }
                    else
                    {
                        comm_bNAKFlag = false; //reset NAK Flag
                        Main_MonitoringValueUpdateWhenNAK(main_u8CurrentIndex);
                    }
                }
                
            }
        }
    }
}
