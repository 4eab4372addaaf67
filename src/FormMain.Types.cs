/*
 * Declares private nested enums and structs of the partial FormMain class, so only FormMain code
 * can name them. The structs group command-table entries, inverter settings and status, and raw
 * measurements. The enums give value formats, release levels, inverter types, LED modes, BLE
 * initialisation and firmware update step sequences, and a command index list. No methods act on
 * them here. Their numeric values come from member order and explicit aliases, so reordering
 * members changes the numbers that other code stores.
 */
namespace MARIO_GUI
{
    using System.Windows.Forms;

    public partial class FormMain : Form
    {
        private enum e_FORMAT_t
        {
            FORMAT_UINT8,
            FORMAT_INT8,
            FORMAT_UINT16,
            FORMAT_INT16,
            FORMAT_UINT32,
            FORMAT_INT32,
            FORMAT_VERSION,
            FORMAT_STRING,
            FORMAT_DATE,
            FORMAT_TIME,
            /// <summary>
            /// Counts the formats above: FORMAT_UINT8 is 0 and FORMAT_TIME is 9, so this is 10. New
            /// formats must go before it to keep the count right.
            /// </summary>
            CMD_NUM_FORMAT
        }

        private struct MG_S_COMMANDS_t
        {
            public byte u8Cmd;
            public byte u8SubCmd;
            public e_FORMAT_t eFormat;
            public int i32WriteValue;
            public int i32ScaleFactor;
            public int i32ReceivedValue;
            public int i32ThresholdValue;
            public string sLed;
            public e_bool_t LedEn;
            public e_COMMAND_INDEX_t eIndex;

            /// <summary>
            /// Sets each of the ten fields from its matching parameter. A struct is copied on
            /// assignment, so changing i32ReceivedValue on a copy leaves the original unchanged.
            /// </summary>
            public MG_S_COMMANDS_t(byte u8Cmd, byte u8SubCmd, e_FORMAT_t eFormat, int i32WriteValue, int i32ScaleFactor, int i32ReceivedValue, int i32ThresholdValue, string sLed, e_bool_t LedEn, e_COMMAND_INDEX_t eIndex)
            {
                this.u8Cmd = u8Cmd;
                this.u8SubCmd = u8SubCmd;
                this.eFormat = eFormat;
                this.i32WriteValue = i32WriteValue;
                this.i32ScaleFactor = i32ScaleFactor;
                this.i32ReceivedValue = i32ReceivedValue;
                this.i32ThresholdValue = i32ThresholdValue;
                this.sLed = sLed;
                this.LedEn = LedEn;
                this.eIndex = eIndex;
            }
        }

        /// <summary>
        /// Numbering starts at 1 (CUSTOMER 1, FAE 2, RD 3), so the default value 0 of an unset
        /// field matches no named level.
        /// </summary>
        private enum e_RELEASE_LEVEL_t
        {
            CUSTOMER = 1,
            FAE,
            RD
        }

        /// <summary>
        /// MARIO is 1 and SOLIVIA 2, so the default 0 names no inverter type.
        /// </summary>
        private enum e_INVERTER_TYPE_t
        {
            MARIO = 1,
            SOLIVIA
        }

        private enum AccessType
        {
            READ,
            WRITE,
            /// <summary>
            /// RWF_READ is another name for READ, and both are 0. A switch cannot list both as case
            /// labels, and ToString on either value may return either name.
            /// </summary>
            RWF_READ = READ
        }

        /// <summary>
        /// Holds the same settings fields as MG_S_INVERTER_t, without the power and safety status
        /// words and u8ConfigStatus. The two are separate types, so copying between them goes field
        /// by field.
        /// </summary>
        private struct MG_S_CMD_t
        {
            public string sSn;
            public string sMaterialGroup;
            public ushort u16OperMode;
            public ushort u16RunStop;
            public ushort u16InvType;
            public ushort u16Pv1CurrRef;
            public ushort u16Pv2CurrRef;
            public ushort u16Pv3CurrRef;
            public ushort u16Pv4CurrRef;
            public ushort u16AcVoltRef;
            public byte u8CountryCode;
            public byte u8CountryCodeCmd;
            public int i32OpenLoopTestRegister;
        }

        private struct MG_S_INVERTER_t
        {
            public string sSn;
            public string sMaterialGroup;
            public ushort u16OperMode;
            public ushort u16RunStop;
            public ushort u16InvType;
            public ushort u16Pv1CurrRef;
            public ushort u16Pv2CurrRef;
            public ushort u16Pv3CurrRef;
            public ushort u16Pv4CurrRef;
            public ushort u16AcVoltRef;
            public uint u32PowerStatus;
            public uint u32SafetyStatus;
            public uint u32PowerStatusLast;
            public byte u8CountryCode;
            public byte u8CountryCodeCmd;
            public byte u8ConfigStatus;
            public int i32OpenLoopTestRegister;
        }

        private struct MG_S_MEAS_t
        {
            public ushort u16Pv1Volt;
            public ushort u16Pv1Curr;
            public ushort u16Pv2Volt;
            public ushort u16Pv2Curr;
            public ushort u16Pv3Volt;
            public ushort u16Pv3Curr;
            public ushort u16Pv4Volt;
            public ushort u16Pv4Curr;
            public ushort u16AcVolt;
            public ushort u16AcCurr;
            public ushort u16AcPower;
        }

        private enum e_LED_t
        {
            /// <summary>
            /// OFF is 0, so an unset LED mode reads as OFF.
            /// </summary>
            OFF,
            ON,
            TOGGLE,
            PROGRAM
        }

