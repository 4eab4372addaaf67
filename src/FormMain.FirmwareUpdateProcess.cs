/*
 * Drives a firmware update to a target in two modes. The stepped mode sends the records of
 * mg_au8ProgramData through a signature, boot, erase and write sequence. The bin mode streams
 * mg_u32BlockDataLength bytes of au8BinData in 64-byte packets. Each call of
 * mg_vProgramUpdateProcess picks a post-success pause, progress handling or an idle reset from
 * sTest and the program button texts, and while main_bSendSuccessFlag stays false it counts calls
 * toward a resend. FirmwareUpdateProcess and BinFirmwareUpdateProcess each build one frame from
 * the current step or status, pass it to PrepareSendData, update the progress bar and clear that
 * flag. The step pair, data index, packet number, MCU row index and rcvBuffer are form fields
 * shared by all three methods.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        #region 主執行緒程序
        /// <summary>
        /// Chooses one of three branches on each call from sTest, btnTest and the two program
        /// button texts. Setting the buttons back to "Program"/"CycleProgram" anywhere is what
        /// sends the next call into the final idle branch.
        /// </summary>
        private void mg_vProgramUpdateProcess()
        {
            // After a successful update sets sTest to "Success" while btnTest is disabled, every
            // call lands here: the transfer state is put back to its start values, the buttons
            // show idle text, and mg_u16TestTimeOutCnt counts the calls.
            if ((sTest == "Success") && (FirmwareUpdate.btnTest.Enabled == false))  //0820
            {
                mg_u16TestTimeOutCnt++;
                mg_u16PacketTimeOutCnt = 0;
                mg_u16McuIndex = 0;
                mg_u32FirmwareDataIndex = 0;
                mg_u32FirmwareDataLastIndex = 0;
                mg_u32PacketNumber = 0;
                mg_bProgram = false;
                mg_bBinProgram = false; //0615add
                FirmwareUpdate.btnAdd.Enabled = true;
                FirmwareUpdate.btnDelete.Enabled = true;
                FirmwareUpdate.btnClear.Enabled = true;
                mg_bProgramIsGoing = false;
                eFirmwareUpdateStep = eFirmwareUpdateStep_t.READ_SIGNATURE_PART1;
                eFirmwareUpdateLastStep = eFirmwareUpdateStep_t.READ_SIGNATURE_PART1;
                mg_ProgramStatus = eProgramStatus_t.sendUpdateRequest;
                mg_bProgramEnable = false;

                FirmwareUpdate.btnProgram.Text = "Program";
                FirmwareUpdate.btnCycleProgram.Text = "CycleProgram";

                // On the 301st call the pause ends: sTest is cleared and btnProgram reads
                // "Progress", so the next call enters the progress branch and programming starts
                // again from READ_SIGNATURE_PART1 with the list buttons locked.
                if (mg_u16TestTimeOutCnt > 300)   // test 0820
                {
                    sTest = "";
                    mg_u16TestTimeOutCnt = 0;

                    FirmwareUpdate.btnProgram.Text = "Progress";
                    FirmwareUpdate.btnStop.Enabled = true;
                    FirmwareUpdate.btnAdd.Enabled = false;
                    FirmwareUpdate.btnDelete.Enabled = false;
                    FirmwareUpdate.btnClear.Enabled = false;
                }
            }

            else if ((FirmwareUpdate.btnProgram.Text == "Progress") || (FirmwareUpdate.btnCycleProgram.Text == "CycleProgress"))
            {
                // In cycle mode, once an update has set bReadEnergy, this branch replaces the
                // normal transfer handling and always returns before mg_CheckMcu.
                if ((FirmwareUpdate.btnCycleProgram.Text == "CycleProgress") && (bReadEnergy == true))
                {
                    // bWaitTenMinutes and startTime are set by the updateOver case of
                    // BinFirmwareUpdateProcess, and calls do nothing until 600 seconds (60 * 10)
                    // have passed. The cast truncates, so 599.9 s gives 599 and keeps waiting.
                    if (bWaitTenMinutes)
                    {
                        timeStamp = (long)((DateTime.Now - startTime).TotalSeconds);
                        if (timeStamp >= (60 * 10))	// wait 10 min
                        {
                            bWaitTenMinutes = false;
                        }
                    }
                    else
                    {
                        // After the wait, each call clears the bin flag and then calls
                        // mg_ReadEnergy.
                        mg_bBinProgram = false;
                        mg_ReadEnergy();
                    }

                    return;
                }

            mg_CheckMcu();
            // Both frame builders clear main_bSendSuccessFlag at their end, so every call that
            // finds it still false counts one call toward the resend timeout.
            if (main_bSendSuccessFlag == false)
            {
                mg_u16PacketTimeOutCnt++;
                // Stepped (non-bin) mode times out after 50 ticks. It rewinds the
                // data index to the start of the last record sent and the step to the last step,
                // so FirmwareUpdateProcess resends the same frame.
                if (mg_u16PacketTimeOutCnt > 50 && mg_bBinProgram == false)	//檢查是否接收封包逾時
                {
                    // The rewind applies only when the index is in 1..barProgress.Maximum. At 0 no
                    // record has been sent yet.
                    if (mg_u32FirmwareDataIndex > 0
                        && mg_u32FirmwareDataIndex <= FirmwareUpdate.barProgress.Maximum)
                    {
                        mg_u32FirmwareDataIndex = mg_u32FirmwareDataLastIndex;
                    }

                    // The enum's underlying values are compared, so at READ_SIGNATURE_PART1 the
                    // step is left as is. Later steps return to eFirmwareUpdateLastStep, which
                    // FirmwareUpdateProcess set to the step it just sent.
                    if (eFirmwareUpdateStep > eFirmwareUpdateStep_t.READ_SIGNATURE_PART1)
                    {
                        eFirmwareUpdateStep = eFirmwareUpdateLastStep;
                    }
                    mg_u16PacketTimeOutCnt = 0;
                    main_bSendSuccessFlag = true;
                    // The resend still goes through the reply parsing at the top of
                    // FirmwareUpdateProcess. Example: if rcvBuffer still holds the zeros from
                    // Array.Clear after a READ_START_BOOT request, rcvBuffer[6] is not 0xDB and
                    // WRITE_START_BOOT is sent instead.
                    FirmwareUpdateProcess();
                }

                else if(mg_u16PacketTimeOutCnt > 1000 && mg_bBinProgram == true)
                {
                    // mg_u32PacketNumber is incremented after each packet is sent, so decrementing
                    // it makes BinFirmwareUpdateProcess rebuild the same packet. For example,
                    // after packet 9 goes out the number is 10, and the resend uses 9.
                    if (mg_u32PacketNumber > 0
                    && mg_u32PacketNumber <= FirmwareUpdate.barProgress.Maximum)
                    {
                        mg_u32PacketNumber--;
                        mg_u16PacketTimeOutCnt = 0;
                        main_bSendSuccessFlag = true;
                        BinFirmwareUpdateProcess();
                    }
                    else if (mg_ProgramStatus == eProgramStatus_t.sendUpdateRequest)
                    {
                        StartBinProgramUpdate();
                        mg_u32PacketNumber = 0;
                        mg_u16PacketTimeOutCnt = 0;
                        main_bSendSuccessFlag = true;
                    }
                }
            }
        }
        else
        {
            // Runs whenever neither program button shows a progress text and the pause branch does
            // not apply. It zeroes every counter and index, returns both step fields and the bin
            // status to their first values, and leaves Program and CycleProgram enabled with Stop
            // disabled, so a new run starts from the signature read.
            mg_u16PacketTimeOutCnt = 0;
            mg_u16ProgramTimeOutCnt = 0;
            mg_u16McuIndex = 0;
            mg_u32FirmwareDataIndex = 0;
            mg_u32FirmwareDataLastIndex = 0;
            mg_u32PacketNumber = 0;
            mg_bProgram = false;
            mg_bBinProgram = false; //0615add
            FirmwareUpdate.btnProgram.Enabled = true;
            FirmwareUpdate.btnCycleProgram.Enabled = true;
            FirmwareUpdate.btnStop.Enabled = false;
            FirmwareUpdate.btnAdd.Enabled = true;
            FirmwareUpdate.btnDelete.Enabled = true;
            FirmwareUpdate.btnClear.Enabled = true;
            mg_bProgramIsGoing = false;
            eFirmwareUpdateStep = eFirmwareUpdateStep_t.READ_SIGNATURE_PART1;
            eFirmwareUpdateLastStep = eFirmwareUpdateStep_t.READ_SIGNATURE_PART1;
            mg_ProgramStatus = eProgramStatus_t.sendUpdateRequest;
            mg_bProgramEnable = false;
        }

        }
        #endregion

        #region FirmwareUpdateProcess()
#region 韌體更新程序
        /// <summary>
        /// Builds and sends one stepped-mode frame. It first matches the reply in rcvBuffer against
        /// eFirmwareUpdateLastStep to choose eFirmwareUpdateStep; for most steps a reply that does
        /// not match leaves the step equal to the last one, so the same request is sent again. It
        /// then clears rcvBuffer and stores the step it sent as the last step.
        /// </summary>
        private void FirmwareUpdateProcess()
        {
            UInt16 u16TxSize = 0;
            byte[] SendData = new byte[255];

            // 手動模式不開始韌體更新
            if (mg_bProgramEnable == false)
            {
                return;
            }

            // A NAK replaces reply parsing for this call: the step is wound back and that frame is
            // rebuilt below.
            if (comm_bNAKFlag)	//收到NAK資料，重傳上一個封包
            {
                if (eFirmwareUpdateStep > 0)
                {
                    // For boot MCD 0x78 a NAK restarts from the erase command, and for 0x81 from
                    // the erase poll; any other value resends the last step. The data index always
                    // returns to the start of the last record, so a NAK during data writing
                    // resends that record.
                    if (mg_u8BootMcd == 0x78)
                    {
                        eFirmwareUpdateLastStep = eFirmwareUpdateStep_t.WRITE_ERASE_FLASH;
                    }
                    else if (mg_u8BootMcd == 0x81)
                    {
                        eFirmwareUpdateLastStep = eFirmwareUpdateStep_t.WAIT_EREASE_FLASH;
                    }
                    eFirmwareUpdateStep = eFirmwareUpdateLastStep;
                }

                mg_u32FirmwareDataIndex = mg_u32FirmwareDataLastIndex;
                comm_bNAKFlag = false;
            }
            #region 解析MCU回應的封包
            else if (eFirmwareUpdateLastStep == eFirmwareUpdateStep_t.READ_SIGNATURE_PART1 && rcvBuffer[5] == 0x06)
            {
                mg_au8Signature[0] = rcvBuffer[6];
                mg_au8Signature[1] = rcvBuffer[7];
                mg_au8Signature[2] = rcvBuffer[8];
                mg_au8Signature[3] = rcvBuffer[9];
                eFirmwareUpdateStep = eFirmwareUpdateStep_t.READ_SIGNATURE_PART2;
            }
            else if (eFirmwareUpdateLastStep == eFirmwareUpdateStep_t.READ_SIGNATURE_PART2 && rcvBuffer[5] == 0x07)
            {
                mg_au8Signature[4] = rcvBuffer[6];
                mg_au8Signature[5] = rcvBuffer[7];
                mg_au8Signature[6] = rcvBuffer[8];
                mg_au8Signature[7] = rcvBuffer[9];
                eFirmwareUpdateStep = eFirmwareUpdateStep_t.READ_SIGNATURE_PART3;
            }
            else if (eFirmwareUpdateLastStep == eFirmwareUpdateStep_t.READ_SIGNATURE_PART3 && rcvBuffer[5] == 0x08)
            {
                mg_au8Signature[8] = rcvBuffer[6];
                mg_au8Signature[9] = rcvBuffer[7];
                mg_au8Signature[10] = rcvBuffer[8];
                mg_au8Signature[11] = rcvBuffer[9];
                // Signature bytes 1 through 11 are compared against the table for the type text in
                // column 1 of the current MCU row. A type that matches no case skips the
                // comparison and passes.
                for (int i = 1; i < 12; i++)
                {
                    switch (Convert.ToString(FirmwareUpdate.dgvFileLoad[1, mg_u16McuIndex].Value))
                    {
                        // A mismatch for this type ends the run: the idle button texts send the
                        // next mg_vProgramUpdateProcess call to its idle branch, and column 4
                        // shows "Revision error".
                        case "SYS":
                            if (mg_au8Signature[i] != FirmwareUpdate.au8SysSignature[i])
                            {
                                FirmwareUpdate.btnProgram.Text = "Program";
                                FirmwareUpdate.btnCycleProgram.Text = "CycleProgram";
                                FirmwareUpdate.dgvFileLoad.Rows[mg_u16McuIndex].Cells[4].Value = "Revision error";
                                return;
                            }
                            break;
                        case "DC":
                            if (mg_au8Signature[i] != FirmwareUpdate.au8DcSignature[i])
                            {
                                // DC and ENS retry the signature read on a mismatch.
                                // mg_u16ProgramTimeOutCnt counts the retries, and the error is
                                // reported only when a mismatch is seen with the count at 5, that
                                // is, on the sixth mismatching read; the count is then reset to 0.
                                if (mg_u16ProgramTimeOutCnt == 5)
                                {
                                    FirmwareUpdate.btnProgram.Text = "Program";
                                    FirmwareUpdate.btnCycleProgram.Text = "CycleProgram";
                                    FirmwareUpdate.dgvFileLoad.Rows[mg_u16McuIndex].Cells[4].Value = "Revision error";
                                    mg_u16ProgramTimeOutCnt = 0;
                                    return;
                                }
                                else
                                {
                                    mg_u16ProgramTimeOutCnt++;
                                    eFirmwareUpdateStep = eFirmwareUpdateStep_t.READ_SIGNATURE_PART1;
                                    eFirmwareUpdateLastStep = eFirmwareUpdateStep_t.READ_SIGNATURE_PART1;
                                    mg_bProgramIsGoing = false;
                                    // Returning here skips the frame send and the flag clear at
                                    // the end of the method.
                                    return;
                                }
                            }
                            break;
                        case "ENS":
                            if (mg_au8Signature[i] != FirmwareUpdate.au8EnsSignature[i])
                            {
                                if (mg_u16ProgramTimeOutCnt == 5)
                                {
                                    FirmwareUpdate.btnProgram.Text = "Program";
                                    FirmwareUpdate.btnCycleProgram.Text = "CycleProgram";
                                    FirmwareUpdate.dgvFileLoad.Rows[mg_u16McuIndex].Cells[4].Value = "Revision error";
                                    mg_u16ProgramTimeOutCnt = 0;
                                    return;
                                }
                                else
                                {
                                    mg_u16ProgramTimeOutCnt++;
                                    eFirmwareUpdateStep = eFirmwareUpdateStep_t.READ_SIGNATURE_PART1;
                                    eFirmwareUpdateLastStep = eFirmwareUpdateStep_t.READ_SIGNATURE_PART1;
                                    mg_bProgramIsGoing = false;
                                    return;
                                }
                            }
                            break;
                        case "AFCI":
                            if (mg_au8Signature[i] != FirmwareUpdate.au8AfciSignature[i])
                            {
                                FirmwareUpdate.btnProgram.Text = "Program";
                                FirmwareUpdate.btnCycleProgram.Text = "CycleProgram";
                                FirmwareUpdate.dgvFileLoad.Rows[mg_u16McuIndex].Cells[4].Value = "Revision error";
                                return;
                            }
                            break;
                        case "IMAGE":
                            if (mg_au8Signature[i] != FirmwareUpdate.au8AcSignature[i])
                            {
                                FirmwareUpdate.btnProgram.Text = "Program";
                                FirmwareUpdate.btnCycleProgram.Text = "CycleProgram";
                                FirmwareUpdate.dgvFileLoad.Rows[mg_u16McuIndex].Cells[4].Value = "Revision error";
                                return;
                            }
                            break;
                        case "AC":
                            if (mg_au8Signature[i] != FirmwareUpdate.au8Ac1Signature[i])
                            {
                                FirmwareUpdate.btnProgram.Text = "Program";
                                FirmwareUpdate.btnCycleProgram.Text = "CycleProgram";
                                FirmwareUpdate.dgvFileLoad.Rows[mg_u16McuIndex].Cells[4].Value = "Revision error";
                                return;
                            }
                            break;
                        case "ATS":
                            if (mg_au8Signature[i] != FirmwareUpdate.au8AtsSignature[i])
                            {
                                FirmwareUpdate.btnProgram.Text = "Program";
                                FirmwareUpdate.btnCycleProgram.Text = "CycleProgram";
                                FirmwareUpdate.dgvFileLoad.Rows[mg_u16McuIndex].Cells[4].Value = "Revision error";
                                return;
                            }
                            break;
                    }
                }
                // Every compared byte matched, or the type had no table, so the boot state is
                // queried next.
                eFirmwareUpdateStep = eFirmwareUpdateStep_t.READ_START_BOOT;
            }
            else if (eFirmwareUpdateLastStep == eFirmwareUpdateStep_t.READ_START_BOOT)
            {
                // rcvBuffer[4] must echo the boot MCD and rcvBuffer[5] the 0x04 command. 0xDB in
                // rcvBuffer[6] leads to erasing; any other reply, including an all-zero buffer,
                // leads to WRITE_START_BOOT.
                if (rcvBuffer[6] == 0xDB
                    && rcvBuffer[4] == mg_u8BootMcd
                    && rcvBuffer[5] == 0x04)
                {
                    eFirmwareUpdateStep = eFirmwareUpdateStep_t.WRITE_ERASE_FLASH;
                }
                else
                {
                    eFirmwareUpdateStep = eFirmwareUpdateStep_t.WRITE_START_BOOT;
                }
            }
            else if (eFirmwareUpdateLastStep == eFirmwareUpdateStep_t.WRITE_START_BOOT)
            {
                // An acknowledged 0x84/0xDB write returns to READ_START_BOOT, so the boot state is
                // read back before erasing. Without the matching ack the write request is sent
                // again.
                if (rcvBuffer[6] == 0xDB
                    && rcvBuffer[4] == mg_u8BootMcd
                    && rcvBuffer[5] == 0x84)
                {
                    eFirmwareUpdateStep = eFirmwareUpdateStep_t.READ_START_BOOT;
                }
            }

            else if (eFirmwareUpdateLastStep == eFirmwareUpdateStep_t.WRITE_ERASE_FLASH)
            {
                // A 0xEF ack to the 0x8A erase command moves to polling with 0x0A. The poll
                // repeats until a reply carries 0x00 in rcvBuffer[6].
                if (rcvBuffer[6] == 0xEF
                    && rcvBuffer[4] == mg_u8BootMcd
                    && rcvBuffer[5] == 0x8A)
                {
                    eFirmwareUpdateStep = eFirmwareUpdateStep_t.WAIT_EREASE_FLASH;
                }
            }
            else if (eFirmwareUpdateLastStep == eFirmwareUpdateStep_t.WAIT_EREASE_FLASH)
            {
                if (rcvBuffer[6] == 0x00
                    && rcvBuffer[4] == mg_u8BootMcd
                    && rcvBuffer[5] == 0x0A)
                {
                    eFirmwareUpdateStep = eFirmwareUpdateStep_t.WRITE_FIRMWARE_DATA;
                }
            }
            else if (eFirmwareUpdateLastStep == eFirmwareUpdateStep_t.WRITE_FIRMWARE_DATA)
            {
                // An 0x8B ack sends the next record while the index is below the data length. Once
                // the index has reached the length, the ack leads to UPDATA_OVER.
                if (mg_u32FirmwareDataIndex < mg_au8ProgramData.Length)
                {
                    if (rcvBuffer[4] == mg_u8BootMcd && rcvBuffer[5] == 0x8B)
                    {
                        eFirmwareUpdateStep = eFirmwareUpdateStep_t.WRITE_FIRMWARE_DATA;
                    }
                }
                else if (mg_u32FirmwareDataIndex == mg_au8ProgramData.Length)
                {
                    if (rcvBuffer[4] == mg_u8BootMcd && rcvBuffer[5] == 0x8B)
                    {
                        eFirmwareUpdateStep = eFirmwareUpdateStep_t.UPDATA_OVER;
                    }
                }
            }
            #endregion

            switch (eFirmwareUpdateStep)
            {
                // Byte 3 counts the bytes from index 4 up to the CRC. With SendData[3] = 2, the
                // CRC covers bytes 0..5 (2 + 4 = 6 bytes) and is stored low byte first in 6 and 7,
                // 0x03 follows in 8, and u16TxSize = 6 + 2 - 1 + 2 = 9 sends bytes 0..8.
                case eFirmwareUpdateStep_t.READ_SIGNATURE_PART1:
                    SendData[0] = 0x02;
                    SendData[1] = ECB_ENQ;
                    SendData[2] = mg_u8CommId;
                    SendData[3] = 0x02;
                    SendData[4] = mg_u8BootMcd;
                    SendData[5] = 0x06;
                    SendData[6] = (byte)CRC_DeltaCRC16(SendData, SendData[3] + 4);
                    SendData[7] = (byte)(CRC_DeltaCRC16(SendData, SendData[3] + 4) >> 8);
                    SendData[8] = 0x03;
                    u16TxSize = (UInt16)(6 + SendData[3] - 1 + 2);
                    PrepareSendData(true, SendData, u16TxSize);
                    // The signature read is the first frame of a run, so the data index restarts
                    // here.
                    mg_u32FirmwareDataIndex = 0;
                    break;
                case eFirmwareUpdateStep_t.READ_SIGNATURE_PART2:
                    SendData[0] = 0x02;
                    SendData[1] = ECB_ENQ;
                    SendData[2] = mg_u8CommId;
                    SendData[3] = 0x02;
                    SendData[4] = mg_u8BootMcd;
                    SendData[5] = 0x07;
                    SendData[6] = (byte)CRC_DeltaCRC16(SendData, SendData[3] + 4);
                    SendData[7] = (byte)(CRC_DeltaCRC16(SendData, SendData[3] + 4) >> 8);
                    SendData[8] = 0x03;
                    u16TxSize = (UInt16)(6 + SendData[3] - 1 + 2);
                    PrepareSendData(true, SendData, u16TxSize);
                    break;
                case eFirmwareUpdateStep_t.READ_SIGNATURE_PART3:
                    SendData[0] = 0x02;
                    SendData[1] = ECB_ENQ;
                    SendData[2] = mg_u8CommId;
                    SendData[3] = 0x02;
                    SendData[4] = mg_u8BootMcd;
                    SendData[5] = 0x08;
                    SendData[6] = (byte)CRC_DeltaCRC16(SendData, SendData[3] + 4);
                    SendData[7] = (byte)(CRC_DeltaCRC16(SendData, SendData[3] + 4) >> 8);
                    SendData[8] = 0x03;
                    u16TxSize = (UInt16)(6 + SendData[3] - 1 + 2);
                    PrepareSendData(true, SendData, u16TxSize);
                    break;
                case eFirmwareUpdateStep_t.READ_START_BOOT:
                    SendData[0] = 0x02;
                    SendData[1] = ECB_ENQ;
                    SendData[2] = mg_u8CommId;
                    SendData[3] = 0x02;
                    SendData[4] = mg_u8BootMcd;
                    SendData[5] = 0x04;
                    SendData[6] = (byte)CRC_DeltaCRC16(SendData, SendData[3] + 4);
                    SendData[7] = (byte)(CRC_DeltaCRC16(SendData, SendData[3] + 4) >> 8);
                    SendData[8] = 0x03;
                    u16TxSize = (UInt16)(6 + SendData[3] - 1 + 2);
                    PrepareSendData(true, SendData, u16TxSize);
                    break;
                // Three-byte requests add a value byte at 6: the CRC covers bytes 0..6 and sits at
                // 7 and 8, 0x03 goes at 9, and 6 + 3 - 1 + 2 = 10 bytes go out.
                case eFirmwareUpdateStep_t.WRITE_START_BOOT:
                    SendData[0] = 0x02;
                    SendData[1] = ECB_ENQ;
                    SendData[2] = mg_u8CommId;
                    SendData[3] = 0x03;
                    SendData[4] = mg_u8BootMcd;
                    SendData[5] = 0x84;
                    SendData[6] = 0xDB;
                    SendData[7] = (byte)CRC_DeltaCRC16(SendData, SendData[3] + 4);
                    SendData[8] = (byte)(CRC_DeltaCRC16(SendData, SendData[3] + 4) >> 8);
                    SendData[9] = 0x03;
                    u16TxSize = (UInt16)(6 + SendData[3] - 1 + 2);
                    PrepareSendData(true, SendData, u16TxSize);
                    break;
                case eFirmwareUpdateStep_t.WRITE_ERASE_FLASH:
                    SendData[0] = 0x02;
                    SendData[1] = ECB_ENQ;
                    SendData[2] = mg_u8CommId;
                    SendData[3] = 0x03;
                    SendData[4] = mg_u8BootMcd;
                    SendData[5] = 0x8A;
                    SendData[6] = 0xEF;
                    SendData[7] = (byte)CRC_DeltaCRC16(SendData, SendData[3] + 4);
                    SendData[8] = (byte)(CRC_DeltaCRC16(SendData, SendData[3] + 4) >> 8);
                    SendData[9] = 0x03;
                    u16TxSize = (UInt16)(6 + SendData[3] - 1 + 2);
                    PrepareSendData(true, SendData, u16TxSize);
                    break;
                case eFirmwareUpdateStep_t.WAIT_EREASE_FLASH:
                    SendData[0] = 0x02;
                    SendData[1] = ECB_ENQ;
                    SendData[2] = mg_u8CommId;
                    SendData[3] = 0x02;
                    SendData[4] = mg_u8BootMcd;
                    SendData[5] = 0x0A;
                    SendData[6] = (byte)CRC_DeltaCRC16(SendData, SendData[3] + 4);
                    SendData[7] = (byte)(CRC_DeltaCRC16(SendData, SendData[3] + 4) >> 8);
                    SendData[8] = 0x03;
                    u16TxSize = (UInt16)(6 + SendData[3] - 1 + 2);
                    PrepareSendData(true, SendData, u16TxSize);
                    break;
                // Sends one record of mg_au8ProgramData. The record's first byte n sets its size:
                // n + 5 bytes, starting with that byte, are copied to SendData[6..], and
                // SendData[3] = n + 7. Example: n = 16 gives SendData[3] = 23, 21 bytes copied to
                // 6..26, the CRC over 0..26 at 27 and 28, and 0x03 at 29, for a 30-byte frame; the
                // index then advances by 21. Convert.ToByte throws OverflowException when n + 7
                // exceeds 255.
                case eFirmwareUpdateStep_t.WRITE_FIRMWARE_DATA:
                    SendData[0] = 0x02;
                    SendData[1] = ECB_ENQ;
                    SendData[2] = mg_u8CommId;
                    SendData[3] = Convert.ToByte(mg_au8ProgramData[mg_u32FirmwareDataIndex] + 5 + 2);
                    SendData[4] = mg_u8BootMcd;
                    SendData[5] = 0x8B;
                    for (int i = 0; i < SendData[3] - 2; i++)
                    {
                        SendData[6 + i] = mg_au8ProgramData[i + mg_u32FirmwareDataIndex];
                    }
                    // Keeps the start of the record being sent; the NAK path and the timeout in
                    // mg_vProgramUpdateProcess rewind to it.
                    mg_u32FirmwareDataLastIndex = mg_u32FirmwareDataIndex;

                    //0609 test
                    if ((FirmwareUpdate.barProgress.Value * 100 / mg_au8ProgramData.Length) > ((10 + u64TestCnt) % 99)
                        && u64TestCnt % 2 == 0)
                    {
                        sTest = "Success";
                        u64TestCnt++;
                    }

                    #region
                    // The index advances before the frame goes out, so after this call it points
                    // at the next record, and the progress bar below counts bytes handed to
                    // PrepareSendData.
                    mg_u32FirmwareDataIndex += (UInt32)(SendData[3] - 2);
                    SendData[6 + SendData[3] - 2] = (byte)CRC_DeltaCRC16(SendData, SendData[3] + 4);
                    SendData[6 + SendData[3] - 1] = (byte)(CRC_DeltaCRC16(SendData, SendData[3] + 4) >> 8);
                    SendData[6 + SendData[3]] = 0x03;
                    #endregion
                    u16TxSize = (UInt16)(6 + SendData[3] - 1 + 2);
                    PrepareSendData(true, SendData, u16TxSize);
                    break;
                // The closing frame reuses command 0x84, with value 0x00 where WRITE_START_BOOT
                // sends 0xDB. No parsing branch above handles UPDATA_OVER as the last step, so the
                // step stays there on later calls.
                case eFirmwareUpdateStep_t.UPDATA_OVER:
                    SendData[0] = 0x02;
                    SendData[1] = ECB_ENQ;
                    SendData[2] = mg_u8CommId;
                    SendData[3] = 0x03;
                    SendData[4] = mg_u8BootMcd;
                    SendData[5] = 0x84;
                    SendData[6] = 0x00;
                    SendData[7] = (byte)CRC_DeltaCRC16(SendData, SendData[3] + 4);
                    SendData[8] = (byte)(CRC_DeltaCRC16(SendData, SendData[3] + 4) >> 8);
                    SendData[9] = 0x03;
                    u16TxSize = (UInt16)(6 + SendData[3] - 1 + 2);
                    PrepareSendData(true, SendData, u16TxSize);
                    break;
            }
            // A reply is recognised only if it arrives after this send; bytes from the previous
            // reply cannot advance the step a second time.
            Array.Clear(rcvBuffer, 0, rcvBuffer.Length);
            // The reply parsing at the top of the next call is keyed on this value.
            eFirmwareUpdateLastStep = eFirmwareUpdateStep;
            // The bar counts bytes of mg_au8ProgramData, so its Maximum must be at least the
            // index, because ProgressBar.Value throws ArgumentOutOfRangeException above Maximum.
            // The percentage uses integer division, so 1000 of 4096 bytes shows "24%", and it
            // needs a non-empty mg_au8ProgramData.
            FirmwareUpdate.barProgress.Value = (int)mg_u32FirmwareDataIndex;
            FirmwareUpdate.Percent.Text = Convert.ToString(FirmwareUpdate.barProgress.Value * 100 / mg_au8ProgramData.Length) + "%";
            // While the flag stays false, mg_vProgramUpdateProcess counts calls toward its resend
            // timeout.
            main_bSendSuccessFlag = false;
        }
        #endregion
        #endregion

        #region BinFirmwareUpdateProcess()
        /// <summary>
        /// Builds one bin-mode frame for mg_ProgramStatus: an update request, a data packet or an
        /// end packet. Byte 2 of each frame counts the bytes from index 3 up to the CRC.
        /// CRC_GenerateModbusCRC covers everything before it, and its result follows low byte
        /// first. Apart from updateOver returning to sendUpdateRequest, this method changes no
        /// status.
        /// </summary>
        private void BinFirmwareUpdateProcess()
        {
            byte[] SendData = new byte[255];
            byte bLength = 0;
            UInt16 u16Crc = 0;

            switch (mg_ProgramStatus)
            {
                case eProgramStatus_t.sendUpdateRequest:   //傳送開始更新封包
                    SendData[0] = mg_u8CommId;
                    SendData[1] = (byte)MODBUS_FC_BIN_UPDATE_REGS;
                    SendData[2] = 0x06;
                    // Byte 3 is 0xcd for a 65534-byte block and 0xfe for the listed larger sizes;
                    // data packets use 0xde and 0xee the same way.
                    if (mg_u32BlockDataLength == 65534)
                        SendData[3] = 0xcd;
                    else if (mg_u32BlockDataLength == 1015808 || mg_u32BlockDataLength == IMAGE_SIZE_RESU10H_BMS
                             || mg_u32BlockDataLength == 491520 || mg_u32BlockDataLength == 524288
                             || mg_u32BlockDataLength == 557056 || mg_u32BlockDataLength == 589824
                             || mg_u32BlockDataLength == 655360 || mg_u32BlockDataLength == 720896
                             || mg_u32BlockDataLength == 786432 || mg_u32BlockDataLength == 851968
                             || mg_u32BlockDataLength == 917504 || mg_u32BlockDataLength == 983040
                             || mg_u32BlockDataLength == IMAGE_SIZE_RESU10H_D2D || mg_u32BlockDataLength == IMAGE_SIZE_RESU10H_BMS)
                        SendData[3] = 0xfe;
                    SendData[4] = 0;
                    SendData[5] = 0x02;
                    // The block length goes out as 24 bits, high byte first, so 65534 becomes
                    // 0x00, 0xFF, 0xFE. Byte 2 = 6 counts bytes 3..8, the CRC covers bytes 0..8,
                    // and the frame is 11 bytes.
                    SendData[6] = (byte)(mg_u32BlockDataLength >> 16);
                    SendData[7] = (byte)(mg_u32BlockDataLength >> 8);
                    SendData[8] = (byte)mg_u32BlockDataLength;
                    u16Crc = CRC_GenerateModbusCRC(SendData, 0, 9);
                    SendData[9] = (byte)u16Crc;
                    SendData[10] = (byte)(u16Crc >> 8);
                    bLength = 11;
                    PrepareSendData(true, SendData, bLength);
                    break;
                case eProgramStatus_t.sendBlockData: //傳送韌體資料封包
                    SendData[0] = mg_u8CommId;
                    SendData[1] = (byte)MODBUS_FC_BIN_UPDATE_REGS;
                    if (mg_u32BlockDataLength == 65534)
                        SendData[3] = 0xde;
                    else if (mg_u32BlockDataLength == 1015808 || mg_u32BlockDataLength == IMAGE_SIZE_RESU10H_BMS
                             || mg_u32BlockDataLength == 491520 || mg_u32BlockDataLength == 524288
                             || mg_u32BlockDataLength == 557056 || mg_u32BlockDataLength == 589824
                             || mg_u32BlockDataLength == 655360 || mg_u32BlockDataLength == 720896
                             || mg_u32BlockDataLength == 786432 || mg_u32BlockDataLength == 851968
                             || mg_u32BlockDataLength == 917504 || mg_u32BlockDataLength == 983040
                             || mg_u32BlockDataLength == IMAGE_SIZE_RESU10H_D2D || mg_u32BlockDataLength == IMAGE_SIZE_RESU10H_BMS)
                        SendData[3] = 0xee;
                    SendData[4] = 0;
                    SendData[5] = 0x42;
                    SendData[6] = 0;
                    SendData[7] = Convert.ToByte((mg_u32PacketNumber >> 8) & 0xff);
                    SendData[8] = Convert.ToByte(mg_u32PacketNumber & 0xff);
                    // Each packet carries up to 64 bytes of au8BinData starting at
                    // mg_u32PacketNumber * 64, after the 16-bit packet number written high byte
                    // first in 7 and 8. A full packet leaves bLength = 10 + 63 = 73.
                    for (int i = 0; i < 64; i++)
                    {
                        if ((i + (mg_u32PacketNumber * 64)) < mg_u32BlockDataLength)
                        {
                            SendData[9 + i] = FirmwareUpdate.au8BinData[(i + mg_u32PacketNumber * 64)];
                            bLength = (byte)(10 + i);
                        }
                        else
                        {
                            // When the block ends inside this packet, bLength is the remainder
                            // plus 9 and mg_bBlockOver is set. Example: for 65534 bytes, packet
                            // 1023 starts at 65472 and copies 62 bytes, and at i = 62 bLength =
                            // 65534 - 65472 + 9 = 71. For a length that is a multiple of 64, the
                            // last full packet does not set the flag; the next packet copies
                            // nothing and gets bLength = 9.
                            bLength = (byte)(mg_u32BlockDataLength - ((mg_u32BlockDataLength >> 6) << 6) + 9);
                            mg_bBlockOver = true;
                            break;
                        }
                    }
                    // Byte 5 counts the packet number and data (73 - 7 = 66 for a full packet, the
                    // same as the 0x42 written above), and byte 2 counts bytes 3..bLength-1 (70).
                    // With the CRC appended, a full packet is 75 bytes.
                    SendData[5] = (byte)(bLength - 7);
                    SendData[2] = (byte)(bLength - 3);
                    u16Crc = CRC_GenerateModbusCRC(SendData, 0, bLength);
                    SendData[bLength++] = (byte)u16Crc;
                    SendData[bLength++] = (byte)(u16Crc >> 8);
                    PrepareSendData(true, SendData, bLength);
                    // Incremented after sending, so the number names the next packet; the bin
                    // timeout in mg_vProgramUpdateProcess decrements it to resend.
                    mg_u32PacketNumber++;
                    break;
                case eProgramStatus_t.sendEndBlockData:    //傳送結束韌體更新封包
                    SendData[0] = mg_u8CommId;
                    SendData[1] = (byte)MODBUS_FC_BIN_UPDATE_REGS;
                    // The end packet carries the 32-bit mg_u32CrcData high byte first in 4..7, 60
                    // bytes of 0xFF in 8..67 and 0x3F in 68. Byte 2 = 0x42 = 66 counts bytes
                    // 3..68, and with the CRC the frame is 71 bytes.
                    SendData[3] = 0xdf;
                    SendData[4] = (byte)(FirmwareUpdate.mg_u32CrcData >> 24);
                    SendData[5] = (byte)(FirmwareUpdate.mg_u32CrcData >> 16);
                    SendData[6] = (byte)(FirmwareUpdate.mg_u32CrcData >> 8);
                    SendData[7] = (byte)FirmwareUpdate.mg_u32CrcData;
                    for (int i = 0; i < 60; i++)
                    { SendData[8 + i] = 0xFF; }
                    SendData[68] = 0x3F;
                    SendData[2] = 0x42;
                    u16Crc = CRC_GenerateModbusCRC(SendData, 0, 69);
                    SendData[69] = (byte)u16Crc;
                    SendData[70] = (byte)(u16Crc >> 8);
                    bLength = 71;
                    PrepareSendData(true, SendData, bLength);
                    break;
                case eProgramStatus_t.updateOver:
                    // Success starts the 10-minute wait and the energy read that
                    // mg_vProgramUpdateProcess handles in cycle mode. sTest = "Success" sends the
                    // next call into its pause branch when btnTest is disabled.
                    startTime = DateTime.Now;
                    bWaitTenMinutes = true;
                    bReadEnergy = true;

                    FirmwareUpdate.dgvFileLoad.Rows[mg_u16McuIndex].Cells[3].Value = "√";
                    FirmwareUpdate.dgvFileLoad.Rows[mg_u16McuIndex].Cells[4].Value = "Success";
                    sTest = "Success";		//0820
                    // The next row of dgvFileLoad becomes current, and the packet number and
                    // status are reset so the next run begins with an update request.
                    mg_u16McuIndex++;
                    mg_bProgramIsGoing = false;
                    comm_bNAKFlag = false;
                    mg_u32PacketNumber = 0;
                    mg_ProgramStatus = eProgramStatus_t.sendUpdateRequest;
                    break;
                case eProgramStatus_t.updateInterrupt:

                    // The idle texts make the next mg_vProgramUpdateProcess call take its idle
                    // branch, and the row shows "Program Conflict".
                    FirmwareUpdate.btnProgram.Text = "Program";
                    FirmwareUpdate.btnCycleProgram.Text = "CycleProgram";
                    FirmwareUpdate.dgvFileLoad.Rows[mg_u16McuIndex].Cells[4].Value = "Program Conflict";
                    break;
            }

            // The bar counts packets here, so its Maximum must be at least the packet count and
            // must be nonzero for the percentage. After updateOver it drops to 0.
            FirmwareUpdate.barProgress.Value = (int)(mg_u32PacketNumber);
            FirmwareUpdate.Percent.Text = Convert.ToString(FirmwareUpdate.barProgress.Value * 100 / FirmwareUpdate.barProgress.Maximum) + "%";
            // Cleared after every call, including the two statuses that send nothing, so a missing
            // reply is counted toward the timeout in mg_vProgramUpdateProcess.
            main_bSendSuccessFlag = false;
        }
        #endregion
    }
}
