using System;
using System.Windows.Forms;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        private void mg_vModbusToolPageReplyProcess(int iFrameLength)
        {
            throw new NotImplementedException("Modbus tool replies: issue 8");
        }
    }
}
