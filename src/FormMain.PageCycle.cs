using System;
using System.Windows.Forms;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        private bool main_bTickBusy;

        /// <summary>
        /// CRC-16 with the reflected polynomial 0xA001 and initial value 0xFFFF over len bytes from
        /// start. Run over a frame together with its own two CRC bytes (low byte first) it gives 0.
        /// </summary>
        private ushort CRC_GenerateModbusCRC(byte[] data, int start, int len)
        {
            ushort u16Crc = 0xFFFF;

            for (int i = start; i < start + len; i++)
            {
                u16Crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    u16Crc = (ushort)(((u16Crc & 1) != 0) ? ((u16Crc >> 1) ^ 0xA001) : (u16Crc >> 1));
                }
            }
            return u16Crc;
        }

        /// <summary>
        /// The frame CRC of the framed protocol: the same CRC over bytes 0 to len-1.
        /// </summary>
        private ushort CRC_DeltaCRC16(byte[] data, int len)
        {
            return CRC_GenerateModbusCRC(data, 0, len);
        }

        /// <summary>
        /// Resets the paging and configuration state, as a page change does, and sets up every
        /// page's command lists and fields.
        /// </summary>
        private void Main_vInit()
        {
            main_u8CurrentIndex = 0;
            main_bSendSuccessFlag = false;
            main_u8TotalConfIndexNum = 0;
            main_u8TotalUpdateIndexNum = 0;
            main_bPageUpdateCycleFlag = false;
            main_bButtonClickedFlag = false;
            main_i32UpdateCycleCnt = 0;
            main_u32LoopCnt = 0;
            main_u8CurrentConfIndex = LENGTH_OF_COMMAND_LIST;
            main_u8CurrentUpdateListIndex = 0;
            main_eAccessType = AccessType.READ;
            main_i32ConfTryCounter = 0;
            main_i32CurrentConfIndexWriteValue = WRITE_NONE;

            mg_vMonitoringPageInit();
            mg_vInvSettingsPageInit();
            mg_vOpenLoopTestPageInit();
            mg_vInvInfoPageInit();
            mg_vStandAloneTestPageInit();
            mg_vGridConnTestPageInit();
            mg_vDiagnosisPageInit();
            mg_vDebugToolPageInit();
            mg_vModbusToolPageInit();
        }

        /// <summary>
        /// No access level is granted until the device grants one again.
        /// </summary>
        private void Cmd_vInit()
        {
            cmd_i32GetAccessLevel = CMD_PWD_ACCESS_LVL_CUSTOMER;
            cmd_bGetAccessSuccessFlag = false;
            cmd_u8AccessLevel = UINT8_NAK;
            cmd_u32TimeoutCnt = 0;
        }

        /// <summary>
        /// Sends one read of the current entry of the page's update list while no request is out.
        /// The list moves on only after a reply; main_bPageUpdateCycleFlag is raised at each wrap.
        /// </summary>
        private void Main_PageUpdateProcess()
        {
            if (main_u8TotalUpdateIndexNum == 0 || comm_bCmdSentFlag)
            {
                return;
            }

            if (main_bSendSuccessFlag)
            {
                main_bSendSuccessFlag = false;
                main_u8CurrentUpdateListIndex++;
            }

            if (main_u8CurrentUpdateListIndex >= main_u8TotalUpdateIndexNum)
            {
                main_u8CurrentUpdateListIndex = 0;
                main_bPageUpdateCycleFlag = true;
            }

            main_u8CurrentIndex = main_au8UpdateCmdList[main_u8CurrentUpdateListIndex];
            main_u32LoopCnt++;
            Comm_SendCmdInTable((e_COMMAND_INDEX_t)main_u8CurrentIndex, AccessType.READ, WRITE_NONE);
        }

        /// <summary>
        /// Writes the clicked command and reads it back, in turn, one request at a time. Stops
        /// writing once i32TryTimes writes have gone out.
        /// </summary>
        private void Main_PageConfigureSingleCmd(e_COMMAND_INDEX_t eIndex, int i32Value, int i32TryTimes)
        {
            if (eIndex >= e_COMMAND_INDEX_t.CMD_INDEX_NUM || comm_bCmdSentFlag)
            {
                return;
            }

            main_u8CurrentIndex = (byte)eIndex;
            if (main_eAccessType == AccessType.READ)
            {
                if (main_i32ConfTryCounter >= i32TryTimes)
                {
                    return;
                }
                main_i32ConfTryCounter++;
                main_eAccessType = AccessType.WRITE;
                main_bSendSuccessFlag = false;
                if (mg_asCommand[(byte)eIndex].eFormat == e_FORMAT_t.FORMAT_STRING)
                {
                    string sData = (eIndex == e_COMMAND_INDEX_t.INVERTER_SN_INDEX) ? mg_sCmdFromComm.sSn : mg_sCmdFromComm.sMaterialGroup;
                    Comm_SendStringCmdInTable(eIndex, AccessType.WRITE, sData.ToCharArray());
                }
                else
                {
                    Comm_SendCmdInTable(eIndex, AccessType.WRITE, i32Value);
                }
            }
            else
            {
                main_eAccessType = AccessType.READ;
                main_bSendSuccessFlag = false;
                Comm_SendCmdInTable(eIndex, AccessType.READ, WRITE_NONE);
            }
        }

        /// <summary>
        /// True once a write has gone out and the value read back from the device equals the one
        /// the click asked for.
        /// </summary>
        private bool Main_CmdConfiguredJudge(e_COMMAND_INDEX_t eIndex)
        {
            if (eIndex >= e_COMMAND_INDEX_t.CMD_INDEX_NUM || main_i32ConfTryCounter == 0
                || main_eAccessType != AccessType.READ || comm_bCmdSentFlag)
            {
                return false;
            }

            switch (eIndex)
            {
                case e_COMMAND_INDEX_t.INVERTER_SN_INDEX:
                    return mg_sInverterInfo.sSn == mg_sCmdFromComm.sSn;
                case e_COMMAND_INDEX_t.MATERIAL_GROUP_INDEX:
                    return mg_sInverterInfo.sMaterialGroup == mg_sCmdFromComm.sMaterialGroup;
                case e_COMMAND_INDEX_t.OPER_MODE_INDEX:
                    return mg_sInverterInfo.u16OperMode == mg_sCmdFromComm.u16OperMode;
                case e_COMMAND_INDEX_t.DEVICE_RUN_STOP:
                    return mg_sInverterInfo.u16RunStop == mg_sCmdFromComm.u16RunStop;
                case e_COMMAND_INDEX_t.INVERTER_TYPE_INDEX:
                    return mg_sInverterInfo.u16InvType == mg_sCmdFromComm.u16InvType;
                case e_COMMAND_INDEX_t.COUNTRY_CODE_INDEX:
                    return mg_sInverterInfo.u8CountryCode == mg_sCmdFromComm.u8CountryCode;
                case e_COMMAND_INDEX_t.COUNTRY_CODE_CMD_INDEX:
                    return mg_sInverterInfo.u8CountryCodeCmd == mg_sCmdFromComm.u8CountryCodeCmd;
                case e_COMMAND_INDEX_t.DC_PV1_CURR_REF_INDEX:
                    return mg_sInverterInfo.u16Pv1CurrRef == mg_sCmdFromComm.u16Pv1CurrRef;
                case e_COMMAND_INDEX_t.DC_PV2_CURR_REF_INDEX:
                    return mg_sInverterInfo.u16Pv2CurrRef == mg_sCmdFromComm.u16Pv2CurrRef;
                case e_COMMAND_INDEX_t.DC_PV3_CURR_REF_INDEX:
                    return mg_sInverterInfo.u16Pv3CurrRef == mg_sCmdFromComm.u16Pv3CurrRef;
                case e_COMMAND_INDEX_t.DC_PV4_CURR_REF_INDEX:
                    return mg_sInverterInfo.u16Pv4CurrRef == mg_sCmdFromComm.u16Pv4CurrRef;
                case e_COMMAND_INDEX_t.AC_VOLTAGE_REF_INDEX:
                    return mg_sInverterInfo.u16AcVoltRef == mg_sCmdFromComm.u16AcVoltRef;
                case e_COMMAND_INDEX_t.OPEN_LOOP_TEST_INDEX:
                    return mg_sInverterInfo.i32OpenLoopTestRegister == mg_sCmdFromComm.i32OpenLoopTestRegister;
                default:
                    return mg_asCommand[(byte)eIndex].i32ReceivedValue == main_i32CurrentConfIndexWriteValue;
            }
        }

        /// <summary>
        /// Each tick: the timeout monitor, the firmware update steps and, unless an update is in
        /// progress, the selected page's process.
        /// </summary>
        private void tmrPeriod_Tick(object sender, EventArgs e)
        {
            // A message box shown from a page keeps this tick open while later ticks arrive;
            // they wait for it instead of running the same step again.
            if (main_bTickBusy)
            {
                return;
            }
            main_bTickBusy = true;
            try
            {
                Comm_TimeoutMon();
                mg_vProgramUpdateProcess();
                if (FirmwareUpdate.btnProgram.Text != "Progress" && FirmwareUpdate.btnCycleProgram.Text != "CycleProgress" && debug_bPageUpdateEna)
                {
                    mg_vSelectedPageProcess();
                }
            }
            finally
            {
                main_bTickBusy = false;
            }
        }

        private void mg_vSelectedPageProcess()
        {
            TabPage tab = tabControl1.SelectedTab;
            if (tab == tabPageMon) mg_vMonitoringPageProcess();
            else if (tab == tabPageMonThre) mg_vMonitoringThresholdPageProcess();
            else if (tab == tabPageInvSet) mg_vInvSettingsPageProcess();
            else if (tab == tabPageOpenLoop) mg_vOpenLoopTestPageProcess();
            else if (tab == tabPageInvInfo) mg_vInvInfoPageProcess();
            else if (tab == tabPageDebug) mg_vDebugPageProcess();
            else if (tab == tabPageStandAlone) mg_vStandAloneTestPageProcess();
            else if (tab == tabPageGridConn) mg_vGridConnTestPageProcess();
            else if (tab == tabPageDiagnosis) mg_vDiagnosisPageProcess();
            else if (tab == tabPageDebugTool) mg_vDebugToolPageProcess();
            else if (tab == tabPageModbusTool) mg_vModbusToolPageProcess();
            else mg_vIdleProcess();
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            FirmwareUpdate.Show();
            FirmwareUpdate.Activate();
        }
    }
}