        private enum e_COMMAND_INDEX_t
        {
            INVERTER_SN_INDEX,
            MATERIAL_GROUP_INDEX,
            DATE_INDEX,
            TIME_INDEX,
            SYS_HW_VERS_INDEX,
            WRITE_ALL_CONFIG_INDEX,
            PUBLIC_MSG1_INDEX,
            PUBLIC_MSG2_INDEX,
            PUBLIC_MSG3_INDEX,
            PUBLIC_MSG4_INDEX,
            OPER_MODE_INDEX,
            MON_START_INDEX,
            /// <summary>
            /// Aliases MON_START_INDEX, so the first temperature entry is also 11, and counting
            /// continues at 12 from here.
            /// </summary>
            TEMP_FILTER_BOARD_NTC1_INDEX = MON_START_INDEX,
            TEMP_FILTER_BOARD_NTC2_INDEX,
            TEMP_HEATSINK_NTC1_INDEX,
            TEMP_HEATSINK_NTC2_INDEX,
            TEMP_SYS_BOARD_NTC_INDEX,
            DC_PV1_VOLT_INDEX,
            DC_PV1_CURR_INDEX,
            DC_PV2_VOLT_INDEX,
            DC_PV2_CURR_INDEX,
            DC_PV3_VOLT_INDEX,
            DC_PV3_CURR_INDEX,
            DC_PV4_VOLT_INDEX,
            DC_PV4_CURR_INDEX,
            DC_BUS_VOLT_INDEX,
            DC_RISO_INDEX,
            AC_VOLT_INDEX,
            AC_FREQ_INDEX,
            AC_CURR_INDEX,
            AC_POWER_INDEX,
            AC_REPOWER_INDEX,
            AC_PF_INDEX,
            AC_ENERGY_INDEX,
            /// <summary>
            /// Aliases AC_ENERGY_INDEX (32). This makes MON_START_INDEX to MON_END_INDEX the
            /// inclusive range 11 to 32, which is 22 entries.
            /// </summary>
            MON_END_INDEX = AC_ENERGY_INDEX,

            /// <summary>
            /// Counting resumes from MON_END_INDEX, so this is 33, with no gap or overlap.
            /// </summary>
            COUNTRY_CODE_INDEX,
            COUNTRY_CODE_CMD_INDEX,
            CMD_ACCESS_LEVEL,
            CMD_INSTALL_PIN,
            CMD_PRODUCTION_KEY,
            CMD_PRODUCTION_PIN,
            DEVICE_RUN_STOP,
            OPEN_LOOP_TEST_INDEX,
            INVERTER_TYPE_INDEX,
            DC_PV1_CURR_REF_INDEX,
            DC_PV2_CURR_REF_INDEX,
            DC_PV3_CURR_REF_INDEX,
            DC_PV4_CURR_REF_INDEX,
            AC_VOLTAGE_REF_INDEX,
            POWER_ERR_LAST_INDEX,
            SYS_VERS_INDEX,
            POWER_ERR_STATUS_INDEX,
            SAFETY_ERR_STATUS_INDEX,
            POW_VERS_INDEX,
            SAF_VERS_INDEX,
            /// <summary>
            /// Equals 53, the number of distinct indices 0 to 52. CMD_DUMMY_INDEX shares this
            /// value, one past the last real entry.
            /// </summary>
            CMD_INDEX_NUM,
            CMD_DUMMY_INDEX = CMD_INDEX_NUM,
            /// <summary>
            /// These aliases reuse existing values (DSP_VERSION_INDEX is 48, SP_VERSION_INDEX is
            /// 52). They add no entries and leave CMD_INDEX_NUM at 53.
            /// </summary>
            INV_VERS_HW_INDEX = SYS_HW_VERS_INDEX,
            DSP_VERSION_INDEX = SYS_VERS_INDEX,
            PIC_VERSION_INDEX = POW_VERS_INDEX,
            SP_VERSION_INDEX = SAF_VERS_INDEX,
            RTC_READ_INDEX = DATE_INDEX,
            RTC_TIME_READ_INDEX = TIME_INDEX,
        }

        private enum eInitBle_t
        {
            HCI_RESET,
            WRITE_CONFIG,
            SET_TX_POWER,
            GATT_INIT,
            GAP_INIT,
            UPDATE_CHAR_VALUE,
            START_GENERAL_DISCOVER,
            DISCOVER_OVER,
            NOTIFY,
            SEND_DATA,
            DECODE_DATA,
            /// <summary>
            /// Last of twelve steps, with value 11. Members take values from 0 upward in order, so
            /// inserting a step renumbers every later one.
            /// </summary>
            MG_INIT_BLE_IDLE
        }

        private enum eFirmwareUpdateStep_t
        {
            READ_SIGNATURE_PART1,
            READ_SIGNATURE_PART2,
            READ_SIGNATURE_PART3,
            READ_START_BOOT,
            WRITE_START_BOOT,
            WRITE_ERASE_FLASH,
            WAIT_EREASE_FLASH,
            WRITE_FIRMWARE_DATA,
            UPDATA_OVER,
            /// <summary>
            /// Value 9, after the nine update steps numbered 0 to 8.
            /// </summary>
            FW_UPDATE_STEP_IDLE
        }
        private enum e_bool_t
        {
            /// <summary>
            /// FALSE is 0, so an unset e_bool_t field reads as FALSE. Getting a bool from it needs
            /// a comparison with TRUE, since C# has no cast from an enum to bool.
            /// </summary>
            FALSE,
            TRUE
        }

        private enum eProgramStatus_t
        {
            sendUpdateRequest,
            waitToSendBlock,
            sendBlockData,
            sendEndBlockData,
            updateOver,
            /// <summary>
            /// Value 5, after updateOver (4). Both follow the four sending steps numbered 0 to 3.
            /// </summary>
            updateInterrupt
        }
    }
}
