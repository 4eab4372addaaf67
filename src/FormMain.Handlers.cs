/*
 * Handles the form's UI events and builds the request frames that start a firmware download or
 * read a value over the serial or BLE link. mg_CheckMcu takes the current row of the file grid and
 * loads its file through the FirmwareUpdate form. It copies the image into mg_au8ProgramData and
 * sends either a checksummed start frame (StartProgramUpdate) or a Modbus-style length frame
 * (StartBinProgramUpdate) through PrepareSendData. The transfer state is left in shared fields
 * such as mg_bProgramIsGoing, eFirmwareUpdateStep and mg_ProgramStatus, and tmrPeriod is enabled
 * with a 1 ms interval. Other handlers keep the multi-command page, the inverter setting lists,
 * the barcode-to-device match and the BLE connect frame in step with the controls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Linq;
using System.Windows.Forms;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Starts the download for the grid row at mg_u16McuIndex, or handles the end of the list
        /// once the index has passed the last row. Column 1 of a row holds the file type and column
        /// 5 the path. This method only reads the index or resets it to 0; it never advances it.
        /// </summary>
        private void mg_CheckMcu()
        {
            if (this.mg_u16McuIndex < this.FirmwareUpdate.dgvFileLoad.RowCount)
            {
                // Convert.ToString yields an empty string for an empty cell, and an empty type is
                // then handled as a non-BIN type.
                string fileType = System.Convert.ToString(this.FirmwareUpdate.dgvFileLoad[1, mg_u16McuIndex].Value);
                string filePath = System.Convert.ToString(this.FirmwareUpdate.dgvFileLoad[5, mg_u16McuIndex].Value);
                // A new row is set up only when no transfer is in progress; while one runs, the
                // else branch at most flags BIN mode.
                if (!this.mg_bProgramIsGoing)
                {
                    // BIN files have their own reader; every other type is read as a hex file,
                    // with the type name passed along.
                    if (fileType == "BIN")
                    {
                        this.FirmwareUpdate.mg_ReadBinProcess(filePath);
                    }
                    else
                    {
                        this.FirmwareUpdate.mg_ReadHexProcess(fileType, filePath);
                    }
                    this.mg_bProgramEnable = true;
                    // Moves the grid highlight from the previous row to the current one; row 0 is
                    // skipped because there is no previous row to clear.
                    if (this.mg_u16McuIndex > 0)
                    {
                        this.FirmwareUpdate.dgvFileLoad.Rows[this.mg_u16McuIndex - 1].Selected = false;
                        this.FirmwareUpdate.dgvFileLoad.Rows[this.mg_u16McuIndex].Selected = true;
                    }
                    // The progress bar and percentage text restart at zero for each row.
                    this.FirmwareUpdate.barProgress.Value = 0;
                    this.FirmwareUpdate.Percent.Text = "0%";
                    // Default first step of a download; the ATS case below replaces it with
                    // READ_START_BOOT.
                    this.eFirmwareUpdateStep = eFirmwareUpdateStep_t.READ_SIGNATURE_PART1;
                    this.mg_ProgramStatus = eProgramStatus_t.sendUpdateRequest;
                    // Both program buttons stay disabled and bClosed is cleared while this row
                    // downloads.
                    this.FirmwareUpdate.btnProgram.Enabled = false;
                    this.FirmwareUpdate.btnCycleProgram.Enabled = false;
                    this.FirmwareUpdate.bClosed = false;
                    // Enables tmrPeriod at a 1 ms interval and clears main_bSendSuccessFlag, so no
                    // send result from before this row carries over.
                    this.tmrPeriod.Enabled = true;
                    this.tmrPeriod.Interval = 1;
                    this.main_bSendSuccessFlag = false;
                    // Columns 3 and 4 of the row show a marker and the text "Downloading" while
                    // this row is in progress.
                    this.FirmwareUpdate.dgvFileLoad.Rows[this.mg_u16McuIndex].Cells[3].Value = "*";
                    this.FirmwareUpdate.dgvFileLoad.Rows[this.mg_u16McuIndex].Cells[4].Value = "Downloading";
                    // Picks the boot command byte used in the start frame and copies the matching
                    // FirmwareUpdate buffer into a new mg_au8ProgramData array. IMAGE takes
                    // au8AcData while AC takes au8Ac1Data. BIN and unknown types match no case and
                    // leave mg_u8BootMcd and mg_au8ProgramData as they were.
                    switch (fileType)
                    {
                        case "SYS":
                            this.mg_u8BootMcd = 120;
                            this.mg_au8ProgramData = new byte[this.FirmwareUpdate.au8SysData.Length];
                            System.Array.Copy(this.FirmwareUpdate.au8SysData, this.mg_au8ProgramData, this.mg_au8ProgramData.Length);
                            break;
                        case "DC":
                            this.mg_u8BootMcd = 121;
                            this.mg_au8ProgramData = new byte[this.FirmwareUpdate.au8DcData.Length];
                            System.Array.Copy(this.FirmwareUpdate.au8DcData, this.mg_au8ProgramData, this.mg_au8ProgramData.Length);
                            break;
                        case "ENS":
                            this.mg_u8BootMcd = 123;
                            this.mg_au8ProgramData = new byte[this.FirmwareUpdate.au8EnsData.Length];
                            System.Array.Copy(this.FirmwareUpdate.au8EnsData, this.mg_au8ProgramData, this.mg_au8ProgramData.Length);
                            break;
                        case "AFCI":
                            this.mg_u8BootMcd = 124;
                            this.mg_au8ProgramData = new byte[this.FirmwareUpdate.au8AfciData.Length];
                            System.Array.Copy(this.FirmwareUpdate.au8AfciData, this.mg_au8ProgramData, this.mg_au8ProgramData.Length);
                            break;
                        case "IMAGE":
                            this.mg_u8BootMcd = 129;
                            this.mg_au8ProgramData = new byte[this.FirmwareUpdate.au8AcData.Length];
                            System.Array.Copy(this.FirmwareUpdate.au8AcData, this.mg_au8ProgramData, this.mg_au8ProgramData.Length);
                            break;
                        case "AC":
                            this.mg_u8BootMcd = 122;
                            this.mg_au8ProgramData = new byte[this.FirmwareUpdate.au8Ac1Data.Length];
                            System.Array.Copy(this.FirmwareUpdate.au8Ac1Data, this.mg_au8ProgramData, this.mg_au8ProgramData.Length);
                            break;
                        case "ATS":
                            this.mg_u8BootMcd = 125;
                            this.mg_au8ProgramData = new byte[this.FirmwareUpdate.au8AtsData.Length];
                            System.Array.Copy(this.FirmwareUpdate.au8AtsData, this.mg_au8ProgramData, this.mg_au8ProgramData.Length);
                            // ATS sets both the current and last step to READ_START_BOOT. Further
                            // down it is the one hex type that sends no start frame here.
                            this.eFirmwareUpdateLastStep = eFirmwareUpdateStep_t.READ_START_BOOT;
                            this.eFirmwareUpdateStep = eFirmwareUpdateStep_t.READ_START_BOOT;
                            break;
                    }
                    // For BIN the packet and timeout counters restart at zero and the length frame
                    // goes out at once. The switch above does not fill mg_au8ProgramData for BIN,
                    // so the progress bar maximum is not set in this branch.
                    if (fileType == "BIN")
                    {
                        this.mg_bBinProgram = true;
                        this.mg_bProgram = true;
                        this.mg_u32PacketNumber = 0;
                        this.mg_bProgramIsGoing = true;
                        this.mg_u16ProgramTimeOutCnt = 0;
                        this.StartBinProgramUpdate();
                    }
                    else
                    {
                        if (fileType != "ATS")
                        {
                            this.StartProgramUpdate();
                        }
                        this.mg_bBinProgram = false;
                        this.mg_bProgram = true;
                        // Hex types restart both data indexes at 0. The progress bar maximum
                        // becomes the image length in bytes.
                        this.mg_u32FirmwareDataIndex = 0;
                        this.mg_u32FirmwareDataLastIndex = 0;
                        this.mg_bProgramIsGoing = true;
                        this.FirmwareUpdate.barProgress.Maximum = this.mg_au8ProgramData.Length;
                    }
                }
                else
                {
                    // While a transfer runs, only a BIN row changes anything: it sets
                    // mg_bBinProgram and leaves all other state alone.
                    if (!(fileType == "BIN"))
                        return;
                    this.mg_bBinProgram = true;
                }
            }
            else
            {
                // Past the last row, cycle mode (button text "CycleProgress") wraps the index to 0
                // and counts one more pass in u32CycleNum. Otherwise the Program button text is
                // restored and nothing restarts.
                if (this.FirmwareUpdate.btnCycleProgram.Text == "CycleProgress")
                {
                    this.mg_u16McuIndex = 0;
                    ++this.u32CycleNum;
                }
                else
                    this.FirmwareUpdate.btnProgram.Text = "Program";
            }
        }

        /// <summary>
        /// Builds the start frame for a hex-type download. It holds a leading byte 2, ECB_ENQ, the
        /// device id, data length 2, the boot command chosen in mg_CheckMcu and a fixed 6, then the
        /// CRC and a trailing byte 3.
        /// </summary>
        private void StartProgramUpdate()
        {
            byte[] SendData = new byte[byte.MaxValue];
            SendData[0] = 2;
            SendData[1] = ECB_ENQ;
            SendData[2] = this.mg_u8CommId;
            SendData[3] = 2;
            SendData[4] = this.mg_u8BootMcd;
            SendData[5] = 6;
            // The CRC covers SendData[3] + 4 = 6 bytes (indices 0 to 5) and is stored low byte
            // first; it is computed once for each of its two bytes.
            SendData[6] = System.Convert.ToByte(this.CRC_DeltaCRC16(SendData, SendData[3] + 4) & byte.MaxValue);
            SendData[7] = System.Convert.ToByte(this.CRC_DeltaCRC16(SendData, SendData[3] + 4) >> 8 & byte.MaxValue);
            SendData[8] = 3;
            // 6 + 2 - 1 + 2 = 9, the bytes at indices 0 to 8.
            ushort length = (ushort)(6 + SendData[3] - 1 + 2);
            this.PrepareSendData(true, SendData, length);
        }

        /// <summary>
        /// Builds the Modbus-style request that announces a BIN download. It holds the device id,
        /// MODBUS_FC_BIN_UPDATE_REGS, a fixed 6, a selector byte chosen from the image size, 0 and
        /// 2, then the 24-bit image length and a Modbus CRC.
        /// </summary>
        private void StartBinProgramUpdate()
        {
            byte[] SendData = new byte[byte.MaxValue];
            byte length = 0;
            SendData[0] = this.mg_u8CommId;
            SendData[1] = (byte)MODBUS_FC_BIN_UPDATE_REGS;
            SendData[2] = 6;
            // The length is taken from FirmwareUpdate, which mg_ReadBinProcess filled, and is kept
            // in the shared field mg_u32BlockDataLength.
            this.mg_u32BlockDataLength = this.FirmwareUpdate.mg_u32BinDataLength;
            // Only listed sizes set the selector byte. 65534 gives 205 and the sizes in the list
            // below give 254. Any other length leaves SendData[3] at 0 from the new array.
            if (this.mg_u32BlockDataLength == 65534)
            {
                SendData[3] = 205;
            }
            else
            {
                if (this.mg_u32BlockDataLength == 1015808 || mg_u32BlockDataLength == IMAGE_SIZE_RESU10H_BMS || mg_u32BlockDataLength == 491520 ||
                    this.mg_u32BlockDataLength == 524288 || mg_u32BlockDataLength == 557056 || mg_u32BlockDataLength == 589824 ||
                    this.mg_u32BlockDataLength == 655360 || mg_u32BlockDataLength == 720896 || mg_u32BlockDataLength == 786432 ||
                    this.mg_u32BlockDataLength == 851968 || mg_u32BlockDataLength == 917504 || mg_u32BlockDataLength == 983040 ||
                    this.mg_u32BlockDataLength == IMAGE_SIZE_RESU10H_D2D || mg_u32BlockDataLength == IMAGE_SIZE_RESU10H_BMS)
                {
                    SendData[3] = 254;
                }
            }
            SendData[4] = 0;
            SendData[5] = 2;
            // The length is written big-endian in three bytes, so only its low 24 bits are sent.
            // For 524288 (0x080000) the bytes are 0x08, 0x00, 0x00; for 65534 they are 0x00, 0xFF,
            // 0xFE.
            SendData[6] = (byte)(this.mg_u32BlockDataLength >> 16);
            SendData[7] = (byte)(this.mg_u32BlockDataLength >> 8);
            SendData[8] = (byte)this.mg_u32BlockDataLength;
            // The CRC covers the first 9 bytes and is appended low byte first.
            ushort u16Crc = this.CRC_GenerateModbusCRC(SendData, 0, 9);
            SendData[9] = (byte)u16Crc;
            SendData[10] = (byte)(u16Crc >> 8);
            // 9 frame bytes plus 2 CRC bytes.
            length = 11;
            this.PrepareSendData(true, SendData, length);
        }

        /// <summary>
        /// Sends a request in the same 9-byte frame layout as StartProgramUpdate, with 25 and 1 in
        /// the two command bytes and the CRC again over indices 0 to 5.
        /// </summary>
        private void mg_ReadEnergy()
        {
            byte[] SendData = new byte[byte.MaxValue];
            SendData[0] = 2;
            SendData[1] = ECB_ENQ;
            SendData[2] = this.mg_u8CommId;
            SendData[3] = 2;
            SendData[4] = 25;
            SendData[5] = 1;
            SendData[6] = System.Convert.ToByte(this.CRC_DeltaCRC16(SendData, SendData[3] + 4) & byte.MaxValue);
            SendData[7] = System.Convert.ToByte(this.CRC_DeltaCRC16(SendData, SendData[3] + 4) >> 8 & byte.MaxValue);
            SendData[8] = 3;
            ushort length = 9;
            this.PrepareSendData(true, SendData, length);
        }

        /// <summary>
        /// Clears comm_u32TimeoutCnt before mg_vDebugAccessProcess runs. It then logs the access
        /// level when debug_bAccessLevelDispEna is set, and a plain page notice otherwise.
        /// </summary>
        private void mg_vDebugPageProcess()
        {
            this.comm_u32TimeoutCnt = 0;
            this.mg_vDebugAccessProcess();
            if (this.debug_bAccessLevelDispEna)
            {
                this.LogMain("Current Access Level = " + this.cmd_u8AccessLevel);
            }
            else
            {
                this.LogMain("Debug Page is selected.");
            }
        }

        private void mg_vIdleProcess()
        {
        }

        /// <summary>
        /// Switching between BLE and wired mode closes the port first, so the link has to be opened
        /// again in the new mode; Init_EnableControls then refreshes the controls.
        /// </summary>
        private void chbBLE_CheckedChanged(object sender, EventArgs e)
        {
            this.comport.Close();
            this.Init_EnableControls();
        }

        /// <summary>
        /// Acts only when the text has exactly two colons, the form of a device entry. The failure
        /// text written by a barcode mismatch has none, so it is ignored here.
        /// </summary>
        private void cmbBLEDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (System.Text.RegularExpressions.Regex.Matches(this.cmbBLEDevice.Text, ":").Count != 2)
                return;
            this.btnScan.Enabled = false;
            this.btnConnect.Enabled = true;
            // Stops the timer and resets state through Init_vInit before anything is written. The
            // terminate frame is then sent before the connect frame.
            this.tmrPeriod.Enabled = false;
            this.Init_vInit();
            this.Comm_WriteDataToPort(true, this.mg_au8TerminGAP, (ushort)this.mg_au8TerminGAP.Length);
            // The third colon field must hold at least 12 hex digits, or Substring or ToByte
            // throws. The bytes are stored in reverse order: for "AABBCCDDEEFF" index 9 gets 0xFF
            // and index 14 gets 0xAA.
            string sAddress = this.cmbBLEDevice.Text.Split(':')[2];
            this.mg_au8Connect[9] = System.Convert.ToByte(sAddress.Substring(10, 2), 16);
            this.mg_au8Connect[10] = System.Convert.ToByte(sAddress.Substring(8, 2), 16);
            this.mg_au8Connect[11] = System.Convert.ToByte(sAddress.Substring(6, 2), 16);
            this.mg_au8Connect[12] = System.Convert.ToByte(sAddress.Substring(4, 2), 16);
            this.mg_au8Connect[13] = System.Convert.ToByte(sAddress.Substring(2, 2), 16);
            this.mg_au8Connect[14] = System.Convert.ToByte(sAddress.Substring(0, 2), 16);
            this.Comm_WriteDataToPort(true, this.mg_au8Connect, (ushort)this.mg_au8Connect.Length);
            // Sets the BLE setup stage to NOTIFY after the connect frame has been written.
            this.mg_eInitBle = eInitBle_t.NOTIFY;
        }

        /// <summary>
        /// Each known setting sets its own label, item list and default item text. groupBoxParaSet
        /// is shown only for the operation mode and AFCI settings. Any other text clears the list
        /// but leaves both group boxes as they were.
        /// </summary>
        private void InvSettingList_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (this.InvSettingList.Text)
            {
                case "Operation mode setting":
                    this.groupBoxItemSel.Visible = true;
                    this.labelItemSel.Text = "Operation mode:";
                    this.comboBoxItemSel.Text = "Stand alone mode";
                    this.comboBoxItemSel.Items.Clear();
                    this.comboBoxItemSel.Items.Add("AC current mode");
                    this.comboBoxItemSel.Items.Add("Bulk voltage mode");
                    this.comboBoxItemSel.Items.Add("DC current mode");
                    this.comboBoxItemSel.Items.Add("DC voltage mode");
                    this.comboBoxItemSel.Items.Add("MPPT mode");
                    this.comboBoxItemSel.Items.Add("Stand alone mode");
                    this.groupBoxParaSet.Visible = true;
                    break;
                case "Grid selection":
                    this.groupBoxItemSel.Visible = true;
                    this.labelItemSel.Text = "Grid type:";
                    this.comboBoxItemSel.Text = "240V / 60Hz";
                    this.comboBoxItemSel.Items.Clear();
                    this.comboBoxItemSel.Items.Add("208V / 60Hz");
                    this.comboBoxItemSel.Items.Add("240V / 60Hz");
                    this.comboBoxItemSel.Items.Add("220V / 50Hz");
                    this.groupBoxParaSet.Visible = false;
                    break;
                case "AFCI setting":
                    this.groupBoxItemSel.Visible = true;
                    this.labelItemSel.Text = "AFCI control:";
                    this.comboBoxItemSel.Text = "Enable";
                    this.comboBoxItemSel.Items.Clear();
                    this.comboBoxItemSel.Items.Add("Enable");
                    this.comboBoxItemSel.Items.Add("Disable");
                    this.groupBoxParaSet.Visible = true;
                    break;
                case "Islanding setting":
                    this.groupBoxItemSel.Visible = true;
                    this.labelItemSel.Text = "Islanding control:";
                    this.comboBoxItemSel.Text = "Enable";
                    this.comboBoxItemSel.Items.Clear();
                    this.comboBoxItemSel.Items.Add("Enable");
                    this.comboBoxItemSel.Items.Add("Disable");
                    this.groupBoxParaSet.Visible = false;
                    break;
                case "Time setting":
                    this.groupBoxItemSel.Visible = true;
                    this.labelItemSel.Text = "Sync. with PC:";
                    this.comboBoxItemSel.Text = "Time";
                    this.comboBoxItemSel.Items.Clear();
                    this.comboBoxItemSel.Items.Add("Date");
                    this.comboBoxItemSel.Items.Add("Time");
                    this.groupBoxParaSet.Visible = false;
                    break;
                default:
                    this.labelItemSel.Text = "Items list:";
                    this.comboBoxItemSel.Text = "";
                    this.comboBoxItemSel.Items.Clear();
                    break;
            }
        }

        /// <summary>
        /// Clears the parameter list and refills it only for the operation mode setting. For every
        /// other setting the method ends with the list empty, whichever way the check below goes.
        /// </summary>
        private void comboBoxItemSel_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.comboBoxParaSet.Text = "";
            this.comboBoxParaSet.Items.Clear();
            string invSettingList = this.InvSettingList.Text;
            if (!(invSettingList == "Operation mode setting"))
            {
                if (!(invSettingList == "Grid selection") && !(invSettingList == "AFCI setting") && (invSettingList == "Islanding setting"))
                    return;
            }
            else if (!(this.comboBoxItemSel.Text == "Stand alone mode") && (this.comboBoxItemSel.Text == "DC current mode"))
            {
                this.comboBoxParaSet.Items.Add("PV1 current");
                this.comboBoxParaSet.Items.Add("PV2 current");
                this.comboBoxParaSet.Items.Add("PV3 current");
                this.comboBoxParaSet.Items.Add("PV4 current");
                this.comboBoxParaSet.Text = "PV1 current";
                this.labelParaSetUnit.Text = "A";
            }
            else if (this.comboBoxItemSel.Text == "DC voltage mode")
            {
                this.comboBoxParaSet.Items.Add("PV1 voltage");
                this.comboBoxParaSet.Items.Add("PV2 voltage");
                this.comboBoxParaSet.Items.Add("PV3 voltage");
                this.comboBoxParaSet.Items.Add("PV4 voltage");
                this.comboBoxParaSet.Text = "PV1 voltage";
                this.labelParaSetUnit.Text = "V";
            }
            else if (this.comboBoxItemSel.Text == "AC current mode")
            {
                this.comboBoxParaSet.Items.Add("AC current");
                this.comboBoxParaSet.Text = "AC current";
                this.labelParaSetUnit.Text = "A";
            }
            else
            {
                // MPPT, bulk voltage and stand-alone modes leave the parameter list empty and the
                // unit label unchanged.
                if (!(this.comboBoxItemSel.Text == "MPPT mode"))
                    return;
            }
        }

        /// <summary>
        /// Resets the page-cycle state, so the new page starts from its first list entry with
        /// nothing pending. If the port is open its input buffer is flushed; if not, the user is
        /// only warned and the reset still runs.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.comport.IsOpen)
                this.comport.DiscardInBuffer();
            else
                MessageBox.Show(this, "Com port is unavailable, please open it first.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            this.main_u8CurrentIndex = 0;
            this.main_bSendSuccessFlag = false;
            this.main_u8TotalConfIndexNum = 0;
            this.main_bPageUpdateCycleFlag = false;
            this.main_bButtonClickedFlag = false;
            this.main_i32UpdateCycleCnt = 0;
            this.main_u32LoopCnt = 0;
            // No configuration index is pending.
            this.main_u8CurrentConfIndex = LENGTH_OF_COMMAND_LIST;
            this.main_u8CurrentUpdateListIndex = 0;
            this.main_eAccessType = AccessType.READ;
            this.main_i32ConfTryCounter = 0;
            // The grpSwitch controls are disabled only on the Modbus tool page.
            if (this.tabControl1.SelectedTab != this.tabPageModbusTool)
            {
                this.grpSwitch.Enabled = true;
            }
            else
            {
                this.grpSwitch.Enabled = false;
            }
            this.LogMain("");
            this.LogAux("");
            // Any running multi-command sequence is stopped and the Start button text is restored.
            this.mg_MultiCmdStop();
            this.btnModbusToolPageStart.Text = STRING_START;
            this.debug_bReportDisEna = false;
        }

        /// <summary>
        /// In BLE mode the rate is forced to 115200 whatever was picked. Otherwise the text must
        /// parse as an integer or int.Parse throws.
        /// </summary>
        private void cmbBaudRate_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.chbBLE.Checked)
            {
                this.comport.BaudRate = 115200;
                this.cmbBaudRate.Text = "115200";
            }
            else
            {
                this.comport.BaudRate = int.Parse(this.cmbBaudRate.Text);
            }
        }

        /// <summary>
        /// Convert.ToByte throws for text that is not a whole number from 0 to 255.
        /// </summary>
        private void cmbId_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.mg_u8CommId = System.Convert.ToByte(this.cmbId.Text);
        }

        private void MultiCmdInterval_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The interval text ends in two unit characters, which are stripped, and the timer
            // runs at a third of the number: "300ms" gives 100 and "45ms" gives 15, which is then
            // raised to the minimum. This division is done only when at least one command is
            // enabled.
            if (this.SendCmd.Count != 0)
                this.tmrPeriod.Interval = System.Convert.ToInt32(this.cmbInterval.Text.Substring(0, this.cmbInterval.Text.Length - 2)) / 3;
            // The period never goes below TIMER_PERIOD_SMALL (20 ms), even when no command is enabled.
            if (this.tmrPeriod.Interval >= TIMER_PERIOD_SMALL)
                return;
            this.tmrPeriod.Interval = TIMER_PERIOD_SMALL;
        }

        /// <summary>
        /// Checking adds command number 1 to SendCmd and enables its group box; unchecking removes
        /// it and disables the box.
        /// </summary>
        private void chbFirstEn_CheckedChanged(object sender, EventArgs e)
        {
            if (this.chbFirstEn.Checked)
            {
                this.SendCmd.Add(1);
                this.grpBoxFirstCmd.Enabled = true;
            }
            else
            {
                this.SendCmd.Remove(1);
                this.grpBoxFirstCmd.Enabled = false;
            }
        }

        /// <summary>
        /// Same as the first command, using number 2 and the second group box.
        /// </summary>
        private void chbSecEn_CheckedChanged(object sender, EventArgs e)
        {
            if (this.chbSecEn.Checked)
            {
                this.SendCmd.Add(2);
                this.grpBoxSecCmd.Enabled = true;
            }
            else
            {
                this.SendCmd.Remove(2);
                this.grpBoxSecCmd.Enabled = false;
            }
        }

        /// <summary>
        /// Same as the first command, using number 3 and the third group box.
        /// </summary>
        private void chbThirdEn_CheckedChanged(object sender, EventArgs e)
        {
            if (this.chbThirdEn.Checked)
            {
                this.SendCmd.Add(3);
                this.grpBoxThirdCmd.Enabled = true;
            }
            else
            {
                this.SendCmd.Remove(3);
                this.grpBoxThirdCmd.Enabled = false;
            }
        }

        /// <summary>
        /// Read mode offers display formats and disables the data box. Checked is not tested, so
        /// this runs on both checking and unchecking.
        /// </summary>
        private void radFirstRead_CheckedChanged(object sender, EventArgs e)
        {
            this.cmbFirstType.Items.Clear();
            this.cmbFirstType.Items.Add("COMB");
            this.cmbFirstType.Items.Add("HEX");
            this.cmbFirstType.Items.Add("DEC");
            this.cmbFirstType.Items.Add("STRING");
            this.cmbFirstType.Text = "COMB";
            this.cmbFirstType.Enabled = true;
            this.txbFirstData.Enabled = false;
        }

        /// <summary>
        /// Write mode offers value types, enables the data box and stops any running multi-command
        /// sequence. Only the first command's list includes Date and Time.
        /// </summary>
        private void radFirstWrite_CheckedChanged(object sender, EventArgs e)
        {
            this.cmbFirstType.Items.Clear();
            this.cmbFirstType.Items.Add("UByte");
            this.cmbFirstType.Items.Add("IByte");
            this.cmbFirstType.Items.Add("UInt");
            this.cmbFirstType.Items.Add("Int");
            this.cmbFirstType.Items.Add("3Bytes");
            this.cmbFirstType.Items.Add("Long");
            this.cmbFirstType.Items.Add("String");
            this.cmbFirstType.Items.Add("Date");
            this.cmbFirstType.Items.Add("Time");
            this.cmbFirstType.Text = "UByte";
            this.cmbFirstType.Enabled = true;
            this.txbFirstData.Enabled = true;
            this.mg_MultiCmdStop();
        }

        /// <summary>
        /// Read mode for the second command, with the same formats as the first.
        /// </summary>
        private void radSecRead_CheckedChanged(object sender, EventArgs e)
        {
            this.cmbSecType.Items.Clear();
            this.cmbSecType.Items.Add("COMB");
            this.cmbSecType.Items.Add("HEX");
            this.cmbSecType.Items.Add("DEC");
            this.cmbSecType.Items.Add("STRING");
            this.cmbSecType.Text = "COMB";
            this.cmbSecType.Enabled = true;
            this.txbSecData.Enabled = false;
        }

        /// <summary>
        /// Write mode for the second command; its list has no Date or Time.
        /// </summary>
        private void radSecWrite_CheckedChanged(object sender, EventArgs e)
        {
            this.cmbSecType.Items.Clear();
            this.cmbSecType.Items.Add("UByte");
            this.cmbSecType.Items.Add("IByte");
            this.cmbSecType.Items.Add("UInt");
            this.cmbSecType.Items.Add("Int");
            this.cmbSecType.Items.Add("3Bytes");
            this.cmbSecType.Items.Add("Long");
            this.cmbSecType.Items.Add("String");
            this.cmbSecType.Text = "UByte";
            this.cmbSecType.Enabled = true;
            this.txbSecData.Enabled = true;
            this.mg_MultiCmdStop();
        }

        /// <summary>
        /// Read mode for the third command, with the same formats as the first.
        /// </summary>
        private void radThirdRead_CheckedChanged(object sender, EventArgs e)
        {
            this.cmbThirdType.Items.Clear();
            this.cmbThirdType.Items.Add("COMB");
            this.cmbThirdType.Items.Add("HEX");
            this.cmbThirdType.Items.Add("DEC");
            this.cmbThirdType.Items.Add("STRING");
            this.cmbThirdType.Text = "COMB";
            this.cmbThirdType.Enabled = true;
            this.txbThirdData.Enabled = false;
        }

        /// <summary>
        /// Write mode for the third command; its list has no Date or Time.
        /// </summary>
        private void radThirdWrite_CheckedChanged(object sender, EventArgs e)
        {
            this.cmbThirdType.Items.Clear();
            this.cmbThirdType.Items.Add("UByte");
            this.cmbThirdType.Items.Add("IByte");
            this.cmbThirdType.Items.Add("UInt");
            this.cmbThirdType.Items.Add("Int");
            this.cmbThirdType.Items.Add("3Bytes");
            this.cmbThirdType.Items.Add("Long");
            this.cmbThirdType.Items.Add("String");
            this.cmbThirdType.Text = "UByte";
            this.cmbThirdType.Enabled = true;
            this.txbThirdData.Enabled = true;
            this.mg_MultiCmdStop();
        }

        /// <summary>
        /// Refreshes the Modbus start address when a different block is picked.
        /// </summary>
        private void cmbModbusToolPageBlockName_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.mg_vGetModbusStartAddress();
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Shows the MG_VERSION and MG_RELEASE_LEVEL constants in an information box.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, " Version:" + MG_VERSION + "\n Release Level: " + MG_RELEASE_LEVEL + "\n Based on Microsoft Visual Studio 2010 \n Reserved by Northwind Labs",
                            "About MARIO_GUI", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Ticking clears an earlier match failure, locks the device list and Connect button, and
        /// focuses the barcode box with its hint selected, so scanned input replaces the hint.
        /// Unticking re-enables only the device list and leaves Connect as it was.
        /// </summary>
        private void chbScanBarcode_CheckedChanged(object sender, EventArgs e)
        {
            if (this.chbScanBarcode.Checked)
            {
                this.mg_bBarcodeMatchFail = false;
                this.cmbBLEDevice.Enabled = false;
                this.btnConnect.Enabled = false;
                this.txtBoxScanBarcode.Enabled = true;
                this.txtBoxScanBarcode.Text = "Make sure the input method is English before scannning barcode.";
                this.txtBoxScanBarcode.Focus();
                this.txtBoxScanBarcode.SelectAll();
            }
            else
            {
                this.txtBoxScanBarcode.Enabled = false;
                this.cmbBLEDevice.Enabled = true;
            }
        }

        private void txtBoxScanBarcode_TextChanged(object sender, EventArgs e)
        {
            // Works only once the text is exactly MARIO_BARCODE_LENGTH long and no earlier scan
            // failed. The fields read later go up to index 44, so that length must be at least 45
            // or Substring throws.
            if (this.txtBoxScanBarcode.TextLength != MARIO_BARCODE_LENGTH || this.mg_bBarcodeMatchFail)
                return;
            // '*' becomes a space and letters go to upper case before any field is read.
            this.txtBoxScanBarcode.Text = this.txtBoxScanBarcode.Text.Replace('*', ' ');
            this.txtBoxScanBarcode.Text = this.txtBoxScanBarcode.Text.ToUpper();
            this.mg_vUpdateScanMsg();
            // Without the BLE protocol only the scan fields are updated and no device is matched.
            if (!this.main_bBLEProtocol)
                return;
            // A device matches when the first two non-space characters of its name equal barcode
            // characters 36-37, and characters 1-4 of its second colon field equal barcode
            // characters 30-33. The first match wins. Each entry needs a colon and enough
            // characters, or the indexing throws.
            foreach (string device in this.cmbBLEDevice.Items)
            {
                string[] asFields = device.Split(':');
                string sNamePrefix = asFields[0].Replace("\t", "").Replace(" ", "").Substring(0, 2).ToUpper();
                string sSerialPart = asFields[1].Substring(1, 4).ToUpper();
                if (sNamePrefix == this.txtBoxScanBarcode.Text.Substring(36, 2) && sSerialPart == this.txtBoxScanBarcode.Text.Substring(30, 4))
                {
                    this.cmbBLEDevice.Text = device;
                    break;
                }
            }
            // With no match, the combo text still lacks two colons. The failure flag then blocks
            // further scans until the Scan barcode box is ticked again or the link is opened again.
            if (System.Text.RegularExpressions.Regex.Matches(this.cmbBLEDevice.Text, ":").Count != 2)
            {
                this.cmbBLEDevice.Text = "Device match failed! Please select device manually or scan barcode again.";
                this.mg_bBarcodeMatchFail = true;
                this.chbScanBarcode.Checked = false;
                this.cmbBLEDevice.Focus();
            }
            else
            {
                // On a match the device list and Connect button are enabled and the timer is
                // stopped.
                this.cmbBLEDevice.Enabled = true;
                this.btnConnect.Enabled = true;
                this.tmrPeriod.Enabled = false;
            }
        }

        /// <summary>
        /// Fills the serial number, material group and inverter type from fixed barcode positions,
        /// and picks the first two command codes from the product letter.
        /// </summary>
        private void mg_vUpdateScanMsg()
        {
            // sSn becomes five spaces followed by the 13 characters from index 21, 18 characters
            // in all.
            this.mg_sCmdFromComm.sSn = "     ";
            this.mg_sCmdFromComm.sSn = this.mg_sCmdFromComm.sSn + this.txtBoxScanBarcode.Text.Substring(21, 13).ToUpper();
            // sMaterialGroup is the 9 characters from index 36 padded with three spaces to 12.
            this.mg_sCmdFromComm.sMaterialGroup = this.txtBoxScanBarcode.Text.Substring(36, 9).ToUpper();
            this.mg_sCmdFromComm.sMaterialGroup += "   ";
            // Character 37 must be a digit or ToUInt16 throws; type 5 is stored as 21.
            this.mg_sCmdFromComm.u16InvType = System.Convert.ToUInt16(this.txtBoxScanBarcode.Text.Substring(37, 1));
            if (this.mg_sCmdFromComm.u16InvType == 5)
                this.mg_sCmdFromComm.u16InvType = 21;
            // An 'R' at index 36 puts the pairs 0/9 and 0/11 into the first two command slots; any
            // other letter puts 110/6 and 110/7.
            if (this.txtBoxScanBarcode.Text.Substring(36, 1) == "R")
            {
                this.mg_asCommand[0].u8Cmd = 0;
                this.mg_asCommand[0].u8SubCmd = 9;
                this.mg_asCommand[1].u8Cmd = 0;
                this.mg_asCommand[1].u8SubCmd = 11;
            }
            else
            {
                this.mg_asCommand[0].u8Cmd = 110;
                this.mg_asCommand[0].u8SubCmd = 6;
                this.mg_asCommand[1].u8Cmd = 110;
                this.mg_asCommand[1].u8SubCmd = 7;
            }
        }

        /// <summary>
        /// Shows an input format hint only for Date and Time; for other types the tooltip keeps
        /// whatever was set before. The click and selection handlers repeat the same logic.
        /// </summary>
        private void cmbFirstType_MouseHover(object sender, EventArgs e)
        {
            if (this.cmbFirstType.Text == "Date")
            {
                this.toolTip1.SetToolTip(this.cmbFirstType, "Day of Week/Day/Month/Year, Example: 03/10/4/2018");
            }
            else
            {
                if (!(this.cmbFirstType.Text == "Time"))
                    return;
                this.toolTip1.SetToolTip(this.cmbFirstType, "Hour:Minute:Seconds, Example: 08:30:00");
            }
        }

        /// <summary>
        /// Same hint logic as the hover handler.
        /// </summary>
        private void cmbFirstType_MouseClick(object sender, MouseEventArgs e)
        {
            if (this.cmbFirstType.Text == "Date")
            {
                this.toolTip1.SetToolTip(this.cmbFirstType, "Day of Week/Day/Month/Year, Example: 03/10/4/2018");
            }
            else
            {
                if (!(this.cmbFirstType.Text == "Time"))
                    return;
                this.toolTip1.SetToolTip(this.cmbFirstType, "Hour:Minute:Seconds, Example: 08:30:00");
            }
        }

        /// <summary>
        /// Same hint logic as the hover handler, run when the type changes.
        /// </summary>
        private void cmbFirstType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cmbFirstType.Text == "Date")
            {
                this.toolTip1.SetToolTip(this.cmbFirstType, "Day of Week/Day/Month/Year, Example: 03/10/4/2018");
            }
            else
            {
                if (!(this.cmbFirstType.Text == "Time"))
                    return;
                this.toolTip1.SetToolTip(this.cmbFirstType, "Hour:Minute:Seconds, Example: 08:30:00");
            }
        }

        /// <summary>
        /// Disposes the designer's component container only on an explicit Dispose, not from a
        /// finalizer, then lets the base form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }
    }
}
