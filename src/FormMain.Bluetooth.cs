using System;
using System.Text;
using System.Windows.Forms;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// One device report (04 FF len 05 04 evtType addrType addr[6, low byte first] dataLen
        /// data rssi) becomes one cmbBLEDevice entry "name\t: last4OfSerial :ADDRESS", once per
        /// address. The data holds AD structures [length, type, bytes]: 0x09 name, 0xFF serial.
        /// </summary>
        private void getDeviceList(byte[] au8Event)
        {
            string sName = "";
            string sSerial = "";
            string sAddress = "";

            for (int i = 12; i >= 7; i--)
            {
                sAddress += au8Event[i].ToString("X2");
            }
            for (int i = 14; i < 14 + au8Event[13] && au8Event[i] != 0; i += au8Event[i] + 1)
            {
                string sField = Encoding.ASCII.GetString(au8Event, i + 2, au8Event[i] - 1);
                if (au8Event[i + 1] == 0x09)
                {
                    sName = sField;
                }
                else if (au8Event[i + 1] == 0xFF)
                {
                    sSerial = sField;
                }
            }

            foreach (string sDevice in cmbBLEDevice.Items)
            {
                if (sDevice.EndsWith(":" + sAddress))
                {
                    return;
                }
            }
            sSerial = sSerial.PadLeft(4);
            cmbBLEDevice.Items.Add(sName + "\t: " + sSerial.Substring(sSerial.Length - 4) + " :" + sAddress);
        }

        /// <summary>
        /// Starts polling over the Bluetooth link once a device is chosen: requests go out through
        /// sendArray and the replies come back as notifications.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            Comm_vInit();
            tmrPeriod.Interval = TIMER_PERIOD_BLE;
            tmrPeriod.Enabled = true;
        }
    }
}
