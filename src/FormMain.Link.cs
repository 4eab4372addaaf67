using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// With the port closed, refreshes the port list. With a Bluetooth link open, starts the
        /// device discovery again with an empty device list.
        /// </summary>
        private void btnScan_Click(object sender, EventArgs e)
        {
            if (comport.IsOpen)
            {
                if (main_bBLEProtocol)
                {
                    cmbBLEDevice.Items.Clear();
                    mg_eInitBle = eInitBle_t.START_GENERAL_DISCOVER;
                    Comm_WriteDataToPort(true, mg_au8StartGeneralDiscover, (ushort)mg_au8StartGeneralDiscover.Length);
                }
                return;
            }

            cmbPort.Items.Clear();
            foreach (string sPortName in SerialPort.GetPortNames())
            {
                cmbPort.Items.Add(sPortName);
            }
            if (cmbPort.Items.Count > 0)
            {
                cmbPort.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Opens the link with the chosen port, baud rate and id, or closes it when it is open.
        /// A serial link starts polling at once; a Bluetooth link first runs the dongle start-up.
        /// </summary>
        private void btnOpen_Click(object sender, EventArgs e)
        {
            if (comport.IsOpen)
            {
                tmrPeriod.Enabled = false;
                if (InitBleTimer != null)
                {
                    InitBleTimer.Stop();
                }
                comport.Close();
                Init_EnableControls();
                return;
            }

            try
            {
                comport.PortName = cmbPort.Text;
                comport.BaudRate = chbBLE.Checked ? 115200 : int.Parse(cmbBaudRate.Text);
                mg_u8CommId = Convert.ToByte(cmbId.Text);
                comport.Open();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Open port failed: " + ex.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            main_bBLEProtocol = chbBLE.Checked;
            Comm_vInit();

            // Mono's SerialPort raises no DataReceived on Linux, so under Mono a background thread
            // polls the open port and hands waiting bytes to Comm_PortDataReceived on this thread.
            if (Type.GetType("Mono.Runtime") != null)
            {
                Thread pollThread = new Thread(Comm_vPollPort);
                pollThread.IsBackground = true;
                pollThread.Start();
            }

            Init_EnableControls();
            if (main_bBLEProtocol)
            {
                if (InitBleTimer == null)
                {
                    InitBleTimer = new System.Windows.Forms.Timer(components);
                    InitBleTimer.Interval = TIMER_PERIOD_BLE;
                    InitBleTimer.Tick += new EventHandler(InitBleTimer_Tick);
                }
                cmbBLEDevice.Items.Clear();
                mg_bBarcodeMatchFail = false;
                mg_eInitBle = eInitBle_t.MG_INIT_BLE_IDLE;
                InitBleTimer.Start();
            }
            else
            {
                tmrPeriod.Interval = TIMER_PERIOD_MEDIUM;
                tmrPeriod.Enabled = true;
            }
        }

        private void Comm_vPollPort()
        {
            try
            {
                while (comport.IsOpen)
                {
                    if (comport.BytesToRead > 0)
                    {
                        Invoke(new Action(() => Comm_PortDataReceived(comport, null)));
                    }
                    Thread.Sleep(5);
                }
            }
            catch (InvalidOperationException)
            {
                // The port or the window was closed meanwhile.
            }
        }

        /// <summary>
        /// Bluetooth start-up: each tick sends the next dongle command in the order of eInitBle_t
        /// and stops once the device discovery has been started.
        /// </summary>
        private void InitBleTimer_Tick(object sender, EventArgs e)
        {
            byte[][] au8Steps = { mg_au8HciReset, mg_au8WriteConfig, mg_au8SetTxPower, mg_au8GATTInit,
                                  mg_au8GAPInit, mg_au8UpdateCharValue, mg_au8StartGeneralDiscover };

            mg_eInitBle = (mg_eInitBle == eInitBle_t.MG_INIT_BLE_IDLE) ? eInitBle_t.HCI_RESET : mg_eInitBle + 1;
            if (mg_eInitBle >= eInitBle_t.START_GENERAL_DISCOVER)
            {
                mg_eInitBle = eInitBle_t.START_GENERAL_DISCOVER;
                InitBleTimer.Stop();
            }
            Comm_WriteDataToPort(true, au8Steps[(int)mg_eInitBle], (ushort)au8Steps[(int)mg_eInitBle].Length);
        }

        private void btnMonThreSetEna_Click(object sender, EventArgs e)
        {
            mg_u32MonThreSetErrCnt = 0;
            bUpdateMonThresholdEna = true;
        }
    }
}
