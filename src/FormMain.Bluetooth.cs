using System;
using System.Windows.Forms;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        private void getDeviceList(byte[] au8Event)
        {
            throw new NotImplementedException("Bluetooth device list: issue 6");
        }
    }
}
