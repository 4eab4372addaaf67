/*
 * Partial FormMain code that formats replies to multi-command requests into a text box and keeps
 * the set of enabled multi-commands in step with their checkboxes. It also runs the per-tick work
 * of the Modbus tool, inverter settings, monitoring threshold and inverter info pages. Each page's
 * init method fills its own configuration and update command-number lists. Its process method
 * copies those lists and their sizes into the shared main_au8ConfCmdList, main_au8UpdateCmdList
 * and count fields before calling the common Main_ routines, so the shared lists hold whichever
 * page's lists were copied last. Received values come from rcvBuffer or from mg_asCommand entries,
 * where Int32.MaxValue marks a value with no answer and is shown as STRING_NAK. Output lines are
 * prepended, so text boxes list the newest entry first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.IO.Ports;


namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        //////////////////
        // MG method(s) //
        private void MultiCmdResult(TextBox txb, CheckBox chb, ComboBox cmbFormat, ushort u16ReceivedCount)
        {
            // Writes one reply from rcvBuffer into txb as a line tagged with the three-digit
            // counter from displayDEC, prepending it so the newest reply is on top. The layout it
            // relies on: rcvBuffer[3] holds a length two more than the payload, bytes 4 and 5
            // identify the reply, and the payload starts at index 6. cmbFormat.Text picks the
            // rendering, and chb asks for a signed reading in the combined integer formats.
            int data;
            byte rcvDataLen = 0;
            // Payload length in bytes, e.g. rcvBuffer[3] = 4 gives 2. The byte cast wraps 0 or 1
            // to 254 or 255, which in the combined formats reach the hex fallback below.
            rcvDataLen = (byte)(rcvBuffer[3] - 2);
            // A pending NAK takes precedence over any buffer content; the flag is consumed here so
            // the next reply is decoded normally.
            if (comm_bNAKFlag)
            {
                comm_bNAKFlag = false;
                txb.Text = "[" + displayDEC(u16ReceivedCount) + "]: No Acknowledge\r\n" + txb.Text;
                return;
            }
            // All these format names share one path: the value is combined according to the
            // payload length, not the chosen name, so 'UByte' with a 4-byte reply still shows a
            // 4-byte number.
            if (cmbFormat.Text == "COMB" || cmbFormat.Text == "UByte" || cmbFormat.Text == "IByte" || cmbFormat.Text == "UInt" || cmbFormat.Text == "Int" || cmbFormat.Text == "3Bytes" || cmbFormat.Text == "Long")
            {
                // Replies tagged 0x79 0x0C or 0x7B 0x0C are refused as integers here, while the
                // HEX and DEC branches show them with PWR and SAF prefixes.
                if (rcvBuffer[4] == 0x79 && rcvBuffer[5] == 0x0C)
                {
                    txb.Text = "[" + displayDEC(u16ReceivedCount) + "]: Can't be combined, data length is wrong!\r\n" + txb.Text;
                    return;
                }
                else if (rcvBuffer[4] == 0x7B && rcvBuffer[5] == 0x0C)
                {
                    txb.Text = "[" + displayDEC(u16ReceivedCount) + "]: Can't be combined, data length is wrong!\r\n" + txb.Text;
                    return;
                }
                else
                {
                    if (rcvDataLen == 1)
                    {
                        // comb 1 byte
                        data = rcvBuffer[6];
                        // With chb checked, a set top bit means negative: 0xFE reads as 254 and
                        // becomes 254 - 256 = -2.
                        if (chb.Checked && rcvBuffer[6] >= 0x80)
                        {
                            data = 0 - (256 - data);
                        }
                        txb.Text = "[" + displayDEC(u16ReceivedCount) + "]: " + System.Convert.ToString(data) + "\r\n" + txb.Text;
                    }
                    else if (rcvDataLen == 2)
                    {
                        // comb 2 bytes
                        data = rcvBuffer[6] * 256 + rcvBuffer[7];
                        // Big-endian 16-bit two's complement: 0xFF 0x38 gives 65336, and 65336 -
                        // 65536 = -200.
                        if (chb.Checked && rcvBuffer[6] >= 0x80)
                        {
                            data = 0 - (65536 - data);
                        }
                        txb.Text = "[" + displayDEC(u16ReceivedCount) + "]: " + System.Convert.ToString(data) + "\r\n" + txb.Text;
                    }
                    else if (rcvDataLen == 3)
                    {
                        // comb 3 bytes
                        data = rcvBuffer[6] * 0x10000 + rcvBuffer[7] * 0x100 + rcvBuffer[8];
                        // Three-byte values are shown unsigned whatever chb says; 0xFF 0xFF 0xFF
                        // shows 16777215.
                        txb.Text = "[" + displayDEC(u16ReceivedCount) + "]: " + System.Convert.ToString(data) + "\r\n" + txb.Text;
                    }
                    else if (rcvDataLen == 4)
                    {
                        // comb 4 bytes
                        data = rcvBuffer[6] * 0x1000000 + rcvBuffer[7] * 0x10000 + rcvBuffer[8] * 0x100 + rcvBuffer[9];
                        // The negative value is rebuilt by inverting the top three bytes and
                        // taking 256 minus the last, which carries correctly: FF FF FF FE gives
                        // 0+0+0+2 = 2, negated to -2, and FF FF FE 00 gives 1*256 + 256 = 512,
                        // negated to -512.
                        if (chb.Checked && rcvBuffer[6] >= 0x80)
                        {
                            data = (255 - rcvBuffer[6]) * 0x1000000 + (255 - rcvBuffer[7]) * 0x10000 + (255 - rcvBuffer[8]) * 0x100 + (256 - rcvBuffer[9]);
                            data = 0 - data;
                        }
                        txb.Text = "[" + displayDEC(u16ReceivedCount) + "]: " + System.Convert.ToString(data) + "\r\n" + txb.Text;
                    }
                    else
                    {
                        // Lengths other than 1 to 4, including 0 when rcvBuffer[3] is 2, are shown
                        // as hex, passing the payload length and the start index 6.
                        txb.Text = "[" + displayDEC(u16ReceivedCount) + "]: " + ByteArrayToHexString(rcvBuffer, rcvBuffer[3] - 2, 6)
                                            + "\r\n" + txb.Text;
                    }
                    return;
                }
            }
            else if (cmbFormat.Text == "HEX")
            {
                // In HEX the two reply tags no longer block the reply; they only add a PWR or SAF
                // prefix to the same hex rendering.
                if (rcvBuffer[4] == 0x79 && rcvBuffer[5] == 0x0C)
                {
                    txb.Text = "PWR [" + displayDEC(u16ReceivedCount) + "]: " + ByteArrayToHexString(rcvBuffer, rcvBuffer[3] - 2, 6)
                        + "\r\n" + txb.Text;
                    return;
                }
                else if (rcvBuffer[4] == 0x7B && rcvBuffer[5] == 0x0C)
                {
                    txb.Text = @"SAF [" + displayDEC(u16ReceivedCount) + "]: " + ByteArrayToHexString(rcvBuffer, rcvBuffer[3] - 2, 6)
                        + "\r\n" + txb.Text;
                    return;
                }
                else
                {
                    txb.Text = "[" + displayDEC(u16ReceivedCount) + "]: " + ByteArrayToHexString(rcvBuffer, rcvBuffer[3] - 2, 6)
                        + "\r\n" + txb.Text;
                    return;
                }
            }
            else if (cmbFormat.Text == "STRING")
            {
                // STRING renders the payload bytes as ASCII text, using the same length and start
                // index as the hex branches.
                txb.Text = "[" + displayDEC(u16ReceivedCount) + "]: " + ByteArrayToAscii(rcvBuffer, rcvBuffer[3] - 2, 6)
                    + "\r\n" + txb.Text;
                return;
            }
            else if (cmbFormat.Text == "DEC")
            {
                // DEC mirrors the HEX branch, listing the payload bytes in decimal with the same
                // PWR and SAF prefixes.
                if (rcvBuffer[4] == 0x79 && rcvBuffer[5] == 0x0C)
                {
                    txb.Text = "PWR [" + displayDEC(u16ReceivedCount) + "]: " + ByteArrayToDecString(rcvBuffer, rcvBuffer[3] - 2, 6)
                        + "\r\n" + txb.Text;
                    return;
                }
                else if (rcvBuffer[4] == 0x7B && rcvBuffer[5] == 0x0C)
                {
                    txb.Text = @"SAF [" + displayDEC(u16ReceivedCount) + "]: " + ByteArrayToDecString(rcvBuffer, rcvBuffer[3] - 2, 6)
                        + "\r\n" + txb.Text;
                    return;
                }
                else
                {
                    txb.Text = "[" + displayDEC(u16ReceivedCount) + "]: " + ByteArrayToDecString(rcvBuffer, rcvBuffer[3] - 2, 6)
                        + "\r\n" + txb.Text;
                    return;
                }
            }
            else
            {
                // Any other format text, including an empty box, falls back to hex.
                txb.Text = "[" + displayDEC(u16ReceivedCount) + "]: " + ByteArrayToHexString(rcvBuffer, rcvBuffer[3] - 2, 6)
                        + "\r\n" + txb.Text;
            }
            return;
        }

        private void mg_MultiCmdStop()
        {
            // Returns the multi-command run to idle: the button shows STRING_START again, transmit
            // is re-enabled, and the success and NAK flags are cleared so a later start begins
            // from a clean state.
            btnStart.Text = STRING_START;
            main_bSendSuccessFlag = false;
            comm_bTxEna = true;
            comm_bNAKFlag = false;
        }

        private void mg_MultiCmdStopWhenWriteIncluded()
        {
            // The stop applies only when at least one command slot is set to write. When the write
            // count equals the number of write slots counted by mg_UpdateCmdStatus, the count is
            // reset to 0 before stopping, so the next run counts from zero.
            if (radFirstWrite.Checked || radSecWrite.Checked || radThirdWrite.Checked)
            {
                if (mg_i32MultiCmdWriteCnt == mg_i32MultiCmdWriteNum)
                {
                    mg_i32MultiCmdWriteCnt = 0;
                    mg_MultiCmdStop();
                }
            }
        }

        private void mg_UpdateCmdStatus()
        {
            // Keeps SendCmd holding the numbers 1, 2 and 3 of the enabled command slots and
            // enables each slot's group box to match its checkbox. The Contains checks keep each
            // number in SendCmd at most once however often this runs.
            if (chbFirstEn.Checked)
            {
                if (!SendCmd.Contains(1))
                {
                    SendCmd.Add(1);
                }
                grpBoxFirstCmd.Enabled = true;
            }
            else
            {
                if (SendCmd.Contains(1))
                {
                    SendCmd.Remove(1);
                }
                grpBoxFirstCmd.Enabled = false;
            }
            if (chbSecEn.Checked)
            {
                if (!SendCmd.Contains(2))
                {
                    SendCmd.Add(2);
                }
                grpBoxSecCmd.Enabled = true;
            }
            else
            {
                if (SendCmd.Contains(2))
                {
                    SendCmd.Remove(2);
                }
                grpBoxSecCmd.Enabled = false;
            }
            if (chbThirdEn.Checked)
            {
                if (!SendCmd.Contains(3))
                {
                    SendCmd.Add(3);
                }
                grpBoxThirdCmd.Enabled = true;
            }
            else
            {
                if (SendCmd.Contains(3))
                {
                    SendCmd.Remove(3);
                }
                grpBoxThirdCmd.Enabled = false;
            }

            // Counts how many slots are set to write, giving 0 to 3;
            // mg_MultiCmdStopWhenWriteIncluded compares its counter against this number.
            mg_i32MultiCmdWriteNum = 0;
            if (radFirstWrite.Checked) mg_i32MultiCmdWriteNum++;
            if (radSecWrite.Checked) mg_i32MultiCmdWriteNum++;
            if (radThirdWrite.Checked) mg_i32MultiCmdWriteNum++;
            if (mg_i32MultiCmdWriteNum > 3)
            {
                mg_i32MultiCmdWriteNum = 3;
            }
        }

        /// <summary>
        /// Formats a counter as three digits with leading zeros: 7 gives '007', 42 gives '042' and
        /// 999 stays '999'. Any value of 1000 or more is shown as '0'.
        /// </summary>
        private string displayDEC(uint data)
        {
            string str;
            if (data < 10)
            {
                str = "00" + System.Convert.ToString(data);
            }
            else if (data >= 10 && data < 100)
            {
                str = "0" + System.Convert.ToString(data);
            }
            else if (data >= 100 && data < 1000)
            {
                str = System.Convert.ToString(data);
            }
            else
            {
                data = 1;
                str = "0";
            }
            return str;
        }

        //////////////////
        // MODBUS TOOL  //
        //////////////////
        private void mg_vModbusToolPageInit()
        {
            /* Config command list requirement is meaningless */
            mg_au8ModbusToolPageConfCmdList = new byte[]
            {
                53,
            };

            // Sets up the Modbus tool page. The update list names the command numbers used while
            // this page is shown, and the controls are reset to a one-register read at address 1
            // shown in hex.
            mg_au8ModbusToolPageUpdateCmdList = new byte[]
            {
                0, 1, 6, 10, 29, 39, 34, 53,
            };

            mg_bWriteEnable = false;
            // The offset is read from the block selection as it stands before the combo text is
            // set below. With no item selected, SelectedIndex is -1 and the default case applies.
            mg_vGetModbusStartAddress();

            btnModbusToolPageStart.Text = STRING_START;
            rbtnModbusToolPageRead.Checked = true;
            cmbModbusToolPageBlockName.Text = "Vendor mode";
            txbModbusToolPageStartAddr.Text = "1";
            txbModbusToolPageSize.Text = "1";
            txbModbusToolPageData.Enabled = false;
            rbtnModbusToolPageFormatHex.Checked = true;
            txbModbusToolPageInfo.Text = "";
        }

        private void mg_vModbusToolPageProcess()
        {
            // Runs on each page tick and publishes this page's lists and their sizes into the
            // shared main_ fields that the common Main_ routines read, so this copy comes first.
            main_u8TotalConfIndexNum = Main_GetSizeOfCmdList(mg_au8ModbusToolPageConfCmdList);
            main_u8TotalUpdateIndexNum = Main_GetSizeOfCmdList(mg_au8ModbusToolPageUpdateCmdList);

            Main_CopyCmdList(mg_au8ModbusToolPageConfCmdList, main_au8ConfCmdList);
            Main_CopyCmdList(mg_au8ModbusToolPageUpdateCmdList, main_au8UpdateCmdList);

            // The button shows something other than STRING_START while a run is active, and only
            // then is a read request built. Setting debug_bReportDisEna silences the 'Update is
            // ongoing' log in the update processes.
            if (btnModbusToolPageStart.Text != STRING_START)
            {
                debug_bReportDisEna = true;
                mg_vModbusToolPageReadProcess();
            }
            Main_CommonBlockUpdateDisplay();
            main_bButtonClickedFlag = false;
        }

        private void mg_vModbusToolPageUpdateProcess()
        {
            // Counts one update cycle each time the flag is raised, then lets
            // Main_PageUpdateProcess carry on with the update list; the counter is logged unless
            // reports are disabled.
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

        private void mg_vModbusToolPageReadProcess()
        {
            // Builds a Modbus RTU read-holding-registers request and queues it. For example, with
            // the second block (offset 40068), address 1 and size 8, the register is 40069 =
            // 0x9C85. The frame is then id, code, 0x9C, 0x85, 0x00, 0x08 and two CRC bytes, eight
            // bytes in all.
            byte[] sendData = new byte[255];
            ushort modbusStartAddress = 40044;
            ushort modbusSize = 8;

            ushort i = 0;
            // The longer timer period is set before the input checks, so it stays in force even
            // when the request is rejected.
            tmrPeriod.Interval = TIMER_PERIOD_LARGE;

            // Only the read path builds a frame. With writing enabled nothing is sent and both
            // logs are cleared.
            if (mg_bWriteEnable == false)
            {

                // Empty boxes would make Convert throw, so they are rejected before the frame is
                // built, and so is text that is not a number from 0 to 65535.
                if (txbModbusToolPageStartAddr.Text == "" || txbModbusToolPageSize.Text == "")
                {
                    mg_ModbusToolPageLog("Input value is null, please input valid value!!!");
                    return;
                }
                if (!ushort.TryParse(txbModbusToolPageStartAddr.Text, out _) || !ushort.TryParse(txbModbusToolPageSize.Text, out _))
                {
                    mg_ModbusToolPageLog("Input value is not valid, please input a number from 0 to 65535!!!");
                    return;
                }

                sendData[i++] = mg_u8CommId;
                /* MODBUS function code: read holding registers */
                sendData[i++] = (byte)MODBUS_FC_READ_HOLD_REGS;

                // The offset and the user address are added in ushort arithmetic. A sum above
                // 65535 wraps around.
                modbusStartAddress = (ushort)(mg_u16SunSpecOffset + Convert.ToUInt16(txbModbusToolPageStartAddr.Text));
                // Register address and count go high byte first, as Modbus sends 16-bit fields
                // big-endian.
                sendData[i++] = (byte)(modbusStartAddress >> 8);
                sendData[i++] = (byte)(modbusStartAddress);

                modbusSize = Convert.ToUInt16(txbModbusToolPageSize.Text);
                sendData[i++] = (byte)(modbusSize >> 8);
                sendData[i++] = (byte)(modbusSize);

                // The CRC covers bytes 0 to i-1, and Modbus RTU puts its low byte on the wire
                // first, the reverse of the address and count fields.
                ushort crcData = CRC_GenerateModbusCRC(sendData, 0, i);
                sendData[i++] = (byte)(crcData);
                sendData[i++] = (byte)(crcData >> 8);

                // real send data length
                Array.Resize(ref sendData, i);
                // After the resize, the array length equals i, so PrepareSendData gets exactly the
                // frame bytes.
                PrepareSendData(true, sendData, i);
            }
            else
            {
                LogMain("");
                LogAux("");
            }
        }

        private void mg_ModbusToolPageLog(string msg)
        {
            // Prepends, so the newest message is at the top of the info box.
            txbModbusToolPageInfo.Text = msg + "\r\n" + txbModbusToolPageInfo.Text;
        }

        private void mg_vGetModbusStartAddress()
        {
            // Maps the selected block index to the register offset that the tool adds to user
            // addresses, so the cases follow the order of the combo items. Indexes 0, 16 and 17
            // take named constants and the others use fixed register numbers. Any other index,
            // including -1 for no selection, gets the same offset as index 0.
            switch (cmbModbusToolPageBlockName.SelectedIndex)
            {
                case 0:
                    {
                        mg_u16SunSpecOffset = SUNSPEC_BASE_ADDRESS;
                        break;
                    }
                case 1:
                    {
                        mg_u16SunSpecOffset = 40068;
                        break;
                    }
                case 2:
                    {
                        mg_u16SunSpecOffset = 40499;
                        break;
                    }
                case 3:
                    {
                        mg_u16SunSpecOffset = 40527;
                        break;
                    }
                case 4:
                    {
                        mg_u16SunSpecOffset = 40559;
                        break;
                    }
                case 5:
                    {
                        mg_u16SunSpecOffset = 40605;
                        break;
                    }
                case 6:
                    {
                        mg_u16SunSpecOffset = 40699;
                        break;
                    }
                case 7:
                    {
                        mg_u16SunSpecOffset = 41099;
                        break;
                    }
                case 8:
                    {
                        mg_u16SunSpecOffset = 41199;
                        break;
                    }
                case 9:
                    {
                        mg_u16SunSpecOffset = 41599;
                        break;
                    }
                case 10:
                    {
                        mg_u16SunSpecOffset = 41999;
                        break;
                    }
                case 11:
                    {
                        mg_u16SunSpecOffset = 42399;
                        break;
                    }
                case 12:
                    {
                        mg_u16SunSpecOffset = 43199;
                        break;
                    }
                case 13:
                    {
                        mg_u16SunSpecOffset = 43599;
                        break;
                    }
                case 14:
                    {
                        mg_u16SunSpecOffset = 43999;
                        break;
                    }
                case 15:
                    {
                        mg_u16SunSpecOffset = 45199;
                        break;
                    }
                case 16:
                    {
                        mg_u16SunSpecOffset = CURTAILMENT_BASE_ADDRESS;
                        break;
                    }
                case 17:
                    {
                        mg_u16SunSpecOffset = VENDOR_BASE_ADDRESS;
                        break;
                    }
                default:
                    {
                        mg_u16SunSpecOffset = SUNSPEC_BASE_ADDRESS;
                        break;
                    }
            }
        }

        //////////////////////
        // INVERTER SETTING //
        //////////////////////
        private void mg_vInvSettingsPageInit()
        {
            // The configuration and update command-number lists this page hands to the shared
            // Main_ routines on each tick.
            mg_au8InvSettingsPageConfCmdList = new byte[]
            {
                0, 1, 2, 3, 5, 41, 10, 34, 42, 43, 44, 45, 39, 53,
            };

            mg_au8InvSettingsPageUpdateCmdList = new byte[]
            {
                0, 1, 6, 10, 29, 39, 34, 53,
            };
        }

        private void mg_vInvSettingsPageProcess()
        {
            // Publishes this page's lists first, as the Modbus tool page does.
            main_u8TotalConfIndexNum = Main_GetSizeOfCmdList(mg_au8InvSettingsPageConfCmdList);
            main_u8TotalUpdateIndexNum = Main_GetSizeOfCmdList(mg_au8InvSettingsPageUpdateCmdList);

            Main_CopyCmdList(mg_au8InvSettingsPageConfCmdList, main_au8ConfCmdList);
            Main_CopyCmdList(mg_au8InvSettingsPageUpdateCmdList, main_au8UpdateCmdList);

            // After a button click the page configures one command at a time. When
            // Main_CmdConfiguredJudge reports the current index as done, the flag and index are
            // reset. Otherwise the current write value is passed on again with
            // DEFAULT_CONF_TRY_TIMES. Without a click the page keeps polling through the update
            // process.
            if (main_bButtonClickedFlag == true)
            {
                if (Main_CmdConfiguredJudge((e_COMMAND_INDEX_t)main_u8CurrentConfIndex) == true)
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
                mg_InvSettingsUpdateProcess();
            }

            Main_CommonBlockUpdateDisplay();
        }

        private void mg_InvSettingsUpdateProcess()
        {
            // Same cycle counting and logging as the Modbus tool's update process.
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

        private void mg_vMonitoringThresholdPageProcess()
        {
            // Copies each threshold text box into the matching mg_asCommand entry's
            // i32ThresholdValue, converted by StringToInt with that entry's scale factor. The loop
            // walks every enum value from MON_START_INDEX to AC_ENERGY_INDEX, so it relies on
            // those values being contiguous. A value in that range without a case would store the
            // previous box's result.
            e_COMMAND_INDEX_t index = e_COMMAND_INDEX_t.INVERTER_SN_INDEX;
            int ThresholdData = 0;
            byte ThreCounter = 0;

            // The timeout count is reset and the log line written on each call, even when no
            // update was requested.
            comm_u32TimeoutCnt = 0;

            LogMain("Monitoring threshold page is selected.");

            // Thresholds are read only when bUpdateMonThresholdEna is set, and it is cleared after
            // the loop, so each request copies the boxes once.
            if (bUpdateMonThresholdEna == false)
            {
                return;
            }

            // The ++ on an enum steps its underlying value, and (byte)index doubles as the array
            // position in mg_asCommand.
            for(index = e_COMMAND_INDEX_t.MON_START_INDEX; index <= e_COMMAND_INDEX_t.AC_ENERGY_INDEX; ++index)
            {
                switch(index)
                {
                    case e_COMMAND_INDEX_t.MON_START_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThreFiltBoardNtc1.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.TEMP_FILTER_BOARD_NTC2_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThreFiltBoardNtc2.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.TEMP_HEATSINK_NTC1_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThreHeatsinkNtc1.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.TEMP_HEATSINK_NTC2_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThreHeatsinkNtc2.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.TEMP_SYS_BOARD_NTC_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThreSysBoardNtc.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.DC_PV1_VOLT_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThrePv1Volt.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.DC_PV1_CURR_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThrePv1Curr.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.DC_PV2_VOLT_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThrePv2Volt.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.DC_PV2_CURR_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThrePv2Curr.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.DC_PV3_VOLT_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThrePv3Volt.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.DC_PV3_CURR_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThrePv3Curr.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.DC_PV4_VOLT_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThrePv4Volt.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.DC_PV4_CURR_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThrePv4Curr.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.DC_BUS_VOLT_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThreBusVolt.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.DC_RISO_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThreRiso.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.AC_VOLT_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThreAcVolt.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.AC_FREQ_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThreAcFreq.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.AC_CURR_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThreAcCurr.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.AC_POWER_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThreAcPower.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.AC_REPOWER_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThreAcRePower.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.AC_PF_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThreAcPowF.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                    case e_COMMAND_INDEX_t.AC_ENERGY_INDEX:
                        {
                            ThresholdData = StringToInt(txtBoxThreAcEnergy.Text, mg_asCommand[(byte)index].i32ScaleFactor);
                            break;
                        }
                }//end switch

                // ThreCounter counts loop passes, not valid inputs.
                ThreCounter++;
                mg_asCommand[(byte)index].i32ThresholdValue = ThresholdData;
            }
            
            bUpdateMonThresholdEna = false;

            // mg_u32MonThreSetErrCnt is read but not reset here. Any nonzero count replaces the
            // totals line with a hint about the accepted number format.
            if (mg_u32MonThreSetErrCnt > 0)
            {
                LogAux("[1] Only number 0 to 9 are valid number. [2] Minus flag '-' is in front, and decimal point '.' is in the middle.");
            }
            else
            {
                LogAux("Total numbers of threshold input = " + ThreCounter + ";    Set error counter = " +
                        mg_u32MonThreSetErrCnt + "\n");
            }
        }

        ///////////////////
        // INVERTER INFO //
        ///////////////////
        private void mg_vInvInfoPageInit()
        {
            // Sets this page's command lists and blanks the version and RTC boxes, so no old text
            // remains before the first decode.
            mg_au8InvInfoPageConfCmdList = new byte[]
            {
                0, 1, 41, 34, 39, 53,
            };

            mg_au8InvInfoPageUpdateCmdList = new byte[]
            {
                0, 1, 2, 3, 4, 6, 10, 29, 39, 34, 48, 51, 52, 53,
            };

            txbInvInfoPageSysHwVers.Text = "";
            txtBoxInvInfoPageSysVers.Text = "";
            txtBoxInvInfoPagePowVers.Text = "";
            txtBoxInvInfoPageSafVers.Text = "";
            txbInvInfoPageRtcDate.Text = "";
            txbInvInfoPageRtcTime.Text = "";
        }

        /// <summary>
        /// Runs the same configure-or-update tick as the settings page. It then refreshes the
        /// version and RTC boxes from the latest received values on every tick, showing STRING_NAK
        /// while a value is Int32.MaxValue.
        /// </summary>
        private void mg_vInvInfoPageProcess()
        {
            main_u8TotalConfIndexNum = Main_GetSizeOfCmdList(mg_au8InvInfoPageConfCmdList);
            main_u8TotalUpdateIndexNum = Main_GetSizeOfCmdList(mg_au8InvInfoPageUpdateCmdList);

            Main_CopyCmdList(mg_au8InvInfoPageConfCmdList, main_au8ConfCmdList);
            Main_CopyCmdList(mg_au8InvInfoPageUpdateCmdList, main_au8UpdateCmdList);

            if (main_bButtonClickedFlag == true)
            {
                if (Main_CmdConfiguredJudge((e_COMMAND_INDEX_t)main_u8CurrentConfIndex) == true)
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
                mg_InvInfoPageUpdateProcess();
            }

            Main_CommonBlockUpdateDisplay();

            // Version String decode
            txbInvInfoPageSysHwVers.Text = mg_sHwVersDecode((byte)e_COMMAND_INDEX_t.INV_VERS_HW_INDEX);
            // The three firmware versions pass the raw received value to mg_sFwVersDecode, while
            // the hardware version and RTC decoders look up their entry by index.
            txtBoxInvInfoPageSysVers.Text = mg_sFwVersDecode(mg_asCommand[(byte)e_COMMAND_INDEX_t.DSP_VERSION_INDEX].i32ReceivedValue);
            txtBoxInvInfoPagePowVers.Text = mg_sFwVersDecode(mg_asCommand[(byte)e_COMMAND_INDEX_t.PIC_VERSION_INDEX].i32ReceivedValue);
            txtBoxInvInfoPageSafVers.Text = mg_sFwVersDecode(mg_asCommand[(byte)e_COMMAND_INDEX_t.SP_VERSION_INDEX].i32ReceivedValue);

            // RTC decode
            txbInvInfoPageRtcDate.Text = mg_sRtcInfoDisplay((byte)e_COMMAND_INDEX_t.RTC_READ_INDEX);
            txbInvInfoPageRtcTime.Text = mg_sRtcInfoDisplay((byte)e_COMMAND_INDEX_t.RTC_TIME_READ_INDEX);
        }

        private void mg_InvInfoPageUpdateProcess()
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

        private string mg_sHwVersDecode(byte u8Index)
        {
            // Only the low byte of the received value is shown, as 'n.0': 0x00000003 gives '3.0'.
            // An index other than INV_VERS_HW_INDEX returns an empty string.
            string sText = "";
            int data;
            byte[] hwData = new byte[4];
            if (u8Index == (byte)e_COMMAND_INDEX_t.INV_VERS_HW_INDEX)
            {
                data = mg_asCommand[(byte)e_COMMAND_INDEX_t.INV_VERS_HW_INDEX].i32ReceivedValue;
                hwData[0] = (byte)data;
                if (data != Int32.MaxValue)
                {
                    sText = hwData[0].ToString() + ".0";
                }
                else
                {
                    sText = STRING_NAK;
                }
            }
            return sText;
        }

        private string mg_sFwVersDecode(int VersData)
        {
            // Shows three bytes, most significant first, as dotted numbers: 0x00010203 gives
            // '1.2.3'. The top byte is ignored, and Int32.MaxValue gives STRING_NAK.
            string sText = null;
            byte[] svn_data = new byte[3];
            svn_data[0] = (byte)(VersData);
            svn_data[1] = (byte)(VersData >> 8);
            svn_data[2] = (byte)(VersData >> 16);
            if (VersData != Int32.MaxValue)
            {
                sText = svn_data[2].ToString() + "." + svn_data[1].ToString() + "." + svn_data[0].ToString();
            }
            else
            {
                sText = STRING_NAK;
            }
            return sText;
        }

        private string mg_sRtcInfoDisplay(byte u8Index)
        {
            // Decodes the packed RTC words. Indexes other than the two RTC reads return an empty
            // string.
            string sText = "";
            int data;
            byte[] rtcData = new byte[4];
            switch (u8Index)
            {
                case (byte)e_COMMAND_INDEX_t.RTC_READ_INDEX:
                    {
                        data = mg_asCommand[(byte)e_COMMAND_INDEX_t.RTC_READ_INDEX].i32ReceivedValue;
                        rtcData[0] = (byte)data;
                        rtcData[1] = (byte)(data >> 8);
                        rtcData[2] = (byte)(data >> 16);
                        rtcData[3] = (byte)(data >> 24);
                        // Byte 3 goes in parentheses, then byte 2 / byte 1 / '20' followed by byte
                        // 0: 0x03150614 gives '( 3 ) 21/6/2020'.
                        if (data != Int32.MaxValue)
                        {
                            sText = "( " + rtcData[3].ToString() + " ) " + rtcData[2].ToString() + "/" + rtcData[1].ToString() + "/20" + rtcData[0].ToString();
                        }
                        else
                        {
                            sText = STRING_NAK;
                        }
                        break;
                    }
                case (byte)e_COMMAND_INDEX_t.RTC_TIME_READ_INDEX:
                    {
                        data = mg_asCommand[(byte)e_COMMAND_INDEX_t.RTC_TIME_READ_INDEX].i32ReceivedValue;
                        rtcData[0] = (byte)data;
                        rtcData[1] = (byte)(data >> 8);
                        rtcData[2] = (byte)(data >> 16);
                        // Bytes 2, 1 and 0 are shown as h:m:s without padding: 0x000E0509 gives
                        // '14:5:9'.
                        if (data != Int32.MaxValue)
                        {
                            sText = rtcData[2].ToString() + ":" + rtcData[1].ToString() + ":" + rtcData[0].ToString();
                        }
                        else
                        {
                            sText = STRING_NAK;
                        }
                        break;
                    }
            }
            return sText;
        }

    } // end of FormMain
}
