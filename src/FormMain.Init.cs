/*
 * Builds the main window's starting state and holds the shared fields and display helpers the rest
 * of the form uses. The constructor fills the controls and the command table, may hand over to a
 * newer copy of the program and exit, sets which controls and tabs are shown, and only then
 * subscribes to the serial port's receive event. Init_VersionCheck compares the version at the end
 * of this executable's name with that of the first .exe in a shared folder; if that one is newer,
 * it copies and starts it, schedules deletion of the running file and ends the process.
 * Init_ControlValues ends in Init_vInit, which resets the cached inverter values and runs the
 * other init methods in a fixed order. Small formatters turn bytes, 32-bit words and scaled
 * integers into display text.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Created with default settings; its DataReceived handler is attached at the end of the
        /// constructor, so no received data is handled before the controls are set up.
        /// </summary>
        private SerialPort comport = new SerialPort();
        private volatile byte[] rcvBuffer = new byte[255];
        /// <summary>
        /// Read by Init_EnableControls to decide which tab pages are removed; with the default RD
        /// level no page is removed for the release level.
        /// </summary>
        private e_RELEASE_LEVEL_t mg_eReleaseLevel = e_RELEASE_LEVEL_t.RD;
        /// <summary>
        /// Chooses the command type and index pair built in Init_ControlValues and, in
        /// Init_EnableControls, which tabs and controls are hidden.
        /// </summary>
        private e_INVERTER_TYPE_t mg_eInverterType = e_INVERTER_TYPE_t.MARIO;

        /// <summary>
        /// Written into cmbId's text at startup; the list offered next to it runs from 1 to 255, so
        /// this value stays within a byte.
        /// </summary>
        private byte mg_u8CommId = 1;
        private byte[] mg_au8SerialNumber = new byte[255];
        private byte[] mg_au8ProductionKey = new byte[255];
        private byte[] mg_au8ProductionPin = new byte[255];

        private byte[] main_au8ConfCmdList = new byte[255];
        private byte[] main_au8UpdateCmdList = new byte[255];

        /// <summary>
        /// Fixed byte frames, kept literally; each array is exactly as long as its initializer, so
        /// adding or removing a byte changes the frame's length.
        /// </summary>
        private byte[] mg_au8HciReset = new byte[] { 0x01, 0x03, 0x0C, 0x00 };
        private byte[] mg_au8WriteConfig = new byte[] { 0x01, 0x0C, 0xFC, 0x03, 0x2D, 0x01, 0x02 };
        private byte[] mg_au8SetTxPower = new byte[] { 0x01, 0x0F, 0xFC, 0x02, 0x01, 0x04 };
        private byte[] mg_au8GATTInit = new byte[] { 0x01, 0x01, 0xFD, 0x00 };
        private byte[] mg_au8GAPInit = new byte[] { 0x01, 0x8A, 0xFC, 0x03, 0x0F, 0x00, 0x07 };
        private byte[] mg_au8UpdateCharValue = new byte[] { 0x01, 0x06, 0xFD, 0x0D, 0x05, 0x00, 0x06, 0x00, 0x00, 0x07, 0x42, 0x6C, 0x75, 0x65, 0x4E, 0x52, 0x47 };
        private byte[] mg_au8StartGeneralDiscover = new byte[] { 0x01, 0x97, 0xFC, 0x06, 0xd0, 0x07, 0xd0, 0x07, 0x00, 0x01 };
        private byte[] mg_au8DiscoverOver = new byte[] { 0x04, 0xFF, 0x04, 0x07, 0x04, 0x02, 0x00 };
        private byte[] mg_au8TerminGAP = new byte[] { 0x01, 0x9D, 0xFC, 0x01, 0x02 };
        private byte[] mg_au8Connect = new byte[] { 0x01, 0x9C, 0xFC, 0x18, 0xd0, 0x07, 0xd0, 0x07, 0x00, 0x80,
                                                    0x03, 0x80, 0x15, 0x04, 0x2D, 0x00, 0x14, 0x00, 0x28, 0x00,
                                                    0x00, 0x00, 0x64, 0x00, 0x02, 0x00, 0x02, 0x00 };
        private byte[] mg_au8SetNotify = new byte[] { 0x01, 0x1C, 0xFD, 0x06, 0x01, 0x08, 0x25, 0x00, 0x01, 0x01 };

        FirmwareUpdate FirmwareUpdate = new FirmwareUpdate();

        private byte[] mg_au8Signature = new byte[12];

        private bool mg_bSendEnable = true;

        private string sTest = "";

        /// <summary>
        /// Starts at UInt64.MaxValue, the largest value the field can hold, rather than at zero.
        /// </summary>
        private UInt64 u64ReadEnergy = UInt64.MaxValue;
        private bool bReadEnergy = true;
        private uint u32CycleNum = 1;

        private string[] mg_asPowerErrorList = new string[32];
        private string[] mg_asSafetyErrorList = new string[32];

        private ushort mg_u16MultiCmdIndex = 1;
        public ArrayList SendCmd = new ArrayList();

        private bool debug_bReportDisEna = true;
        private bool debug_bTimeoutMonEna = true;
        private bool debug_bPageUpdateEna = true;

        private byte[] mg_au8RxBuf = new byte[255];

        /// <summary>
        /// Filled by Init_VersionCheck with the last underscore-separated part of the executable's
        /// file name, extension included.
        /// </summary>
        private string mg_sVersion = "";

        private byte[] buffer = new byte[255];
        private uint[] u32Parameter = new uint[9];

        /// <summary>
        /// Order matters: InitializeComponent must create the controls before Init_ControlValues
        /// fills them, and Init_VersionCheck may end the process, so the later steps and the event
        /// subscription may never run.
        /// </summary>
        public FormMain()
        {
            InitializeComponent();

            Init_ControlValues();

            Init_VersionCheck();

            Init_EnableControls();

            comport.DataReceived += new SerialDataReceivedEventHandler(Comm_PortDataReceived);
        }

        /// <summary>
        /// Reads the running version from the executable's own name and, if a newer build is found
        /// in the shared folder, switches to it and ends this process; if the folder is missing or
        /// unreachable, DirectoryInfo.Exists is false and nothing happens.
        /// </summary>
        private void Init_VersionCheck()
        {
            string desFilename = "";
            string version ="";
            // The version is the part after the last underscore. For a name ending in "_1.2.3.exe"
            // it is "1.2.3.exe", whose first three dot-separated parts are the ones compared
            // later.
            string[] sourcePath = Application.ExecutablePath.Split('\\');
            string[] v1 = sourcePath[sourcePath.Length - 1].Split('_');
            mg_sVersion = v1[v1.Length - 1];

            string path = @"\\fileserver.example\share\upmonitor\MARIO_GUI";
            string newFilename = "";
            DirectoryInfo TheFolder = new DirectoryInfo(path);

            if (TheFolder.Exists)
            {
                // Only the first file with the exact lowercase extension ".exe" is taken, in the
                // order GetFiles returns them; any other executables in the folder are ignored.
                foreach (FileInfo NextFile in TheFolder.GetFiles())
                {
                    if (NextFile.Extension.Equals(".exe"))
                    {
                        newFilename += NextFile.FullName;
                        break;
                    }
                }

                // An empty name means the folder held no .exe, so no comparison is made.
                if (newFilename != "")
                {
                    var newPath = newFilename.Split('\\');
                    string[] v2 = newPath[newPath.Length - 1].Split('_');
                    version = v2[v2.Length - 1];
                    // The copy goes into the process's current directory, which is not necessarily
                    // the folder the running executable sits in.
                    desFilename = Path.Combine(Environment.CurrentDirectory, newPath[newPath.Length - 1]);
                    string[] v1_sep = mg_sVersion.Split('.');
                    string[] v2_sep = version.Split('.');
                    // A file name that does not end in "_major.minor.build.exe" holds no version
                    // to compare, so no update is made.
                    if (v1_sep.Length < 3 || v2_sep.Length < 3 || !v1_sep.Take(3).Concat(v2_sep.Take(3)).All(sPart => Int16.TryParse(sPart, out _)))
                    {
                        return;
                    }

                    // Compares major, then minor, then build number, so only a strictly newer
                    // build triggers the switch. Example: running 1.1.14 against 1.2.0 gives equal
                    // majors and minor 1 < 2, so the update runs; running 1.2.0 against 1.1.14
                    // does nothing.
                    if (Convert.ToInt16(v1_sep[0],10) < Convert.ToInt16(v2_sep[0],10) ||
                        (Convert.ToInt16(v1_sep[0],10) == Convert.ToInt16(v2_sep[0],10) && Convert.ToInt16(v1_sep[1],10) < Convert.ToInt16(v2_sep[1],10)) ||
                        (Convert.ToInt16(v1_sep[0], 10) == Convert.ToInt16(v2_sep[0], 10) && Convert.ToInt16(v1_sep[1], 10) == Convert.ToInt16(v2_sep[1], 10) && Convert.ToInt16(v1_sep[2], 10) < Convert.ToInt16(v2_sep[2], 10))
                        )
                    {
                        // When a file of that name is already in the current directory, it is
                        // started as it is and not replaced.
                        if (!File.Exists(desFilename))
                        {
                            File.Copy(newFilename, desFilename);
                        }
                        Process p = new Process();
                        p.StartInfo.FileName = desFilename;
                        p.Start();

                        // Must come before Environment.Exit; the batch it starts waits a few
                        // seconds so that the exit below has time to release the running file.
                        mg_deleteCurFile();

                        // Ends the process at once, so the constructor never reaches
                        // Init_EnableControls or the DataReceived subscription in this instance.
                        Environment.Exit(0);
                    }
                }         
            }
        }

        /// <summary>
        /// Fills the ID and port lists, sets the window title and builds mg_asCommand, then calls
        /// Init_vInit only after the table exists.
        /// </summary>
        private void Init_ControlValues()
        {
            byte[] cmdCommType = new byte[10];
            byte[] cmdIndex = new byte[10];

            // Two table rows depend on the inverter type: one row uses 111 with 31 for the default
            // type or 111 with 24 otherwise, and another uses 110 with 1 or 6 with 15; the
            // remaining entries of both arrays are unused.
            cmdCommType[0] = 111;
            cmdIndex[0] = (byte)(e_INVERTER_TYPE_t.MARIO == mg_eInverterType ? 31 : 24);
            cmdCommType[1] = (byte)(e_INVERTER_TYPE_t.MARIO == mg_eInverterType ? 110 : 6);
            cmdIndex[1] = (byte)(e_INVERTER_TYPE_t.MARIO == mg_eInverterType ? 1 : 15);

            // The text is set before the list is rebuilt, so the box shows the stored ID even
            // though the list items are ints and the text is a string.
            cmbId.Text = mg_u8CommId.ToString();
            cmbId.Items.Clear();
            for (int i = 1; i < 256; i++)
            {
                cmbId.Items.Add(i);
            }

            cmbPort.Items.Clear();
            foreach (string sPortName in SerialPort.GetPortNames())
            {
                cmbPort.Items.Add(sPortName);
            }
            // With no serial ports present, no item is selected and only a warning is shown;
            // startup carries on.
            if (cmbPort.Items.Count > 0)
            {
                cmbPort.SelectedIndex = 0;
            }
            else
            {
                MessageBox.Show(this, "No available port", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            tmrPeriod.Enabled = false;

            // The title is a fixed string and is not taken from mg_sVersion.
            this.Text = "MARIO_GUI_1.1.14";

            CheckForIllegalCrossThreadCalls = false;

            /* Define commands for user and factory */
            mg_asCommand = new MG_S_COMMANDS_t[] {

             new MG_S_COMMANDS_t( 0,     9, e_FORMAT_t.FORMAT_STRING, 0,   0,  0,    0,     null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.INVERTER_SN_INDEX            ), /* Inverter information */
             new MG_S_COMMANDS_t( 0,    11, e_FORMAT_t.FORMAT_STRING, 0,   0,  0,    0,     null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.MATERIAL_GROUP_INDEX         ), /* Inverter information */
             new MG_S_COMMANDS_t( 0,    32, e_FORMAT_t.FORMAT_DATE,   0,   0,  0,    0,     null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.DATE_INDEX                   ), /* Inverter information */
             new MG_S_COMMANDS_t( 0,    33, e_FORMAT_t.FORMAT_TIME,   0,   0,  0,    0,     null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.TIME_INDEX                   ), /* Inverter information */
             new MG_S_COMMANDS_t( 0,    54, e_FORMAT_t.FORMAT_UINT8,  0,   0,  0,    0,     null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.SYS_HW_VERS_INDEX            ), /* Inverter information */

             new MG_S_COMMANDS_t( 1,     0, e_FORMAT_t.FORMAT_UINT8,  0,   0,  0,    0,     null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.WRITE_ALL_CONFIG_INDEX       ), /* Write config data to flash */

             /* Access common inverter public information */
             new MG_S_COMMANDS_t( 19,    1, e_FORMAT_t.FORMAT_UINT32, 0,   0,  0,    0,     null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.PUBLIC_MSG1_INDEX   ),
             new MG_S_COMMANDS_t( 19,    2, e_FORMAT_t.FORMAT_UINT32, 0,   0,  0,    0,     null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.PUBLIC_MSG2_INDEX   ),
             new MG_S_COMMANDS_t( 19,    3, e_FORMAT_t.FORMAT_UINT32, 0,   0,  0,    0,     null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.PUBLIC_MSG3_INDEX   ),
             new MG_S_COMMANDS_t( 19,    4, e_FORMAT_t.FORMAT_UINT32, 0,   0,  0,    0,     null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.PUBLIC_MSG4_INDEX   ),
             new MG_S_COMMANDS_t( 16,  109, e_FORMAT_t.FORMAT_UINT16, 0,   0,  0,    0,     null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.OPER_MODE_INDEX     ),

             /* Monitor measured values */
             new MG_S_COMMANDS_t( 3,     1, e_FORMAT_t.FORMAT_INT16,   0,   -1,  0, 1000,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.MON_START_INDEX             ),
             new MG_S_COMMANDS_t( 3,     2, e_FORMAT_t.FORMAT_INT16,   0,   -1,  0, 1000,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.TEMP_FILTER_BOARD_NTC2_INDEX),
             new MG_S_COMMANDS_t( 3,     3, e_FORMAT_t.FORMAT_INT16,   0,   -1,  0, 1000,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.TEMP_HEATSINK_NTC1_INDEX    ),
             new MG_S_COMMANDS_t( 3,     4, e_FORMAT_t.FORMAT_INT16,   0,   -1,  0, 1000,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.TEMP_HEATSINK_NTC2_INDEX    ),
             new MG_S_COMMANDS_t( 3,    10, e_FORMAT_t.FORMAT_INT16,   0,   -1,  0, 1000,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.TEMP_SYS_BOARD_NTC_INDEX    ),

             new MG_S_COMMANDS_t( 28,    1, e_FORMAT_t.FORMAT_UINT16,  0,   0,   0,  400,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.DC_PV1_VOLT_INDEX           ),
             new MG_S_COMMANDS_t( 28,    2, e_FORMAT_t.FORMAT_UINT16,  0,   -1,  0,  120,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.DC_PV1_CURR_INDEX           ),
             new MG_S_COMMANDS_t( 36,    1, e_FORMAT_t.FORMAT_UINT16,  0,   0,   0,  400,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.DC_PV2_VOLT_INDEX           ),
             new MG_S_COMMANDS_t( 36,    2, e_FORMAT_t.FORMAT_UINT16,  0,   -1,  0,  120,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.DC_PV2_CURR_INDEX           ),
             new MG_S_COMMANDS_t( 44,    1, e_FORMAT_t.FORMAT_UINT16,  0,   0,   0,  400,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.DC_PV3_VOLT_INDEX           ),
             new MG_S_COMMANDS_t( 44,    2, e_FORMAT_t.FORMAT_UINT16,  0,   -1,  0,  120,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.DC_PV3_CURR_INDEX           ),
             new MG_S_COMMANDS_t( 48,    1, e_FORMAT_t.FORMAT_UINT16,  0,   0,   0,  400,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.DC_PV4_VOLT_INDEX           ),
             new MG_S_COMMANDS_t( 48,    2, e_FORMAT_t.FORMAT_UINT16,  0,   -1,  0,  120,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.DC_PV4_CURR_INDEX           ),

             new MG_S_COMMANDS_t( cmdCommType[0], cmdIndex[0], e_FORMAT_t.FORMAT_UINT16,  0,   -1,  0, 4000,  null,       e_bool_t.FALSE,  e_COMMAND_INDEX_t.DC_BUS_VOLT_INDEX           ),

             new MG_S_COMMANDS_t( 117,   5, e_FORMAT_t.FORMAT_INT32,   0,   0,   0, 5500,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.DC_RISO_INDEX               ),

             new MG_S_COMMANDS_t( 51,    1, e_FORMAT_t.FORMAT_UINT16,  0,    0,  0,  268,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.AC_VOLT_INDEX               ),
             new MG_S_COMMANDS_t( 51,    2, e_FORMAT_t.FORMAT_UINT16,  0,   -2,  0, 6200,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.AC_FREQ_INDEX               ),
             new MG_S_COMMANDS_t( 51,    3, e_FORMAT_t.FORMAT_UINT16,  0,   -1,  0,  300,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.AC_CURR_INDEX               ),
             new MG_S_COMMANDS_t( 51,    4, e_FORMAT_t.FORMAT_UINT16,  0,    0,  0, 6500,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.AC_POWER_INDEX              ),
             new MG_S_COMMANDS_t( 51,    5, e_FORMAT_t.FORMAT_INT16,   0,   0,   0, 3000,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.AC_REPOWER_INDEX            ),
             new MG_S_COMMANDS_t( 51,    6, e_FORMAT_t.FORMAT_INT16,   0,   -3,  0, 1001,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.AC_PF_INDEX                 ),
             new MG_S_COMMANDS_t( 51,   12, e_FORMAT_t.FORMAT_UINT32,  0,   0,   0, 100000,null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.AC_ENERGY_INDEX             ),

             new MG_S_COMMANDS_t( 20,    7, e_FORMAT_t.FORMAT_UINT8,   0,   0,   0,  100,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.COUNTRY_CODE_INDEX          ),
             new MG_S_COMMANDS_t( 80,   10, e_FORMAT_t.FORMAT_UINT8,   0,   0,   0,  100,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.COUNTRY_CODE_CMD_INDEX      ),
             new MG_S_COMMANDS_t( 100,  67, e_FORMAT_t.FORMAT_UINT8,   0,   0,  0,   100,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.CMD_ACCESS_LEVEL ),
             new MG_S_COMMANDS_t( 100, 125, e_FORMAT_t.FORMAT_UINT16,  0,   0,  0,  6532,  null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.CMD_INSTALL_PIN ),
             new MG_S_COMMANDS_t( 20,    4, e_FORMAT_t.FORMAT_UINT32, 0,   0,  0,        0,      null,                 e_bool_t.FALSE,  e_COMMAND_INDEX_t.CMD_PRODUCTION_KEY      ),
             new MG_S_COMMANDS_t( 20,    5, e_FORMAT_t.FORMAT_UINT32, 0,   0,  0,        0,      null,                 e_bool_t.FALSE,  e_COMMAND_INDEX_t.CMD_PRODUCTION_PIN      ),
             new MG_S_COMMANDS_t( cmdCommType[1], cmdIndex[1],        e_FORMAT_t.FORMAT_UINT16, 0,   0,  0,        0,      null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.DEVICE_RUN_STOP         ),
             new MG_S_COMMANDS_t( 110,   2, e_FORMAT_t.FORMAT_UINT16,  0,   0,  0,     0,      null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.OPEN_LOOP_TEST_INDEX),
             new MG_S_COMMANDS_t( 110,   3, e_FORMAT_t.FORMAT_UINT16,  0,   0,  0,     0,      ": Inverter Type",         e_bool_t.FALSE,  e_COMMAND_INDEX_t.INVERTER_TYPE_INDEX ),

             new MG_S_COMMANDS_t( 110,  13, e_FORMAT_t.FORMAT_UINT16,  0,  -2,  0,     0,      null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.DC_PV1_CURR_REF_INDEX       ),
             new MG_S_COMMANDS_t( 110,  14, e_FORMAT_t.FORMAT_UINT16,  0,  -2,  0,     0,      null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.DC_PV2_CURR_REF_INDEX       ),
             new MG_S_COMMANDS_t( 110,  15, e_FORMAT_t.FORMAT_UINT16,  0,  -2,  0,     0,      null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.DC_PV3_CURR_REF_INDEX       ),
             new MG_S_COMMANDS_t( 110, 100, e_FORMAT_t.FORMAT_UINT16,  0,  -2,  0,     0,      null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.DC_PV4_CURR_REF_INDEX       ),

             new MG_S_COMMANDS_t( 110,  29, e_FORMAT_t.FORMAT_UINT16,  0,  -1,  0,     0,      null,                      e_bool_t.FALSE,  e_COMMAND_INDEX_t.AC_VOLTAGE_REF_INDEX        ),

             new MG_S_COMMANDS_t( 113,   2, e_FORMAT_t.FORMAT_UINT32,      0,   0,  0,     0,      null,                  e_bool_t.FALSE,  e_COMMAND_INDEX_t.POWER_ERR_LAST_INDEX ),
             new MG_S_COMMANDS_t( 120,   5, e_FORMAT_t.FORMAT_VERSION,     0,   0,  0,     0,      null,                  e_bool_t.FALSE,  e_COMMAND_INDEX_t.SYS_VERS_INDEX ),
             new MG_S_COMMANDS_t( 121,   2, e_FORMAT_t.FORMAT_UINT32,      0,   0,  0,     0,      null,                  e_bool_t.FALSE,  e_COMMAND_INDEX_t.POWER_ERR_STATUS_INDEX),
             new MG_S_COMMANDS_t( 121,   3, e_FORMAT_t.FORMAT_UINT32,      0,   0,  0,     0,      null,                  e_bool_t.FALSE,  e_COMMAND_INDEX_t.SAFETY_ERR_STATUS_INDEX),
             new MG_S_COMMANDS_t( 121,   5, e_FORMAT_t.FORMAT_VERSION,     0,   0,  0,     0,      null,                  e_bool_t.FALSE,  e_COMMAND_INDEX_t.POW_VERS_INDEX ),
             new MG_S_COMMANDS_t( 123,   5, e_FORMAT_t.FORMAT_VERSION,     0,   0,  0,     0,      null,                  e_bool_t.FALSE,  e_COMMAND_INDEX_t.SAF_VERS_INDEX )
        };
            // Runs after mg_asCommand is assigned, so every method it calls sees the full table.
            Init_vInit();
        }

        /// <summary>
        /// Sets button text, visibility and tab pages from the port state, the BLE mode, the
        /// release level and the inverter type, in that order.
        /// </summary>
        private void Init_EnableControls()
        {
            if (true == comport.IsOpen)
            {
                btnOpen.Text = "CLOSE";

                // Open port in non-BLE mode: scanning is disabled and the BLE device, connect and
                // barcode controls are hidden, while the interval box is enabled.
                if (main_bBLEProtocol == false)
                {
                    btnScan.Enabled = false;
                    cmbInterval.Enabled = true;
                    cmbBLEDevice.Visible = false;
                    btnConnect.Visible = false;
                    txtBoxScanBarcode.Visible = false;
                    chbScanBarcode.Visible = false;
                }
                else
                {
                    cmbInterval.Enabled = false;
                    cmbBLEDevice.Visible = true;
                    btnConnect.Visible = true;
                    txtBoxScanBarcode.Visible = true;
                    chbScanBarcode.Visible = true;
                }
            }
            else
            {
                // Closed port: the BLE controls are shown, but the device list and connect button
                // stay disabled, and the barcode box is cleared.
                btnOpen.Text = "OPEN";
                btnScan.Enabled = true;
                cmbBLEDevice.Visible = true;
                btnConnect.Visible = true;
                txtBoxScanBarcode.Visible = true;
                chbScanBarcode.Visible = true;
                cmbBLEDevice.Enabled = false;
                btnConnect.Enabled = false;
                chbScanBarcode.Checked = false;
                // The barcode checkbox can be used only while chbBLE is unchecked.
                chbScanBarcode.Enabled = (chbBLE.Checked) ? false : true;
            }

            // The CUSTOMER level removes seven pages and FAE only the open-loop and stand-alone
            // pages; the grid connection page may also be removed by the inverter type check
            // below.
            if (mg_eReleaseLevel == e_RELEASE_LEVEL_t.CUSTOMER)
            {
                tabControl1.TabPages.Remove(tabPageOpenLoop);
                tabControl1.TabPages.Remove(tabPageStandAlone);
                tabControl1.TabPages.Remove(tabPageGridConn);
                tabControl1.TabPages.Remove(tabPageDebugTool);
                tabControl1.TabPages.Remove(tabPageModbusTool);
                tabControl1.TabPages.Remove(tabPageInvSet);
                tabControl1.TabPages.Remove(tabPageDebug);
            }
            else if (mg_eReleaseLevel == e_RELEASE_LEVEL_t.FAE)
            {
                tabControl1.TabPages.Remove(tabPageOpenLoop);
                tabControl1.TabPages.Remove(tabPageStandAlone);
            }

            // The non-default inverter type also loses the grid connection and diagnosis pages,
            // and its switch group and Riso box are hidden or disabled.
            if (mg_eInverterType == e_INVERTER_TYPE_t.SOLIVIA)
            {
                tabControl1.TabPages.Remove(tabPageGridConn);
                tabControl1.TabPages.Remove(tabPageDiagnosis);
                grpSwitch.Visible = false;
                txtBoxRiso.Enabled = false;
            }
        }

        /// <summary>
        /// Resets the cached inverter state and the values to send, sets the timer interval, then
        /// runs the other init methods in a fixed order.
        /// </summary>
        private void Init_vInit()
        {
            mg_sInverterInfo.sSn = "";
            mg_sInverterInfo.sMaterialGroup = "";
            // Read-back fields start at the UINT16_NAK, UINT32_NAK and UINT8_NAK constants rather
            // than zero, unlike mg_sCmdFromComm below, which starts at zeros.
            mg_sInverterInfo.u16OperMode = UINT16_NAK;
            mg_sInverterInfo.u16RunStop = UINT16_NAK;
            mg_sInverterInfo.u16InvType = UINT16_NAK;
            mg_sInverterInfo.u16Pv1CurrRef = UINT16_NAK;
            mg_sInverterInfo.u16Pv2CurrRef = UINT16_NAK;
            mg_sInverterInfo.u16Pv3CurrRef = UINT16_NAK;
            mg_sInverterInfo.u16AcVoltRef  = UINT16_NAK;
            mg_sInverterInfo.u32PowerStatus = UINT32_NAK;
            mg_sInverterInfo.u32SafetyStatus = UINT32_NAK;
            mg_sInverterInfo.u32PowerStatusLast = UINT32_NAK;
            mg_sInverterInfo.u8CountryCode = UINT8_NAK;
            mg_sInverterInfo.u8CountryCodeCmd = UINT8_NAK;
            // int.MaxValue is the value IntToStringForDisplay turns into an empty string.
            mg_sInverterInfo.i32OpenLoopTestRegister = int.MaxValue;
            mg_sInverterInfo.u8ConfigStatus = UINT8_NAK;

            mg_sCmdFromComm.sSn = "";
            mg_sCmdFromComm.sMaterialGroup = "";
            mg_sCmdFromComm.u16OperMode = 0;
            mg_sCmdFromComm.u16RunStop = 0;
            // The inverter type to send starts at 6, while the other numeric values to send start
            // at 0.
            mg_sCmdFromComm.u16InvType = 6;
            mg_sCmdFromComm.u16Pv1CurrRef = 0;
            mg_sCmdFromComm.u16Pv2CurrRef = 0;
            mg_sCmdFromComm.u16Pv3CurrRef = 0;
            mg_sCmdFromComm.u16AcVoltRef  = 0;
            mg_sCmdFromComm.u8CountryCode = 0;
            mg_sCmdFromComm.u8CountryCodeCmd = 0;
            mg_sCmdFromComm.i32OpenLoopTestRegister = int.MaxValue;
            
            mg_sMeasValue.u16Pv1Curr = 0;
            mg_sMeasValue.u16Pv1Volt = 0;
            mg_sMeasValue.u16Pv2Curr = 0;
            mg_sMeasValue.u16Pv2Volt = 0;
            mg_sMeasValue.u16Pv3Curr = 0;
            mg_sMeasValue.u16Pv3Volt = 0;

            // Only the interval is set here; the timer was left disabled in Init_ControlValues.
            tmrPeriod.Interval = TIMER_PERIOD_MEDIUM;

            // Clears both info labels before the comm, LED, command and main init methods run.
            Info_vInit();
            Comm_vInit();
            Led_vInit();
            Cmd_vInit();
            Main_vInit();
        }


        private void FormMain_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Writes a small batch file that removes the running executable after this process has
        /// exited, then starts it in a hidden window.
        /// </summary>
        private void mg_deleteCurFile()
        {
            // The batch goes to the temp folder, which every machine has. It gives this program,
            // which exits right after starting it, three seconds to end, deletes its file, then
            // deletes itself and no other file.
            string desFilename = Path.Combine(Path.GetTempPath(), "SPA_GUI.bat");
            string cmdExe1 = "timeout /t 3 /nobreak >nul\r\ndel \"" + Application.ExecutablePath + "\"\r\n";
            string cmdExe2 = "del /f /q \"%~f0\"\r\nexit";
            // WriteAllText replaces any earlier batch file of the same name, so repeated updates
            // do not pile up scripts.
            File.WriteAllText(desFilename, cmdExe1 + cmdExe2);


            // Process.Start returns without waiting, so the caller can exit while the batch is
            // still in its timeout.
            Process p = new Process();
            p.StartInfo.FileName = desFilename;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.Start();
        }

        /// <summary>
        /// Passing null to both loggers empties the main and auxiliary info labels.
        /// </summary>
        private void Info_vInit()
        {
            LogMain(null);
            LogAux(null);
        }
        private void LogMain(String msg)
        {
            labelInfoMain.Text = msg;
        }
        private void LogAux(String msg)
        {
            labelInfoAux.Text = msg;
        }

        /// <summary>
        /// Opens the file with FileMode.Create, which creates it or cuts an existing one to zero
        /// length; nothing is written, so the result is always an empty file.
        /// </summary>
        private void Write(string path)
        {
            FileStream fs = new FileStream(path, FileMode.Create);
            StreamWriter sw = new StreamWriter(fs);
            sw.Flush();
            sw.Close();
            fs.Close();
        }


        private void Log(String msg)
        {
        }

        /// <summary>
        /// Formats up to maxLen bytes from index start as two uppercase hex digits each, followed
        /// by a space. Example: {0x01, 0x0A, 0xFF} with maxLen 2 and start 1 gives "0A FF ".
        /// </summary>
        private string ByteArrayToHexString(byte[] data, int maxLen, int start)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            int i = 0;
            foreach (byte b in data)
            {

                // The foreach stops at the array's end, so a range past data.Length only yields
                // fewer bytes and does not throw.
                if (i >= maxLen + start)
                {
                    break;
                }
                else if (i >= start)
                {
                    sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));
                }
                i++;
            }
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// Prints the word most significant byte first, each byte as eight binary digits followed
        /// by a space. Example: 0x12345678 gives "00010010 00110100 01010110 01111000 ".
        /// </summary>
        private string Uint32ToBinaryString(uint data)
        {
            StringBuilder sb = new StringBuilder(12);
            int i = 0;
            byte[] byData = new byte[4];
            // The casts keep only the low eight bits of each shift, which splits the word into its
            // four bytes.
            byData[0] = (byte)(data >> 24);
            byData[1] = (byte)(data >> 16);
            byData[2] = (byte)(data >> 8);
            byData[3] = (byte)(data);

            foreach (byte b in byData)
            {
                if (i >= 4)
                {
                    break;
                }
                else if (i >= 0)
                {
                     sb.Append(Convert.ToString(b, 2).PadLeft(8, '0').PadRight(9, ' '));
                }
                i++;
            }
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// Like ByteArrayToHexString, but its radix comes from comm_u8ReportFormat, and it indexes
        /// the array directly.
        /// </summary>
        private string ByteArrayToVariableString(byte[] data, int maxLen, int start)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            byte hexBuffer;

            // start + maxLen must not exceed data.Length, or the indexing throws
            // IndexOutOfRangeException.
            for (int i = start; i < (start + maxLen); i++)
            {
                hexBuffer = data[i];

                // Decimal gives three zero-padded digits plus a space, for example 7 becomes "007
                // "; hex gives two digits plus a space; any other format value produces an empty
                // string.
                if (comm_u8ReportFormat == REPORT_DEC_FORMAT)
                {
                    sb.Append(Convert.ToString(hexBuffer, 10).PadLeft(3, '0').PadRight(4, ' '));
                }
                else if (comm_u8ReportFormat == REPORT_HEX_FORMAT)
                {
                    sb.Append(Convert.ToString(hexBuffer, 16).PadLeft(2, '0').PadRight(3, ' '));
                }
            }
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// Always decimal: each byte becomes three zero-padded digits and a space, so {7, 200} with
        /// maxLen 2 and start 0 gives "007 200 ".
        /// </summary>
        private string ByteArrayToDecString(byte[] data, int maxLen, int start)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            byte hexBuffer;

            for (int i = start; i < (start + maxLen); i++)
            {
                hexBuffer = data[i];
                sb.Append(Convert.ToString(hexBuffer, 10).PadLeft(3, '0').PadRight(4, ' '));
            }
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// Turns an integer into text with a power-of-ten scale: a negative scaleFactor shifts the
        /// decimal point left, and a positive one appends zeros. Example: 1234 with -2 gives
        /// "12.34".
        /// </summary>
        private string IntToStringForDisplay(int value, int scaleFactor)
        {
            string displayVal;
            uint num;

            // int.MaxValue is shown as an empty string instead of a number.
            if (int.MaxValue == value)
            {
                displayVal = "";
                return displayVal;
            }
            else
            {
                if (value >= 0)
                {
                    // The magnitude is formatted on its own, and the minus sign is added back at
                    // the end, so padding and the point apply to the digits only.
                    num = (uint)value;
                }
                else
                {
                    num = (uint)(-value);
                }

                displayVal = num.ToString();
                int length = displayVal.Length;

                // A negative scale places a decimal point scaleFactor digits from the right.
                if (0 > scaleFactor)
                {
                    // Too few digits are padded with leading zeros until one digit stays before
                    // the point. Example: 5 with -2 becomes "005" and then "0.05"; -7 with -1
                    // becomes "0.7" and then "-0.7".
                    if ((length + scaleFactor) <= 0)
                    {
                        for (int i = 0; (i + (length + scaleFactor)) <= 0; i++)
                        {
                            displayVal = displayVal.Insert(0, "0");
                        }
                    }
                    displayVal = displayVal.Insert(displayVal.Length + scaleFactor, ".");
                }
                else
                {
                    // A positive scale multiplies the magnitude by ten once per step, so 12 with 2
                    // gives "1200" and no point.
                    for (int i = 0; i < scaleFactor; i++)
                    {
                        num *= 10;
                    }
                    displayVal = num.ToString();
                }

                if (value < 0)
                {
                    displayVal = displayVal.Insert(0, "-");
                }
                return displayVal;
            }
        }


    }

}
