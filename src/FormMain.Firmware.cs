using System;
using System.Windows.Forms;

namespace MARIO_GUI
{
    public partial class FormMain : Form
    {
        private void mg_vBinUpdateReplyProcess()
        {
            throw new NotImplementedException("BIN update replies: issue 7");
        }
    }
}
