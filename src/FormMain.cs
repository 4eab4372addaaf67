/*
 * Declares the state of the main window of a tool that talks to a device over a port or over BLE.
 * It holds constants for control bytes, Modbus function codes, SunSpec-style register addresses,
 * access levels, operating modes and NAK sentinels. It also holds counters and flags for the
 * command exchange, for firmware-image transfer and for the periodic refresh of each page, plus
 * per-page command lists and the Windows Forms controls. Fields with no initializer start at zero,
 * false or null. A few are set when the form object is built: the BLE init state and the
 * firmware-update step start idle, the program-data buffer holds ten zero bytes, and startTime
 * records the clock.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows.Forms;

using System.Runtime.InteropServices;
using System.Threading;


namespace MARIO_GUI
{
    public partial class FormMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Build identity: a version string and two byte codes. Being const, they are copied into
        /// each place that uses them at compile time, so code that reads them sees a new value only
        /// after it is rebuilt.
        /// </summary>
        const string MG_VERSION = "1.1.14";
        const byte MG_RELEASE_LEVEL = 3;
        const byte MG_INVERTER_TYPE = 1;

//************************************** Variables ***************************************
        private MG_S_COMMANDS_t[] mg_asCommand;
        private MG_S_INVERTER_t mg_sInverterInfo;
        private MG_S_CMD_t mg_sCmdFromComm;
        private MG_S_MEAS_t mg_sMeasValue;

        /// <summary>
        /// Link-exchange state. It covers whether a new command is pending, whether it went out,
        /// timeout counting, transmit enable and NAK receipt. All start false or zero, so the link
        /// begins with nothing pending and no timeout counted.
        /// </summary>
        private bool comm_bNewCmd;
        private bool comm_bCmdSentFlag;
        /// <summary>
        /// These uint counters are incremented in the default unchecked context, where they wrap
        /// from 4,294,967,295 back to 0 instead of throwing.
        /// </summary>
        private uint comm_u32TimeoutCnt;
        private uint comm_u32TimeoutCycleCnt;
        private bool comm_bTimeoutFlag;
        private bool comm_bTxEna;
        private bool comm_bNAKFlag;
        /// <summary>
        /// Receive length and the transmit and receive counters with their cycle counts are plain
        /// ints, so they can go negative if decremented past zero.
        /// </summary>
        private int comm_i32RxLength;
        private int comm_i32TxCounter;
        private int comm_i32TxCycleNum;
        private int comm_i32RxCounter;
        private int comm_i32RxCycleNum;
        /// <summary>
        /// Fixed barcode length of 45 characters. It sits beside mg_bBarcodeMatchFail, which starts
        /// false.
        /// </summary>
        private const int MARIO_BARCODE_LENGTH = 45;
        /// <summary>
        /// 0x7FFFFFFF is 2,147,483,647, the same as int.MaxValue and the same as INT32_NAK below. A
        /// value equal to one of them is therefore indistinguishable from the other.
        /// </summary>
        private const int INT32_MAX = 0x7FFFFFFF;
        private const int INT32_ZERO = 0;
        /// <summary>
        /// Both INT32_ZERO and WRITE_NONE are 0, so a comparison against either gives the same
        /// answer.
        /// </summary>
        private const int WRITE_NONE = 0;
        private bool mg_bBarcodeMatchFail;
        /// <summary>
        /// Starts at 0, which equals REPORT_HEX_FORMAT, so until it is assigned the report format
        /// reads as hex.
        /// </summary>
        private byte comm_u8ReportFormat;

        /// <summary>
        /// Access-request state. cmd_u8AccessLevel starts at 0, equal to
        /// CMD_PWD_ACCESS_LVL_CUSTOMER, and cmd_bGetAccessSuccessFlag starts false.
        /// </summary>
        private int cmd_i32GetAccessLevel;
        private bool cmd_bGetAccessSuccessFlag;
        private byte cmd_u8AccessLevel;
        private uint cmd_u32TimeoutCnt;

        /// <summary>
        /// Access levels run from 0 to 3 in the order customer, installation, custom country,
        /// production. A numeric comparison therefore ranks them in that same order.
        /// </summary>
        private const byte CMD_PWD_ACCESS_LVL_CUSTOMER = 0;
        private const byte CMD_PWD_ACCESS_LVL_INSTALLATION = 1;
        private const byte CMD_PWD_ACCESS_LVL_CUSTOM_COUNTRY = 2;
        private const byte CMD_PWD_ACCESS_LVL_PRODUCTION = 3;
        private const ushort CMD_INSTALLATION_PIN = 6532;

        /// <summary>
        /// Page-driving state for configuration and update passes. The index and count fields are
        /// bytes, so they hold 0 to 255 and wrap past 255 in unchecked arithmetic.
        /// </summary>
        private bool main_bSendSuccessFlag;
        private byte main_u8TotalConfIndexNum;
        private byte main_u8CurrentConfIndex;
        private int main_i32CurrentConfIndexWriteValue;
        private byte main_u8TotalUpdateIndexNum;
        private byte main_u8CurrentUpdateListIndex;
        private bool main_bPageUpdateCycleFlag;
        private int main_i32UpdateCycleCnt;
        private bool main_bButtonClickedFlag;
        /// <summary>
        /// An enum field with no initializer holds the enum's zero value, which need not be one of
        /// its named members.
        /// </summary>
        private AccessType main_eAccessType;
        private byte main_u8CurrentIndex;
        /// <summary>
        /// Retry counter for configuration attempts; DEFAULT_CONF_TRY_TIMES below is 10.
        /// </summary>
        private int main_i32ConfTryCounter;
        private uint main_u32LoopCnt;
        private bool main_bBLEProtocol;

        /// <summary>
        /// Two separate bytes that both start at zero until assigned.
        /// </summary>
        private byte mg_u8ConnectHandleLow;
        private byte mg_u8ConnectHandleHigh;

        // for init BLE
        private eInitBle_t mg_eInitBle = eInitBle_t.MG_INIT_BLE_IDLE;
        /// <summary>
        /// A Windows Forms Timer raises Tick on the UI thread, so its handler can update controls
        /// without Invoke. A long handler, however, stalls the window while it runs.
        /// </summary>
        private System.Windows.Forms.Timer InitBleTimer;

        /// <summary>
        /// These are the ASCII control codes ENQ (0x05), ACK (0x06) and NAK (0x15).
        /// </summary>
        private const byte ECB_ENQ = 0x05;
        private const byte ECB_ACK = 0x06;
        private const byte ECB_NAK = 0x15;
        /// <summary>
        /// Firmware-transfer timeout counters are ushort and wrap from 65,535 to 0 in unchecked
        /// arithmetic.
        /// </summary>
        ushort mg_u16ProgramTimeOutCnt = 0;
        /// <summary>
        /// The current update step starts at FW_UPDATE_STEP_IDLE.
        /// </summary>
        eFirmwareUpdateStep_t eFirmwareUpdateStep = eFirmwareUpdateStep_t.FW_UPDATE_STEP_IDLE;
        private uint mg_u32FirmwareDataIndex = 0;
        private uint mg_u32FirmwareDataLastIndex = 0;
        ushort mg_u16PacketTimeOutCnt = 0;
        /// <summary>
        /// Cast from 0, this holds the enum's zero value whether or not a member is named for it,
        /// so it need not equal FW_UPDATE_STEP_IDLE.
        /// </summary>
        eFirmwareUpdateStep_t eFirmwareUpdateLastStep = 0;
        byte mg_u8BootMcd = 0;
        /// <summary>
        /// This byte index is a separate field from mg_u8BufIndex further down, despite the
        /// near-identical name.
        /// </summary>
        byte mg_au8BufIndex = 0;
        bool mg_bProgram = false;
        ushort mg_u16McuIndex = 0;
        /// <summary>
        /// Fixed at 10 bytes, all zero at creation. Any index from 10 up throws
        /// IndexOutOfRangeException, and growing the buffer means changing this length.
        /// </summary>
        byte[] mg_au8ProgramData = new byte[10];
        /// <summary>
        /// Programming-state flags all start false, so no transfer is running or enabled when the
        /// form is created.
        /// </summary>
        bool mg_bProgramIsGoing = false;
        private bool mg_bProgramEnable = false;
        long u64TestCnt = 0;
        ushort mg_u16TestTimeOutCnt = 0;

        /// <summary>
        /// An enum field with no initializer, so it starts at the enum's zero value.
        /// </summary>
        private eProgramStatus_t mg_ProgramStatus;

        /// <summary>
        /// Block length, packet number and the block and bin flags start at zero or false for each
        /// new form instance.
        /// </summary>
        uint mg_u32BlockDataLength = 0;
        uint mg_u32PacketNumber = 0;
        bool mg_bBinProgram = false;
        bool mg_bBlockOver = false;
        /// <summary>
        /// Set after an update succeeds; in cycle mode the energy is read once 10 minutes have
        /// passed since startTime.
        /// </summary>
        bool bWaitTenMinutes = false;
        /// <summary>
        /// Timeout limits in seconds: 5 for the link and 1800 for a command. 1800 / 60 gives 30
        /// minutes.
        /// </summary>
        const uint COMM_TIMEOUT_SECONDS = 5;
        const uint CMD_TIMEOUT_SECONDS = 1800;
        uint mg_u32DelayCnt = 0;
        /// <summary>
        /// The field initializer runs when the form object is constructed, before the constructor
        /// body, so startTime holds local time at creation. It stays that way until reassigned.
        /// </summary>
        System.DateTime startTime = System.DateTime.Now;
        /// <summary>
        /// With no initializer, timeStamp starts at 0.
        /// </summary>
        long timeStamp;


        /// <summary>
        /// Per-LED counters for the transmit and receive indicators, one set each for period,
        /// on-width and behaviour step.
        /// </summary>
        private int led_i32TxPeriodNum;
        private int led_i32TxOnWidthNum;
        private int led_i32TxBehaviorCnt;
        private int led_i32RxPeriodNum;
        private int led_i32RxOnWidthNum;
        private int led_i32RxBehaviorCnt;

        // page update page info
        byte[] mg_au8MonitoringPageConfCmdList;
        /// <summary>
        /// Each page has a pair of lists, one for configuration and one for update. Both are null
        /// until built, and per the terminator rule above each must end with
        /// LENGTH_OF_COMMAND_LIST.
        /// </summary>
        byte[] mg_au8MonitoringPageUpdateCmdList;
        byte[] mg_au8OpenLoopTestPageConfCmdList;
        byte[] mg_au8OpenLoopTestPageUpdateCmdList;
        byte[] mg_au8StandAloneTestPageConfCmdList;
        byte[] mg_au8StandAloneTestPageUpdateCmdList;
        byte[] mg_au8GridConnTestPageConfCmdList;
        byte[] mg_au8GridConnTestPageUpdateCmdList;
        byte[] mg_au8DiagnosisPageConfCmdList;
        byte[] mg_au8DiagnosisPageUpdateCmdList;
        byte[] mg_au8DebugToolPageConfCmdList;
        byte[] mg_au8DebugToolPageUpdateCmdList;
        /// <summary>
        /// Count and progress of a multi-command write. Both start at 0.
        /// </summary>
        int mg_i32MultiCmdWriteNum;
        int mg_i32MultiCmdWriteCnt;
        /// <summary>
        /// The on-width constant, 2, is one tenth of the period constant, 20.
        /// </summary>
        const int LED_PERIOD_NUM = 20;
        const int LED_ON_WIDTH_NUM = 2;
        private bool mg_bDebugToolPageTxCycleFlag;
        /// <summary>
        /// Three ushort counters whose First/Sec/Third naming parallels the three command groups of
        /// the debug tool controls. Each wraps at 65,535.
        /// </summary>
        ushort mg_u16FirstReceivedCnt;
        ushort mg_u16SecReceivedCnt;
        ushort mg_u16ThirdReceivedCnt;
        ushort mg_u16TimerStart;
        /// <summary>
        /// Same configuration/update list pair as the other pages; null until built.
        /// </summary>
        byte[] mg_au8ModbusToolPageConfCmdList;
        byte[] mg_au8ModbusToolPageUpdateCmdList;
        
        /// <summary>
        /// Operating modes 0 to 7 are consecutive ushort values. INVALID_MODE is 255, well outside
        /// that run.
        /// </summary>
        private const ushort OPEN_LOOP_MODE = 0;
        private const ushort AC_CURR_MODE = 1;
        private const ushort BULK_VOLT_MODE = 2;
        private const ushort DC_CURR_MODE = 3;
        private const ushort DC_VOLT_MODE = 4;
        private const ushort MPPT_MODE = 5;
        private const ushort STAND_ALONE_MODE = 6;
        private const ushort ATS_MODE = 7;
        private const ushort INVALID_MODE = 255;

        /// <summary>
        /// Stop is 0 and run is 1.
        /// </summary>
        private const ushort DEVICE_STOP = 0;
        private const ushort DEVICE_RUN = 1;
        /// <summary>
        /// Open-loop codes are 6666, 7777 and 8888, and disable is 4444.
        /// BOOST_INV_OPEN_LOOP_TEST_ENABLE and OPEN_LOOP_TEST_ENABLE share 8888, so they cannot
        /// both be case labels in one switch (duplicate case value), and a match on one is a match
        /// on the other.
        /// </summary>
        private const ushort BOOST_OPEN_LOOP_TEST_ENABLE = 6666;
        private const ushort INV_OPEN_LOOP_TEST_ENABLE = 7777;
        private const ushort BOOST_INV_OPEN_LOOP_TEST_ENABLE = 8888;
        private const ushort OPEN_LOOP_TEST_ENABLE = 8888;
        private const ushort OPEN_LOOP_TEST_DISABLE = 4444;

        /// <summary>
        /// Fixed status and message texts shown to the user. Being const, each text is copied into
        /// the places that use it at compile time.
        /// </summary>
        private const string STRING_STATUS_UPDATING = "STATUS: Updating";
        private const string STRING_STATUS_OUT_OF_DATE = "STATUS: Out Of Date";
        private const string STRING_COMM_TIME_OUT = "Communication Timeout.";
        private const string STRING_WAITING_FOR_CONFIGURATION_COMPLETE = "Waiting for configuration complete.";
        private const string STRING_CONF_TIME_OUT = "Configuration Timeout.";
        private const string STRING_RUN = "RUN";
        private const string STRING_START = "START";
        private const string STRING_STOP = "STOP";
        private const string STRING_NULL = "";
        private const string STRING_NAK = "NAK";
        /// <summary>
        /// NAK sentinels sit at the top of each type's range: byte 255, ushort 65,535, uint
        /// 4,294,967,295 and ulong with all bits set. INT16_NAK is 32,767, short.MaxValue, but is
        /// typed int.
        /// </summary>
        private const byte UINT8_NAK = 0xFF;
        private const ulong UINT64_NAK = 0xFFFFFFFFFFFFFFFF;
        private const uint UINT32_NAK = 0xFFFFFFFF;
        private const ushort UINT16_NAK = 0xFFFF;
        private const int INT16_NAK = 0x7FFF;
        private const int INT32_NAK = 0x7FFFFFFF;

        /// <summary>
        /// Grid type codes are byte values that are not consecutive (0, 15, 17, 25, 27, 60), so
        /// they cannot be used as array indexes or looped over as a range.
        /// </summary>
        private const byte GRID_220V_50HZ = 0;
        private const byte GRID_208V_60HZ = 15;
        private const byte GRID_240V_60HZ = 17;
        private const byte GRID_208V_60HZ_1547A = 25;
        private const byte GRID_240V_60HZ_1547A = 27;
        private const byte GRID_230V_50HZ = 60;

        /// <summary>
        /// Period values 20, 50 and 500, with the BLE one, 100, lying between medium and large.
        /// </summary>
        private const int TIMER_PERIOD_SMALL = 20;
        private const int TIMER_PERIOD_MEDIUM = 50;
        private const int TIMER_PERIOD_LARGE = 500;
        private const int TIMER_PERIOD_BLE = 100;
        /// <summary>
        /// Ten attempts, the default try count for configuration.
        /// </summary>
        const int DEFAULT_CONF_TRY_TIMES = 10;
        /// <summary>
        /// Every command list ends with this terminator, one past the last command index.
        /// </summary>
        private const byte LENGTH_OF_COMMAND_LIST = (byte)e_COMMAND_INDEX_t.CMD_INDEX_NUM;
        /// <summary>
        /// Same value as LENGTH_OF_COMMAND_LIST. Both cast CMD_INDEX_NUM to byte in a constant
        /// expression, which is checked at compile time, so the command enum must stay at 255
        /// entries or fewer or this line stops compiling.
        /// </summary>
        private const byte MARIO_MESSAGE_TYPE_HEADER = (byte)e_COMMAND_INDEX_t.CMD_INDEX_NUM;

        /// <summary>
        /// Report formats: hex is 0 and dec is 1.
        /// </summary>
        const byte REPORT_HEX_FORMAT = 0;
        const byte REPORT_DEC_FORMAT = 1;

        const byte FORMAT_LENGTH_DATE = 4;
        const byte FORMAT_LENGTH_TIME = 3;

        /// <summary>
        /// SUNSPEC_BASE_ADDRESS, 39999, is one below SUNSPEC_BASE_ADDRESS_1, 40000.
        /// SUNSPEC_LENGTH_CM, 69, is exactly the gap from 40000 to SUNSPEC_BASE_ADDRESS_101
        /// (40069). Adding SUNSPEC_LENGTH_I101 gives 40069 + 52 = 40121. CURTAILMENT_BASE_ADDRESS
        /// is 64256, which is 0xFB00.
        /// </summary>
        private const ushort SUNSPEC_BASE_ADDRESS = 39999;
        private const ushort CURTAILMENT_BASE_ADDRESS = 64256;
        private const ushort SUNSPEC_LENGTH_CM = 69;
        private const ushort SUNSPEC_LENGTH_I101 = 52;

        private const ushort SUNSPEC_BASE_ADDRESS_1 = 40000;
        private const ushort SUNSPEC_BASE_ADDRESS_101 = 40069;
        /// <summary>
        /// The addresses rise in order, but the gaps vary: 40500 to 40528 is 28, 40528 to 40560 is
        /// 32, 40560 to 40606 is 46, and then 26, 26 and 42. Every value stays within ushort's
        /// 65,535.
        /// </summary>
        private const ushort SUNSPEC_BASE_ADDRESS_120 = 40500;
        private const ushort SUNSPEC_BASE_ADDRESS_121 = 40528;
        private const ushort SUNSPEC_BASE_ADDRESS_122 = 40560;
        private const ushort SUNSPEC_BASE_ADDRESS_123 = 40606;
        private const ushort SUNSPEC_BASE_ADDRESS_124 = 40632;
        private const ushort SUNSPEC_BASE_ADDRESS_125 = 40658;
        private const ushort SUNSPEC_BASE_ADDRESS_126 = 40700;
        /// <summary>
        /// From here the spacing widens. 41100 to 41200 is 100, and 41200 to 42400 goes up in steps
        /// of 400. 42400 to 43200 is 800 with no 133 entry between, and 44000 to 45200 is 1200.
        /// </summary>
        private const ushort SUNSPEC_BASE_ADDRESS_128 = 41100;
        private const ushort SUNSPEC_BASE_ADDRESS_129 = 41200;
        private const ushort SUNSPEC_BASE_ADDRESS_130 = 41600;
        private const ushort SUNSPEC_BASE_ADDRESS_131 = 42000;
        private const ushort SUNSPEC_BASE_ADDRESS_132 = 42400;
        private const ushort SUNSPEC_BASE_ADDRESS_134 = 43200;
        private const ushort SUNSPEC_BASE_ADDRESS_135 = 43600;
        private const ushort SUNSPEC_BASE_ADDRESS_136 = 44000;
        private const ushort SUNSPEC_BASE_ADDRESS_160 = 45200;
        /// <summary>
        /// Vendor registers start at address 0.
        /// </summary>
        private const ushort VENDOR_BASE_ADDRESS = 0;

        /// <summary>
        /// In Modbus, 3 reads holding registers, 6 writes a single register and 16 writes multiple
        /// registers. An exception reply sets the top bit of the function code, so 0x83 is 0x80 | 3
        /// and 0x86 is 0x80 | 6. The value 66 (0x42) is none of these read/write codes.
        /// </summary>
        private const ushort MODBUS_FC_READ_HOLD_REGS = 3;
        private const ushort MODBUS_FC_ERR_READ_HOLD_REGS = 0x83;
        private const ushort MODBUS_FC_WRITE_SINGLE_REG = 6;
        private const ushort MODBUS_FC_ERR_WRITE_SINGLE_REG = 0x86;
        private const ushort MODBUS_FC_WRITE_MULTI_REGS = 16;
        private const ushort MODBUS_FC_BIN_UPDATE_REGS = 66;

        /// <summary>
        /// Write enable starts false and the SunSpec offset starts at 0.
        /// </summary>
        private bool mg_bWriteEnable;
        private ushort mg_u16SunSpecOffset;

        /// <summary>
        /// BLE status byte codes, 4 and 14.
        /// </summary>
        private const byte BLE_STAT_FW_UPDATE_RESTART = 4;
        private const byte BLE_STAT_FW_UPDATE_FAIL_CONFLICT = 14;

        /// <summary>
        /// Error count for setting monitoring thresholds, starting at 0, plus an enable flag that
        /// starts false.
        /// </summary>
        private uint mg_u32MonThreSetErrCnt = 0;
        bool bUpdateMonThresholdEna;

        // page update page info
        byte[] mg_au8InvSettingsPageConfCmdList;
        /// <summary>
        /// The settings-page and info-page lists follow the same configuration/update pair pattern
        /// as the earlier pages and are null until built.
        /// </summary>
        byte[] mg_au8InvSettingsPageUpdateCmdList;
        byte[] mg_au8InvInfoPageConfCmdList;
        byte[] mg_au8InvInfoPageUpdateCmdList;

        /// <summary>
        /// Both debug flags start false.
        /// </summary>
        bool debug_bPasswordCheck;
        bool debug_bAccessLevelDispEna;

        /// <summary>
        /// mg_u8BufIndex is a byte, a separate field from mg_au8BufIndex despite the similar name.
        /// </summary>
        uint mg_u32ReceivedCount = 0;
        byte mg_u8BufIndex = 0;
        Message myMessage;

        /// <summary>
        /// Image sizes: 102400 = 100 × 1024 (100 KiB), and 458752 = 448 × 1024 (448 KiB).
        /// </summary>
        private const uint IMAGE_SIZE_RESU10H_D2D = 102400;
        private const uint IMAGE_SIZE_RESU10H_BMS = 458752;

//*************************************** END Variables **********************************

        #region Controls
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Port choice, scan and open controls. The baud-rate combo, cmbBaudRate, is declared
        /// further down.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbPort;
        private System.Windows.Forms.Button btnScan;
        private System.Windows.Forms.Button btnOpen;
        /// <summary>
        /// tmrPeriod is also a Windows Forms Timer, so its Tick runs on the UI thread and cannot
        /// overlap with button or other UI event handlers.
        /// </summary>
        private System.Windows.Forms.Timer tmrPeriod;
        private System.Windows.Forms.PictureBox picMario;
        private System.Windows.Forms.PictureBox picDelta;
        private System.Windows.Forms.TabPage tabPageInvSet;
        private System.Windows.Forms.TabPage tabPageMonThre;
        private System.Windows.Forms.TabPage tabPageMon;
        private System.Windows.Forms.GroupBox groupAcPara;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox txtBoxAcPowF;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.TextBox txtBoxAcCurr;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.TextBox txtBoxAcVolt;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.TextBox txtBoxAcFreq;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.TextBox txtBoxAcEnergy;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox txtBoxAcRePower;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TextBox txtBoxAcPower;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.GroupBox groupDcPara;
        private System.Windows.Forms.TextBox txtBoxPv3Curr;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox txtBoxPv3Volt;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox txtBoxPv2Curr;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtBoxPv2Volt;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox txtBoxPv1Curr;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtBoxPv1Volt;
        private System.Windows.Forms.Label labelPv1VoltUnit;
        private System.Windows.Forms.Label labelPv1Volt;
        /// <summary>
        /// The tab control holds the monitoring, threshold, settings, open-loop, info, debug,
        /// stand-alone, grid-connection, diagnosis, debug-tool and Modbus-tool pages. Most of these
        /// pages have a command-list pair declared above.
        /// </summary>
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.GroupBox groupTemp;
        private System.Windows.Forms.TextBox txtBoxTempFilterBoardNtc1;
        private System.Windows.Forms.Label label43;
        private System.Windows.Forms.TextBox txtBoxTempFilterBoardNtc2;
        private System.Windows.Forms.Label label44;
        private System.Windows.Forms.Label label45;
        private System.Windows.Forms.TextBox txtBoxRiso;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.TextBox txtBoxBusVolt;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.Label label33;
        private System.Windows.Forms.TextBox txtBoxSn;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.TextBox txtBoxOpMode;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.TextBox txtBoxOpStatus;
        private System.Windows.Forms.Label label40;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label labNormOper;
        private System.Windows.Forms.Label labAlarmOrWarn;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.ListBox InvSettingList;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.GroupBox groupBox9;
        private System.Windows.Forms.Label label52;
        /// <summary>
        /// Threshold boxes mirror the measured-value boxes of the monitoring page name for name:
        /// for example txtBoxPv1Volt has txtBoxThrePv1Volt. Most monitored values also have an led
        /// radio button.
        /// </summary>
        private System.Windows.Forms.TextBox txtBoxThreFiltBoardNtc1;
        private System.Windows.Forms.Label label57;
        private System.Windows.Forms.TextBox txtBoxThreFiltBoardNtc2;
        private System.Windows.Forms.Label label58;
        private System.Windows.Forms.Label label59;
        private System.Windows.Forms.GroupBox groupBox10;
        private System.Windows.Forms.Label label60;
        private System.Windows.Forms.TextBox txtBoxThreAcPowF;
        private System.Windows.Forms.Label label61;
        private System.Windows.Forms.TextBox txtBoxThreAcCurr;
        private System.Windows.Forms.Label label62;
        private System.Windows.Forms.Label label63;
        private System.Windows.Forms.TextBox txtBoxThreAcVolt;
        private System.Windows.Forms.Label label64;
        private System.Windows.Forms.Label label65;
        private System.Windows.Forms.TextBox txtBoxThreAcFreq;
        private System.Windows.Forms.Label label66;
        private System.Windows.Forms.Label label67;
        private System.Windows.Forms.TextBox txtBoxThreAcEnergy;
        private System.Windows.Forms.Label label68;
        private System.Windows.Forms.TextBox txtBoxThreAcRePower;
        private System.Windows.Forms.Label label69;
        private System.Windows.Forms.Label label70;
        private System.Windows.Forms.TextBox txtBoxThreAcPower;
        private System.Windows.Forms.Label label71;
        private System.Windows.Forms.Label label72;
        private System.Windows.Forms.GroupBox groupBox11;
        private System.Windows.Forms.TextBox txtBoxThreRiso;
        private System.Windows.Forms.Label label73;
        private System.Windows.Forms.Label label74;
        private System.Windows.Forms.TextBox txtBoxThreBusVolt;
        private System.Windows.Forms.Label label75;
        private System.Windows.Forms.Label label76;
        private System.Windows.Forms.TextBox txtBoxThrePv3Curr;
        private System.Windows.Forms.Label label77;
        private System.Windows.Forms.Label label78;
        private System.Windows.Forms.TextBox txtBoxThrePv3Volt;
        private System.Windows.Forms.Label label79;
        private System.Windows.Forms.Label label80;
        private System.Windows.Forms.TextBox txtBoxThrePv2Curr;
        private System.Windows.Forms.Label label81;
        private System.Windows.Forms.Label label82;
        private System.Windows.Forms.TextBox txtBoxThrePv2Volt;
        private System.Windows.Forms.Label label83;
        private System.Windows.Forms.Label label84;
        private System.Windows.Forms.TextBox txtBoxThrePv1Curr;
        private System.Windows.Forms.Label label85;
        private System.Windows.Forms.Label label86;
        private System.Windows.Forms.TextBox txtBoxThrePv1Volt;
        private System.Windows.Forms.Label label87;
        private System.Windows.Forms.Label label88;
        private System.Windows.Forms.GroupBox groupBoxItemSel;
        private System.Windows.Forms.Button btnInvSetPageSave;
        private System.Windows.Forms.GroupBox groupBoxParaSet;
        private System.Windows.Forms.Button button26;
        private System.Windows.Forms.Label labelParaSetList;
        private System.Windows.Forms.ComboBox comboBoxItemSel;
        private System.Windows.Forms.Label labelItemSel;
        private System.Windows.Forms.Button btnItemSelSet;
        private System.Windows.Forms.Label labelParaSetValue;
        private System.Windows.Forms.Button btnParaSet;
        private System.Windows.Forms.ComboBox comboBoxParaSet;
        private System.Windows.Forms.TextBox txtBoxParaSetValue;
        private System.Windows.Forms.Label labelParaSetUnit;
        private System.Windows.Forms.TabPage tabPageOpenLoop;
        private System.Windows.Forms.TabPage tabPageInvInfo;
        private System.Windows.Forms.Label labelInfoMain;
        private System.Windows.Forms.GroupBox groupPv1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button btnMonThreSetEna;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox12;
        private System.Windows.Forms.GroupBox groupBox13;
        private System.Windows.Forms.Label labelInfoAux;
        private System.Windows.Forms.TabPage tabPageDebug;
        private System.Windows.Forms.TextBox txtBoxDebugUser;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtBoxDebugPassword;
        private System.Windows.Forms.ComboBox comboBoxDebugItemSel;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.Button btnDebugSet;
        private System.Windows.Forms.Label label35;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.GroupBox groupBox14;
        /// <summary>
        /// Indicator lights are RadioButtons. Radio buttons that share a container and have
        /// AutoCheck on uncheck each other, so checking one light can clear a sibling unless
        /// AutoCheck is off or they sit in separate containers.
        /// </summary>
        private System.Windows.Forms.RadioButton ledFilterBoardNtc1;
        private System.Windows.Forms.RadioButton ledFilterBoardNtc2;
        private System.Windows.Forms.RadioButton ledPv1Curr;
        private System.Windows.Forms.RadioButton ledPv1Volt;
        private System.Windows.Forms.RadioButton ledRiso;
        private System.Windows.Forms.RadioButton ledBusVolt;
        private System.Windows.Forms.RadioButton ledPv3Curr;
        private System.Windows.Forms.RadioButton ledPv3Volt;
        private System.Windows.Forms.RadioButton ledPv2Curr;
        private System.Windows.Forms.RadioButton ledPv2Volt;
        private System.Windows.Forms.RadioButton ledAcPowF;
        private System.Windows.Forms.RadioButton ledAcCurr;
        private System.Windows.Forms.RadioButton ledAcVolt;
        private System.Windows.Forms.RadioButton ledAcFreq;
        private System.Windows.Forms.RadioButton ledAcEnergy;
        private System.Windows.Forms.RadioButton ledAcRePower;
        private System.Windows.Forms.RadioButton ledAcPower;
        private System.Windows.Forms.RadioButton ledNormOper;
        /// <summary>
        /// Transmit and receive lights, alongside the led_ counters and the LED period and on-width
        /// constants above.
        /// </summary>
        private System.Windows.Forms.RadioButton ledCommTx;
        private System.Windows.Forms.RadioButton ledAlarmOrWarn;
        private System.Windows.Forms.RadioButton ledCommRx;
        private System.Windows.Forms.Button btnOpenLoopTestDisable;
        private System.Windows.Forms.Button btnOpenLoopTestEna;
        private System.Windows.Forms.GroupBox groupBox15;
        private System.Windows.Forms.GroupBox groupBox16;
        private System.Windows.Forms.Label labelOpenLoopTestPageInfo;
        private System.Windows.Forms.Button btnDeviceRun;
        private System.Windows.Forms.GroupBox groupBox17;
        private System.Windows.Forms.ComboBox comboBoxOpenLoopTestItemSel;
        private System.Windows.Forms.GroupBox groupBox18;
        private System.Windows.Forms.GroupBox groupBox19;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.Label label54;
        private System.Windows.Forms.Label label53;
        private System.Windows.Forms.TextBox txtBoxOpenLoopPagePv1Volt;
        private System.Windows.Forms.TextBox txtBoxOpenLoopPagePv3Volt;
        private System.Windows.Forms.Label label49;
        private System.Windows.Forms.Label label48;
        private System.Windows.Forms.Label label39;
        private System.Windows.Forms.TextBox txtBoxOpenLoopPagePv2Volt;
        private System.Windows.Forms.TabPage tabPageStandAlone;
        private System.Windows.Forms.Label labelOpenLoopTestMonStatus;
        private System.Windows.Forms.TabPage tabPageGridConn;
        private System.Windows.Forms.GroupBox groupBox22;
        private System.Windows.Forms.Button btnStandAlonePageAcVoltRefSet1;
        private System.Windows.Forms.TextBox txtBoxStandAlonePageAcVoltRef1;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.GroupBox groupBox26;
        private System.Windows.Forms.Label label89;
        private System.Windows.Forms.ComboBox comboBoxStandAlonePageInvType;
        private System.Windows.Forms.Button btnStandAlonePageInvTypeSet;
        private System.Windows.Forms.TextBox txtBoxStandAlonePageReceivedType;
        private System.Windows.Forms.Label label55;
        private System.Windows.Forms.GroupBox groupBox25;
        private System.Windows.Forms.Button btnStandAlonePageModeSet;
        private System.Windows.Forms.TextBox txtBoxStandAlonePageOperMode;
        private System.Windows.Forms.Label label51;
        private System.Windows.Forms.GroupBox groupBox23;
        private System.Windows.Forms.Button btnStandAlonePageRunStopSet1;
        private System.Windows.Forms.TextBox txtBoxStandAlonePageRunStop1;
        private System.Windows.Forms.Label label42;
        private System.Windows.Forms.GroupBox groupBox24;
        private System.Windows.Forms.GroupBox groupBox27;
        private System.Windows.Forms.Label labelStandAlonePageInfo;
        private System.Windows.Forms.GroupBox groupBox28;
        private System.Windows.Forms.Label labelStandAloneTestMonStatus;
        private System.Windows.Forms.Label label92;
        private System.Windows.Forms.Label label93;
        private System.Windows.Forms.Label label94;
        private System.Windows.Forms.TextBox txtBoxStandAlonePagePv1Volt;
        private System.Windows.Forms.TextBox txtBoxStandAlonePagePv3Volt;
        private System.Windows.Forms.Label label95;
        private System.Windows.Forms.Label label96;
        private System.Windows.Forms.Label label97;
        private System.Windows.Forms.TextBox txtBoxStandAlonePagePv2Volt;
        private System.Windows.Forms.Label label98;
        private System.Windows.Forms.TextBox txtBoxInvBriefAcPow;
        private System.Windows.Forms.GroupBox groupBox30;
        private System.Windows.Forms.Label labelGridConnPageInfo;
        private System.Windows.Forms.GroupBox groupBox31;
        private System.Windows.Forms.Label labelGridConnTestMonStatus;
        private System.Windows.Forms.Label label101;
        private System.Windows.Forms.Label label102;
        private System.Windows.Forms.Label label103;
        private System.Windows.Forms.TextBox txtBoxGridConnPagePv1Volt;
        private System.Windows.Forms.TextBox txtBoxGridConnPagePv3Volt;
        private System.Windows.Forms.Label label104;
        private System.Windows.Forms.Label label105;
        private System.Windows.Forms.Label label106;
        private System.Windows.Forms.TextBox txtBoxGridConnPagePv2Volt;
        private System.Windows.Forms.GroupBox groupBox35;
        private System.Windows.Forms.GroupBox groupBox32;
        private System.Windows.Forms.Button btnGridConnPageRunStopSet;
        private System.Windows.Forms.TextBox txtBoxGridConnPageRunStop;
        private System.Windows.Forms.Label label107;
        private System.Windows.Forms.GroupBox groupBox29;
        private System.Windows.Forms.ComboBox comboBoxGridConnPageOperModeSel;
        private System.Windows.Forms.Button btnGridConnPageModeSet;
        private System.Windows.Forms.TextBox txtBoxGridConnPageOperMode;
        private System.Windows.Forms.Label label91;
        private System.Windows.Forms.GroupBox groupBox33;
        private System.Windows.Forms.TextBox txtBoxGridConnPageDcCurrRef1Received;
        private System.Windows.Forms.Label label109;
        private System.Windows.Forms.TextBox txtBoxGridConnPageDcCurrRef1Expected;
        private System.Windows.Forms.Label label108;
        private System.Windows.Forms.GroupBox groupBox34;
        private System.Windows.Forms.Button btnGridConnPageCtlSet1;
        private System.Windows.Forms.GroupBox groupBox37;
        private System.Windows.Forms.TextBox txtBoxGridConnPageDcCurrRef3Expected;
        private System.Windows.Forms.Label label112;
        private System.Windows.Forms.Label label113;
        private System.Windows.Forms.TextBox txtBoxGridConnPageDcCurrRef3Received;
        private System.Windows.Forms.GroupBox groupBox36;
        private System.Windows.Forms.TextBox txtBoxGridConnPageDcCurrRef2Expected;
        private System.Windows.Forms.Label label110;
        private System.Windows.Forms.Label label111;
        private System.Windows.Forms.TextBox txtBoxGridConnPageDcCurrRef2Received;
        private System.Windows.Forms.GroupBox groupBox38;
        private System.Windows.Forms.Label label50;
        private System.Windows.Forms.ComboBox comboBoxGridConnPageInvType;
        private System.Windows.Forms.Button btnGridConnPageInvTypeSet;
        private System.Windows.Forms.TextBox txtBoxGridConnPageReceivedType;
        private System.Windows.Forms.Label label99;
        private System.Windows.Forms.Button btnGridConnPageCtlSet2;
        private System.Windows.Forms.Button btnGridConnPageCtlSet3;
        private System.Windows.Forms.TabPage tabPageDiagnosis;
        private System.Windows.Forms.RadioButton ledSysBoardNtc;
        private System.Windows.Forms.TextBox txtBoxTempSysBoardNtc;
        private System.Windows.Forms.Label label117;
        private System.Windows.Forms.Label label118;
        private System.Windows.Forms.RadioButton ledHeatsinkNtc2;
        private System.Windows.Forms.TextBox txtBoxTempHeatsinkNtc2;
        private System.Windows.Forms.Label label115;
        private System.Windows.Forms.Label label116;
        private System.Windows.Forms.RadioButton ledHeatsinkNtc1;
        private System.Windows.Forms.TextBox txtBoxTempHeatsinkNtc1;
        private System.Windows.Forms.Label label100;
        private System.Windows.Forms.Label label114;
        private System.Windows.Forms.GroupBox groupBox39;
        private System.Windows.Forms.GroupBox groupBox40;
        private System.Windows.Forms.TextBox txtBoxThreSysBoardNtc;
        private System.Windows.Forms.Label label123;
        private System.Windows.Forms.Label label124;
        private System.Windows.Forms.Label label119;
        private System.Windows.Forms.TextBox txtBoxThreHeatsinkNtc1;
        private System.Windows.Forms.Label label120;
        private System.Windows.Forms.TextBox txtBoxThreHeatsinkNtc2;
        private System.Windows.Forms.Label label121;
        private System.Windows.Forms.Label label122;
        private System.Windows.Forms.GroupBox groupBox41;
        private System.Windows.Forms.GroupBox groupBox42;
        private System.Windows.Forms.TextBox txtBoxDiagnosisPageErrData1;
        private System.Windows.Forms.TextBox txtBoxDiagnosisPageErrList1;
        private System.Windows.Forms.Label label126;
        private System.Windows.Forms.Label label125;
        private System.Windows.Forms.GroupBox grpBoxtxtBoxDiagnosisPageErrStatus1;
        private System.Windows.Forms.GroupBox grpBoxtxtBoxDiagnosisPageErrStatus2;
        private System.Windows.Forms.Label label127;
        private System.Windows.Forms.Label label128;
        private System.Windows.Forms.TextBox txtBoxDiagnosisPageErrData2;
        /// <summary>
        /// Check boxes and lights for the diagnosis page's power, safety and last power error
        /// states.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxDiagnosisPagePowErrLast;
        private System.Windows.Forms.CheckBox checkBoxDiagnosisPageSafErr;
        private System.Windows.Forms.CheckBox checkBoxDiagnosisPagePowErr;
        private System.Windows.Forms.GroupBox groupBox43;
        private System.Windows.Forms.TextBox txtBoxDiagnosisPageErrList2;
        private System.Windows.Forms.GroupBox groupBox44;
        private System.Windows.Forms.Label label130;
        private System.Windows.Forms.Label label129;
        private System.Windows.Forms.Label label131;
        private System.Windows.Forms.Label label132;
        private System.Windows.Forms.GroupBox groupBox45;
        private System.Windows.Forms.Label label135;
        private System.Windows.Forms.RadioButton ledDiagnosisPagePowErrLast;
        private System.Windows.Forms.Label label134;
        private System.Windows.Forms.RadioButton ledDiagnosisPageSafErr;
        private System.Windows.Forms.Label label133;
        private System.Windows.Forms.RadioButton ledDiagnosisPagePowErr;
        private System.Windows.Forms.GroupBox groupBox47;
        private System.Windows.Forms.Button btnOpenLoopPageModeSet;
        private System.Windows.Forms.TextBox txtBoxOpenLoopPageOperMode;
        private System.Windows.Forms.Label label138;
        private System.Windows.Forms.GroupBox groupBox46;
        private System.Windows.Forms.Label label136;
        private System.Windows.Forms.ComboBox comboBoxOpenLoopPageInvType;
        private System.Windows.Forms.Button btnOpenLoopPageInvTypeSet;
        private System.Windows.Forms.TextBox txtBoxOpenLoopPageReceivedType;
        private System.Windows.Forms.Label label137;
        private System.Windows.Forms.Label labelMonitoringStatus;
        private System.Windows.Forms.Button btnGridTypeCn;
        private System.Windows.Forms.GroupBox grpSwitch;
        private System.Windows.Forms.Button btnDeviceStop;
        private System.Windows.Forms.GroupBox groupBox49;
        private System.Windows.Forms.GroupBox groupBox50;
        private System.Windows.Forms.Button btnGridTypeUs240;
        private System.Windows.Forms.Button btnGridTypeUs208;
        private System.Windows.Forms.GroupBox groupBox52;
        private System.Windows.Forms.TextBox txtBoxInvInfoPageSafVers;
        private System.Windows.Forms.Label label142;
        private System.Windows.Forms.TextBox txtBoxInvInfoPagePowVers;
        private System.Windows.Forms.Label label143;
        private System.Windows.Forms.TextBox txtBoxInvInfoPageSysVers;
        private System.Windows.Forms.Label label144;
        private System.Windows.Forms.GroupBox groupBox51;
        private System.Windows.Forms.TextBox txbInvInfoPagePwrHwVers;
        private System.Windows.Forms.Label label141;
        private System.Windows.Forms.TextBox txbInvInfoPageFiltHwVers;
        private System.Windows.Forms.Label label139;
        private System.Windows.Forms.TextBox txbInvInfoPageSysHwVers;
        private System.Windows.Forms.Label label140;
        private System.Windows.Forms.GroupBox grpDebugPageEnaCtrl;
        /// <summary>
        /// Two buttons, one for enable and one for disable, in the debug-page enable group.
        /// </summary>
        private System.Windows.Forms.Button btnDebugPageEnaCtrlEnable;
        private System.Windows.Forms.Button btnDebugPageEnaCtrlDisable;
        private System.Windows.Forms.TabPage tabPageDebugTool;
        /// <summary>
        /// The debug tool page has three command groups, First, Sec and Third. Each has Mcd and Scd
        /// boxes, read and write radio buttons, a type combo, a signed check box, and data and
        /// result boxes. These are public fields, so code outside this class can read and change
        /// them directly.
        /// </summary>
        private System.Windows.Forms.GroupBox grpBoxFirstCmd;
        public System.Windows.Forms.TextBox txbFirstResult;
        private System.Windows.Forms.GroupBox groupBox61;
        public System.Windows.Forms.TextBox txbFirstData;
        public System.Windows.Forms.ComboBox cmbFirstType;
        public System.Windows.Forms.CheckBox chbFirstSigned;
        public System.Windows.Forms.RadioButton radFirstWrite;
        public System.Windows.Forms.RadioButton radFirstRead;
        public System.Windows.Forms.TextBox txbFirstScd;
        public System.Windows.Forms.TextBox txbFirstMcd;
        private System.Windows.Forms.Label label149;
        private System.Windows.Forms.Label label150;
        private System.Windows.Forms.GroupBox groupBox57;
        public System.Windows.Forms.CheckBox chbThirdEn;
        public System.Windows.Forms.CheckBox chbSecEn;
        public System.Windows.Forms.CheckBox chbFirstEn;
        /// <summary>
        /// Shared debug-tool controls: interval choice, start and clear buttons, and one enable
        /// check box per command group.
        /// </summary>
        public System.Windows.Forms.ComboBox cmbInterval;
        public System.Windows.Forms.Button btnClear;
        public System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.GroupBox groupBox58;
        private System.Windows.Forms.Label label151;
        private System.Windows.Forms.GroupBox grpBoxThirdCmd;
        public System.Windows.Forms.TextBox txbThirdResult;
        private System.Windows.Forms.GroupBox groupBox56;
        public System.Windows.Forms.TextBox txbThirdData;
        public System.Windows.Forms.ComboBox cmbThirdType;
        public System.Windows.Forms.CheckBox chbThirdSigned;
        public System.Windows.Forms.RadioButton radThirdWrite;
        public System.Windows.Forms.RadioButton radThirdRead;
        public System.Windows.Forms.TextBox txbThirdScd;
        public System.Windows.Forms.TextBox txbThirdMcd;
        private System.Windows.Forms.Label label147;
        private System.Windows.Forms.Label label148;
        private System.Windows.Forms.GroupBox grpBoxSecCmd;
        public System.Windows.Forms.TextBox txbSecResult;
        private System.Windows.Forms.GroupBox groupBox54;
        public System.Windows.Forms.TextBox txbSecData;
        public System.Windows.Forms.ComboBox cmbSecType;
        public System.Windows.Forms.CheckBox chbSecSigned;
        public System.Windows.Forms.RadioButton radSecWrite;
        public System.Windows.Forms.RadioButton radSecRead;
        public System.Windows.Forms.TextBox txbSecScd;
        public System.Windows.Forms.TextBox txbSecMcd;
        private System.Windows.Forms.Label label145;
        private System.Windows.Forms.Label label146;
        /// <summary>
        /// Context menu with about and close items.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.TextBox txtBoxStandAlonePageAcVoltRefExpected;
        private System.Windows.Forms.Label label152;
        /// <summary>
        /// Public save button, reachable from outside the class like the debug-tool controls.
        /// </summary>
        public System.Windows.Forms.Button btnSaveConfig;
        private System.Windows.Forms.ComboBox cmbBaudRate;
        /// <summary>
        /// Modbus tool page controls. They cover read or write choice, start address, size, data
        /// and an info box. Display format is chosen by hex, dec, comb and str radio buttons plus a
        /// signed check box, and there is a block-name combo. Most are public fields.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageModbusTool;
        private System.Windows.Forms.GroupBox groupBox20;
        public System.Windows.Forms.TextBox txbModbusToolPageInfo;
        private System.Windows.Forms.GroupBox groupBox21;
        public System.Windows.Forms.RadioButton rbtnModbusToolPageWrite;
        public System.Windows.Forms.RadioButton rbtnModbusToolPageRead;
        public System.Windows.Forms.TextBox txbModbusToolPageStartAddr;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.Label label38;
        public System.Windows.Forms.RadioButton rbtnModbusToolPageFormatStr;
        public System.Windows.Forms.RadioButton rbtnModbusToolPageFormatComb;
        public System.Windows.Forms.RadioButton rbtnModbusToolPageFormatDec;
        public System.Windows.Forms.RadioButton rbtnModbusToolPageFormatHex;
        public System.Windows.Forms.CheckBox chbModbusToolPageFormatSigned;
        private System.Windows.Forms.Label label56;
        private System.Windows.Forms.GroupBox groupBox53;
        public System.Windows.Forms.Button btnModbusToolPageClear;
        public System.Windows.Forms.Button btnModbusToolPageStart;
        public System.Windows.Forms.TextBox txbModbusToolPageData;
        public System.Windows.Forms.TextBox txbModbusToolPageSize;
        private System.Windows.Forms.ComboBox cmbModbusToolPageBlockName;
        private System.Windows.Forms.Label label90;
        private System.Windows.Forms.CheckBox chbModbusToolPageGalralioBat;
        /// <summary>
        /// toolTip1 supplies hover text for controls on this form.
        /// </summary>
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.GroupBox groupBoxRtcInfo;
        private System.Windows.Forms.Label label46;
        private System.Windows.Forms.TextBox txbInvInfoPageRtcTime;
        private System.Windows.Forms.Label label47;
        private System.Windows.Forms.TextBox txbInvInfoPageRtcDate;
        /// <summary>
        /// Split containers used for the form's layout.
        /// </summary>
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.SplitContainer splitContainer3;
        private System.Windows.Forms.SplitContainer splitContainer4;
        private System.Windows.Forms.SplitContainer splitContainer5;
        private System.Windows.Forms.SplitContainer splitContainer6;
        private System.Windows.Forms.GroupBox groupBox48;
        private System.Windows.Forms.TextBox txtBoxMatGrp;
        private System.Windows.Forms.Label label154;
        private System.Windows.Forms.SplitContainer splitContainer7;
        private System.Windows.Forms.Button btnGridTypeAu;
        private System.Windows.Forms.SplitContainer splitContainer8;
        private System.Windows.Forms.SplitContainer splitContainer9;
        private System.Windows.Forms.SplitContainer splitContainer10;
        /// <summary>
        /// Update, BLE device choice, barcode scan check box and text box, BLE mode check box and
        /// connect button. These pair with the barcode length constant and the BLE fields declared
        /// above.
        /// </summary>
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.ComboBox cmbBLEDevice;
        private System.Windows.Forms.CheckBox chbScanBarcode;
        private System.Windows.Forms.TextBox txtBoxScanBarcode;
        private System.Windows.Forms.CheckBox chbBLE;
        private System.Windows.Forms.Button btnConnect;
        /// <summary>
        /// PV4 controls follow the same pattern as PV1 to PV3: measured boxes and lights on the
        /// monitoring page, voltage boxes on the test pages, a current-reference set on the
        /// grid-connection page, and threshold boxes.
        /// </summary>
        private System.Windows.Forms.RadioButton ledPv4Curr;
        private System.Windows.Forms.RadioButton ledPv4Volt;
        private System.Windows.Forms.TextBox txtBoxPv4Curr;
        private System.Windows.Forms.Label label155;
        private System.Windows.Forms.Label label156;
        private System.Windows.Forms.TextBox txtBoxPv4Volt;
        private System.Windows.Forms.Label label157;
        private System.Windows.Forms.Label label158;
        private System.Windows.Forms.GroupBox groupBox55;
        private System.Windows.Forms.Label label159;
        private System.Windows.Forms.TextBox txtBoxOpenLoopPagePv4Volt;
        private System.Windows.Forms.Label label160;
        private System.Windows.Forms.Label label161;
        private System.Windows.Forms.TextBox txtBoxStandAlonePagePv4Volt;
        private System.Windows.Forms.Label label162;
        private System.Windows.Forms.GroupBox groupBox59;
        private System.Windows.Forms.Button btnGridConnPageCtlSet4;
        private System.Windows.Forms.TextBox txtBoxGridConnPageDcCurrRef4Expected;
        private System.Windows.Forms.Label label163;
        private System.Windows.Forms.Label label164;
        private System.Windows.Forms.TextBox txtBoxGridConnPageDcCurrRef4Received;
        private System.Windows.Forms.Label label165;
        private System.Windows.Forms.TextBox txtBoxGridConnPagePv4Volt;
        private System.Windows.Forms.Label label166;
        private System.Windows.Forms.TextBox txtBoxThrePv4Curr;
        private System.Windows.Forms.Label label167;
        private System.Windows.Forms.Label label168;
        private System.Windows.Forms.TextBox txtBoxThrePv4Volt;
        private System.Windows.Forms.Label label169;
        private System.Windows.Forms.Label label170;
        private System.Windows.Forms.GroupBox groupBox60;
        /// <summary>
        /// A combo box whose choices and use are set elsewhere in the class.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbId;
        #endregion
    }
}
