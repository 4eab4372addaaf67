/*
 * Runs the debug tool page: up to three slots, each an MCD/SCD pair set to read or write, are sent
 * one at a time in the order 1, 2, 3, and each reply is shown in that slot's result box. Each call
 * of mg_vDebugToolPageProcess first copies the page's command lists into the shared main lists. It
 * then either finishes a pending configuration, runs the normal page update, or takes one step of
 * the slot state machine while btnStart no longer shows STRING_START. That state machine
 * alternates a send phase and a reply phase, and it shares mg_u16MultiCmdIndex, comm_bTxEna and
 * main_bSendSuccessFlag with the communication code. MultiCmdRead and MultiCmdWrite check the
 * user's text and build the request frames; on bad input they stop the run and show a message box.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Diagnostics.Eventing.Reader;


namespace MARIO_GUI
{
    public partial class FormMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Puts the page in its starting state: every slot is in read mode with MCD 110 and SCD 1,
        /// only slot 1 has its result display enabled, and the round starts again at slot 1 with
        /// all reply counters at zero.
        /// </summary>
        private void mg_vDebugToolPageInit()
        {
            // Command indexes this page uses for configuration and for periodic update.
            // mg_vDebugToolPageProcess copies both into the main lists on every call, so a change
            // here changes what the shared routines run on this page.
            mg_au8DebugToolPageConfCmdList = new byte[] { 0, 1, 41, 34, 39, 5, 53 };

            mg_au8DebugToolPageUpdateCmdList = new byte[] { 0, 1, 6, 10, 29, 39, 41, 34, 49, 50, 53 };

            txbFirstMcd.Text = "110";
            txbFirstScd.Text = "1";
            txbFirstData.Text = "0";
            // The data box starts disabled because the slot starts in read mode, and MultiCmdRead
            // never reads it.
            txbFirstData.Enabled = false;
            radFirstRead.Checked = true;

            // The same combo is passed to MultiCmdResult as the result format and to MultiCmdWrite
            // as the data type; these four entries are the choices init offers.
            cmbFirstType.Items.Clear();
            cmbFirstType.Items.Add("COMB");
            cmbFirstType.Items.Add("HEX");
            cmbFirstType.Items.Add("DEC");
            cmbFirstType.Items.Add("STRING");
            cmbFirstType.Text = "COMB";
            cmbFirstType.Enabled = true;
            // Only slot 1 starts with its result shown. A slot whose box is unchecked still takes
            // its turn whenever SendCmd holds it, but its reply is neither written out nor
            // counted.
            chbFirstEn.Checked = true;
            chbFirstSigned.Checked = false;

            txbSecMcd.Text = "110";
            txbSecScd.Text = "1";
            txbSecData.Text = "0";
            txbSecData.Enabled = false;
            radSecRead.Checked = true;

            cmbSecType.Items.Clear();
            cmbSecType.Items.Add("COMB");
            cmbSecType.Items.Add("HEX");
            cmbSecType.Items.Add("DEC");
            cmbSecType.Items.Add("STRING");
            cmbSecType.Text = "COMB";
            cmbSecType.Enabled = true;
            chbSecEn.Checked = false;
            chbSecSigned.Checked = false;

            txbThirdMcd.Text = "110";
            txbThirdScd.Text = "1";
            txbThirdData.Text = "0";
            txbThirdData.Enabled = false;
            radThirdRead.Checked = true;

            cmbThirdType.Items.Clear();
            cmbThirdType.Items.Add("COMB");
            cmbThirdType.Items.Add("HEX");
            cmbThirdType.Items.Add("DEC");
            cmbThirdType.Items.Add("STRING");
            cmbThirdType.Text = "COMB";
            cmbThirdType.Enabled = true;
            chbThirdEn.Checked = false;
            chbThirdSigned.Checked = false;

            cmbInterval.Items.Clear();
            cmbInterval.Items.Add("10ms");
            cmbInterval.Items.Add("50ms");
            cmbInterval.Items.Add("100ms");
            cmbInterval.Items.Add("200ms");
            cmbInterval.Items.Add("300ms");
            cmbInterval.Items.Add("400ms");
            cmbInterval.Items.Add("500ms");
            cmbInterval.Items.Add("600ms");
            cmbInterval.Items.Add("700ms");
            cmbInterval.Items.Add("800ms");
            cmbInterval.Items.Add("900ms");
            cmbInterval.Items.Add("1000ms");
            cmbInterval.Text = "100ms";

            txbFirstResult.Text = "";
            txbSecResult.Text = "";
            txbThirdResult.Text = "";

            // The round restarts at slot 1, and each received counter starts at zero, so numbering
            // of results begins again from 0 after init.
            mg_u16MultiCmdIndex = 1;
            mg_u16FirstReceivedCnt = 0;
            mg_u16SecReceivedCnt = 0;
            mg_u16ThirdReceivedCnt = 0;

            // btnStart's text doubles as the run state: while it reads STRING_START,
            // mg_vDebugToolPageProcess runs the normal update instead of the slot round.
            btnStart.Text = STRING_START;
        }

        /// <summary>
        /// Picks one of three paths on each call: pending configuration, normal update, or one step
        /// of the slot round. The common block display is refreshed after all three.
        /// </summary>
        private void mg_vDebugToolPageProcess()
        {
            // The lists are copied on every call, before any branch, because the diagnosis page
            // writes its own lists into these same main lists. This way the shared configure and
            // update routines always work from this page's commands.
            main_u8TotalConfIndexNum  = Main_GetSizeOfCmdList( mg_au8DebugToolPageConfCmdList );
            main_u8TotalUpdateIndexNum  = Main_GetSizeOfCmdList( mg_au8DebugToolPageUpdateCmdList );
            Main_CopyCmdList( mg_au8DebugToolPageConfCmdList, main_au8ConfCmdList );
            Main_CopyCmdList( mg_au8DebugToolPageUpdateCmdList, main_au8UpdateCmdList );

            // A pending configuration takes priority over both the normal update and the slot
            // round.
            if (main_bButtonClickedFlag == true)/* configuration clicked*/
            {
                // mg_MultiCmdStop runs on each call while configuration is pending, whether or not
                // a round was running.
                mg_MultiCmdStop();

                // When the current configuration index is judged done, the configuration state is
                // reset. Otherwise one more attempt is made, with DEFAULT_CONF_TRY_TIMES as the
                // retry limit.
                if (Main_CmdConfiguredJudge((e_COMMAND_INDEX_t)main_u8CurrentConfIndex))
                {
                    Main_vResetConfFlagAndIndex();
                }
                else
                {
                    Main_PageConfigureSingleCmd((e_COMMAND_INDEX_t)main_u8CurrentConfIndex, main_i32CurrentConfIndexWriteValue, DEFAULT_CONF_TRY_TIMES);
                    // main_i32ConfTryCounter is compared with the same limit passed above: below
                    // it the log reports waiting, and at or above it the log reports a timeout.
                    if (main_i32ConfTryCounter < DEFAULT_CONF_TRY_TIMES)
                    {
                        LogAux(STRING_WAITING_FOR_CONFIGURATION_COMPLETE);
                    }
                    else
                    {
                        LogAux(STRING_CONF_TIME_OUT);
                    }
                }
            }
            else if (btnStart.Text == STRING_START)/* normal process clicked*/
            {
                // The button still offering Start means no slot round is running, so the page does
                // its normal periodic update.
                mg_DebugToolPageUpdateProcess();
            }
            else /* debug tool clicked */
            {
                // Otherwise a round is running, and exactly one step of the slot state machine is
                // taken on this call.
                mg_DebugToolPageDebugToolProcess();
            }

            // Runs after every path, so the common block also refreshes during configuration and
            // during a round.
            Main_CommonBlockUpdateDisplay();
        }

        /// <summary>
        /// main_bPageUpdateCycleFlag is cleared in the same step in which it is counted. Each time
        /// it is raised therefore adds one to main_i32UpdateCycleCnt, however many calls happen
        /// before it is raised again.
        /// </summary>
        private void mg_DebugToolPageUpdateProcess()
        {
            if(main_bPageUpdateCycleFlag == true)
            {
                main_bPageUpdateCycleFlag = false;

                main_i32UpdateCycleCnt++;
            }

            Main_PageUpdateProcess();

            // When debug_bReportDisEna is set, both log calls are skipped; otherwise LogMain shows
            // the running cycle count.
            if (debug_bReportDisEna == false)
            {
                LogMain("Update is ongoing, Cycle Counter = " + main_i32UpdateCycleCnt);
                LogAux("");
            }
        }




        /// <summary>
        /// One step of the round over slots 1, 2 and 3 per call. mg_u16MultiCmdIndex names the slot
        /// whose turn it is. The send phase sends that slot's request, or moves to the next slot
        /// without sending if SendCmd lacks it. The index then stays put until the reply phase
        /// shows the reply and advances it. Example with only slots 1 and 3 in SendCmd: send 1,
        /// show 1, index 2 skipped to 3, send 3, show 3, back to 1.
        /// </summary>
        private void  mg_DebugToolPageDebugToolProcess()
        {
            mg_UpdateCmdStatus();

            // An empty SendCmd ends the round here, before any send or reply handling takes place.
            if (SendCmd.Count == 0)/* no command is ongoing, stop the port*/
            {
                mg_MultiCmdStop();
                return;
            }

            // While main_bSendSuccessFlag is false there is no reply to handle, so this is the
            // send phase.
            if (main_bSendSuccessFlag == false)
            {
                 // comm_bTxEna is cleared after each send and set again only after a reply is
                 // handled, so only one request is ever outstanding, not even one from before START.
                 if (comm_bTxEna == true && comm_bCmdSentFlag == false)
                 {
                     // Only the slot named by the index is tried. After a send the index is left
                     // unchanged, so the reply phase credits the reply to the slot that sent it.
                     switch(mg_u16MultiCmdIndex)
                     {
                         case (1):
                                 if (SendCmd.Contains(1))/* cmd 1 is configured */
                                 {
                                    if (radFirstRead.Checked == true)
                                     {
                                         MultiCmdRead(txbFirstMcd, txbFirstScd);
                                     }
                                     else
                                     {
                                         MultiCmdWrite(txbFirstMcd, txbFirstScd, txbFirstData, cmbFirstType);
                                         // Write requests are counted in mg_i32MultiCmdWriteCnt;
                                         // reads are not counted.
                                         mg_i32MultiCmdWriteCnt ++;
                                     }
                                     comm_bTxEna = false;
                                 }
                                 else
                                 {
                                     // A slot missing from SendCmd is passed over in one call with
                                     // no request sent. Reaching the next configured slot can
                                     // therefore take up to two extra calls.
                                     mg_u16MultiCmdIndex = 2;
                                 }
                                
                                 // mg_bDebugToolPageTxCycleFlag is cleared at slot 1 and set at
                                 // slot 3, whether or not those slots send; slot 2 leaves it
                                 // unchanged.
                                 mg_bDebugToolPageTxCycleFlag = false;
                                 break;
                        case (2):
                                if (SendCmd.Contains(2))/* cmd 2 is configured */
                                {
                                    if (radSecRead.Checked == true)
                                    {
                                        MultiCmdRead(txbSecMcd, txbSecScd);
                                    }
                                    else
                                    {
                                        MultiCmdWrite(txbSecMcd, txbSecScd, txbSecData, cmbSecType);
                                        mg_i32MultiCmdWriteCnt++;
                                    }
                                    comm_bTxEna = false;
                                }
                                else
                                {
                                    mg_u16MultiCmdIndex = 3;
                                }

                                
                                break;
                        case (3):
                                if (SendCmd.Contains(3))/* cmd 3 is configured */
                                {
                                    if (radThirdRead.Checked == true)
                                    {
                                        MultiCmdRead(txbThirdMcd, txbThirdScd);
                                    }
                                    else
                                    {
                                        MultiCmdWrite(txbThirdMcd, txbThirdScd, txbThirdData, cmbThirdType);
                                        mg_i32MultiCmdWriteCnt++;
                                    }
                                    comm_bTxEna = false;
                                }
                                else
                                {
                                    // Passing over slot 3 wraps the index back to 1, which closes
                                    // the round.
                                    mg_u16MultiCmdIndex = 1;
                                }
                                
                                mg_bDebugToolPageTxCycleFlag = true;
                                break;
                     }

                 }
            
            }
            else if (comm_bTxEna == true)
            {
                // No slot has sent since START: the reply to the request out before it is dropped.
                main_bSendSuccessFlag = false;
                // comm_bNAKFlag is cleared together with the success flag, so no NAK state from
                // that dropped reply carries into the round.
                comm_bNAKFlag = false;
            }
            else
            {
                // Reply phase: the success flag is set and comm_bTxEna is clear, so the reply
                // answers this round's request. It is credited to the slot in turn, and then the
                // index moves on 1→2→3→1 whether or not that slot's display is enabled.
                switch (mg_u16MultiCmdIndex)
                {
                    case (1):
                            if (chbFirstEn.Checked == true)
                            {
                                // MultiCmdResult receives the count before it is incremented, so
                                // the first reply after init is passed 0.
                                MultiCmdResult(txbFirstResult, chbFirstSigned, cmbFirstType, mg_u16FirstReceivedCnt);
                                mg_u16FirstReceivedCnt++;
                                // The count wraps after 999, so the values passed stay within
                                // 0..999. Example: after the reply passed 999, the count becomes
                                // 1000 and is reset to 0.
                                if(mg_u16FirstReceivedCnt > 999)
                                {
                                    mg_u16FirstReceivedCnt = 0;
                                }
                            }
                            mg_u16MultiCmdIndex = 2;
                            break;
                    case (2):
                            if (chbSecEn.Checked == true)
                            {
                                MultiCmdResult(txbSecResult, chbSecSigned, cmbSecType, mg_u16SecReceivedCnt);
                                mg_u16SecReceivedCnt++;
                                if (mg_u16SecReceivedCnt > 999)
                                {
                                    mg_u16SecReceivedCnt = 0;
                                }
                            }
                            mg_u16MultiCmdIndex = 3;
                            break;
                    case (3):
                            if (chbThirdEn.Checked == true)
                            {
                                MultiCmdResult(txbThirdResult, chbThirdSigned, cmbThirdType, mg_u16ThirdReceivedCnt);
                                mg_u16ThirdReceivedCnt++;
                                if (mg_u16ThirdReceivedCnt > 999)
                                {
                                    mg_u16ThirdReceivedCnt = 0;
                                }
                            }
                            mg_u16MultiCmdIndex = 1;
                            break;
                }

                // Runs after the reply is shown and before sending is enabled again.
                mg_MultiCmdStopWhenWriteIncluded();

                // Clearing the success flag and setting comm_bTxEna returns to the send phase; the
                // next call sends the slot the index now names.
                main_bSendSuccessFlag = false;
                comm_bTxEna = true;
            }
        }

        /// <summary>
        /// Builds a 9-byte read request and hands it to PrepareSendData. Byte layout: 0x02,
        /// ECB_ENQ, mg_u8CommId, length 2, MCD, SCD, CRC low, CRC high, 0x03. Example: MCD 110 and
        /// SCD 1 put 110 and 1 at bytes 4 and 5.
        /// </summary>
        private void MultiCmdRead(TextBox txbMcd, TextBox txbScd)
        {
            // The buffer is larger than any frame built here; only sendlength bytes of it are
            // given to PrepareSendData.
            byte[] dataToSend = new byte[255];
            ushort sendlength = 0;

            dataToSend[0] = 0x02;
            dataToSend[1] = ECB_ENQ;
            dataToSend[2] = mg_u8CommId;
            // The length byte counts MCD, SCD and any data bytes; a read has only MCD and SCD,
            // hence 2.
            dataToSend[3] = 0x02;

            // Convert.ToByte throws if the text is not a number in 0..255, so such text stops the
            // run first.
            if (!Byte.TryParse(txbMcd.Text, out _) || !Byte.TryParse(txbScd.Text, out _))
            {
                mg_MultiCmdStop();
                System.Windows.Forms.MessageBox.Show(" Please input MCD and SCD within range(0,255)! ", "Error", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.None, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                return;
            }
            dataToSend[4] = System.Convert.ToByte(txbMcd.Text);
            dataToSend[5] = System.Convert.ToByte(txbScd.Text);

            // CRC_DeltaCRC16 runs over dataToSend[3] + 4 bytes, here 6 (indexes 0..5), and its
            // result is stored low byte first.
            dataToSend[6] = System.Convert.ToByte(CRC_DeltaCRC16(dataToSend, (byte)(dataToSend[3] + 4)) & 0x00FF);
            dataToSend[7] = System.Convert.ToByte((CRC_DeltaCRC16(dataToSend, (byte)(dataToSend[3] + 4)) >> 8) & 0x00FF);

            dataToSend[8] = 0x03;

            // 6 + 2 - 1 + 2 = 9 covers bytes 0..8, up to the closing 0x03. This equals
            // dataToSend[3] + 7, the formula MultiCmdWrite uses.
            sendlength = System.Convert.ToUInt16(6 + dataToSend[3] - 1 + 2);

            PrepareSendData(true, dataToSend, sendlength);
        }

        /// <summary>
        /// Builds a write request whose data part depends on cmbType.Text, checks the value against
        /// that type's range, and passes the frame to PrepareSendData. On bad input it stops the
        /// run, shows a message and returns without sending. dataToSend[3] is the data width plus 2
        /// for MCD and SCD, and it also fixes where the CRC and the closing 0x03 go.
        /// </summary>
        private void MultiCmdWrite(TextBox txbMcd, System.Windows.Forms.TextBox txbScd, System.Windows.Forms.TextBox txbData, System.Windows.Forms.ComboBox cmbType)
        {
            byte[] dataToSend = new byte[255];
            ushort sendlength = 0;
            Byte dataLength=0;
            Byte j=0;Byte k=0;
            Int64 data;

            dataToSend[0] = 0x02;
            dataToSend[1] = ECB_ENQ;
            dataToSend[2] = mg_u8CommId;

            // Every write type (radFirstWrite_CheckedChanged) takes a number, except "String", whose
            // text is sent as it is, and "Date" and "Time", whose fields are packed below.
            if (cmbType.Text != "String" && cmbType.Text != "Date" && cmbType.Text != "Time")
            {
                // Numbers are parsed as Int64 so that every type's range, including Long up to
                // 0xffffffff, can be checked on one value. Text that is not a whole number stops
                // the run here.
                if (!System.Int64.TryParse(txbData.Text, out data))
                {
                    mg_MultiCmdStop();
                    System.Windows.Forms.MessageBox.Show(" Please input a number! ", "Error", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.None, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    return;
                }
            }
            else
            {
                // UINT32_NAK only fills data for the text-based types: String never reads it, and
                // Date and Time overwrite it with their packed fields.
                data = UINT32_NAK;
            }
            

            // Each numeric type sets its width in dataToSend[3] and rejects out-of-range values
            // before any byte is packed.
            if (cmbType.Text == "UByte")
            {
                dataToSend[3] = 0x03;/*1byte data + 2bytes MCD/Sub*/
                if (data > 0xff)
                {
                    mg_MultiCmdStop();
                    System.Windows.Forms.MessageBox.Show(" Please input the data within range(0,255)! ", "Error", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.None, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    return;
                }
            }
            else if (cmbType.Text == "IByte")
            {
                dataToSend[3] = 0x03;/*1byte data + 2bytes MCD/Sub*/
                // IByte accepts -128..127. A negative value is packed below as its low byte, e.g.
                // -128 goes out as 0x80.
                if ((data > 0x7f) || (data < -0x80))
                {
                    mg_MultiCmdStop();
                    System.Windows.Forms.MessageBox.Show(" Please input the data within range(-128,127)! ", "Error", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.None, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    return;
                }

            }
            else if (cmbType.Text == "UInt")
            {
                dataToSend[3] = 0x04;/*2bytes data + 2bytes MCD/Sub*/
                if (data > 0xffff)
                {
                    mg_MultiCmdStop();
                    System.Windows.Forms.MessageBox.Show(" Please input the data within range(0,65535)! ", "Error", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.None, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    return;
                }
            }
            else if (cmbType.Text == "Int")
            {
                dataToSend[3] = 0x04;/*2bytes data + 2bytes MCD/Sub*/
                if ((data > 0x7fff) || (data < -0x8000))
                {
                    mg_MultiCmdStop();
                    System.Windows.Forms.MessageBox.Show(" Please input the data within range(-32768,32767)! ", "Error", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.None, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    return;
                }
            }
            else if (cmbType.Text == "3Bytes")
            {
                dataToSend[3] = 0x05;/*3bytes data + 2bytes MCD/Sub*/
                if (data > 0xffff00)
                {
                    mg_MultiCmdStop();
                    System.Windows.Forms.MessageBox.Show(" Please input the data within range(0,16776960)! ", "Error", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.None, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    return;
                }
            }
            else if (cmbType.Text == "Long")
            {
                dataToSend[3] = 0x06;/*4bytes data + 2bytes MCD/Sub*/

                if (data > 0xffffffff)
                {
                    mg_MultiCmdStop();
                    System.Windows.Forms.MessageBox.Show(" Over flow! ", "Error", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.None, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    return;
                }
            }
            else if (cmbType.Text == "String")
            {
                // Each character, commas included, is one byte, as the text is copied below, so
                // "1,2,3" gives 5.
                if (txbData.Text.Contains(","))
                {
                    dataLength = 0;
                    k = 0;
                    for (j = 0; j < txbData.TextLength; j++)
                    {
                        if (txbData.Text.Substring(j,1) == ",")
                        {
                            k = (byte)txbData.Text.IndexOf(",", k);
                        }
                        dataLength++;
                    }
                    
                }
                else 
                {
                    dataLength = (byte)txbData.TextLength;
                }
                
                // The length byte is the text length plus 2 for MCD and SCD, e.g. "ABC" gives 5.
                dataToSend[3] = dataLength;
                dataToSend[3] += 0x02;
                
            }
            else if (cmbType.Text == "Date" || cmbType.Text == "Time")
            {
                // The fields as the type's tooltip shows them, 03/10/4/2018 (day of week, day,
                // month, year) or 08:30:00, go a byte each, the year by its last two digits, as
                // the inverter info page reads them back.
                string[] asFields = txbData.Text.Split((cmbType.Text == "Date") ? '/' : ':');
                UInt16 u16Field = 0;
                // One byte per field plus 2. The example date in the message has 4 fields and
                // gives 6; the example time has 3 and gives 5. These lengths select the 4-byte and
                // 3-byte packing below.
                dataToSend[3] = (byte)(asFields.Length + 2);
                data = 0;
                foreach (string sField in asFields)
                {
                    // The field count is checked on every pass, so a wrong count fails on the
                    // first field, before anything is packed.
                    if (asFields.Length != (cmbType.Text == "Date" ? FORMAT_LENGTH_DATE : FORMAT_LENGTH_TIME) || !UInt16.TryParse(sField, out u16Field))
                    {
                        mg_MultiCmdStop();
                        System.Windows.Forms.MessageBox.Show((cmbType.Text == "Date") ? " Please input the date like 03/10/4/2018! " : " Please input the time like 08:30:00! ", "Error", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.None, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        return;
                    }
                    // Each field is cut to its last two decimal digits and shifted in as the next
                    // lower byte. Example: 08:30:00 packs 8, 30, 0 into 0x081E00, and 03/10/4/2018
                    // packs 3, 10, 4, 18 into 0x030A0412.
                    data = (data << 8) | (u16Field % 100);
                }
            }
            
            // MCD and SCD are checked only after the data, so when both are wrong the data error
            // is the one reported.
            if (!Byte.TryParse(txbMcd.Text, out _) || !Byte.TryParse(txbScd.Text, out _))
            {
                mg_MultiCmdStop();
                System.Windows.Forms.MessageBox.Show(" Please input MCD and SCD within range(0,255)! ", "Error", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.None, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                return;
            }
            dataToSend[4] = System.Convert.ToByte(txbMcd.Text);
            dataToSend[5] = System.Convert.ToByte(txbScd.Text);			
			// Write requests carry the SCD with bit 7 set. Values below 0x80 get 0x80 added, e.g.
			// SCD 1 is sent as 0x81, while values already at 0x80 or above go unchanged.
			// MultiCmdRead sends the SCD as entered.
			if( dataToSend[5] < 0x80)
			{
				dataToSend[5] = System.Convert.ToByte(dataToSend[5] + 0x80);
			}
            // String text is copied as it is, whatever its length. Other data bytes are packed
            // most significant first, width picked by the length byte.
            // Example: Int 0x1234 gives 0x12, 0x34.
            if (cmbType.Text == "String")
            {
                // Each character is cast to one byte, so only its low 8 bits are sent.
                for (j = 0; j < txbData.TextLength; j++)
                {
                    dataToSend[6 + j] = (Byte)txbData.Text.ToCharArray()[j];
                }
            }
            else if (dataToSend[3] == 0x06)
            {
                // Long values and 4-field dates are packed here.
                dataToSend[6] = System.Convert.ToByte((data >> 24) & 0xff);/* huge endia*/
                dataToSend[7] = System.Convert.ToByte((data >> 16) & 0xff);
                dataToSend[8] = System.Convert.ToByte((data >> 8) & 0xff);
                dataToSend[9] = System.Convert.ToByte((data) & 0xff);
            }
            else if (dataToSend[3] == 0x05)
            {
                // 3Bytes values and 3-field times are packed here.
                dataToSend[6] = System.Convert.ToByte((data >> 16) & 0xff);/* huge endia*/
                dataToSend[7] = System.Convert.ToByte((data >> 8) & 0xff);
                dataToSend[8] = System.Convert.ToByte((data) & 0xff);
            }
            else if (dataToSend[3] == 0x04)
            {
                // UInt and Int are packed here. A negative Int sends its low two bytes in two's
                // complement, e.g. -2 gives 0xFF, 0xFE.
                dataToSend[6] = System.Convert.ToByte((data >> 8) & 0xff);/* huge endia*/
                dataToSend[7] = System.Convert.ToByte((data) & 0xff);
            }
            else if (dataToSend[3] == 0x03)
            {
                // UByte and IByte are packed here, e.g. IByte -1 is sent as 0xFF.
                dataToSend[6] = System.Convert.ToByte((data)&0xff);
            }

            // The CRC covers everything from byte 0 through the last data byte, dataToSend[3] + 4
            // bytes, and follows it low byte first. Example Int: length 4, CRC over bytes 0..7,
            // stored at bytes 8 and 9.
            dataToSend[dataToSend[3] + 4] = System.Convert.ToByte(CRC_DeltaCRC16(dataToSend, (byte)(dataToSend[3] + 4)) & 0x00FF);
            dataToSend[dataToSend[3] + 5] = System.Convert.ToByte((CRC_DeltaCRC16(dataToSend, (byte)(dataToSend[3] + 4)) >> 8) & 0x00FF);

            // The closing 0x03 comes right after the CRC; for an Int it is byte 10.
            dataToSend[dataToSend[3] + 6] = 0x03;

            // Four header bytes, the dataToSend[3] bytes, two CRC bytes and the closing byte give
            // length + 7. Example Int: 4 + 7 = 11.
            sendlength = System.Convert.ToUInt16(dataToSend[3] + 7);

            PrepareSendData(true, dataToSend, sendlength);
            
        }


    }
}
