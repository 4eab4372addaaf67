using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MARIO_GUI
{
    /// <summary>
    /// The firmware update window. It lists the image files to program; FormMain's timer runs the
    /// programming steps and reads the buttons' captions and the images read here.
    /// </summary>
    public partial class FirmwareUpdate : Form
    {
        /// <summary>
        /// True while the window is closed (hidden); FormMain refreshes its pages only then.
        /// </summary>
        public bool bClosed = true;

        /// <summary>
        /// HEX images as binary Intel HEX records (count, address, type, data, checksum), one
        /// array per target.
        /// </summary>
        public byte[] au8SysData = new byte[0];
        public byte[] au8DcData = new byte[0];
        public byte[] au8EnsData = new byte[0];
        public byte[] au8AfciData = new byte[0];
        public byte[] au8AcData = new byte[0];
        public byte[] au8Ac1Data = new byte[0];
        public byte[] au8AtsData = new byte[0];
        public byte[] au8BinData = new byte[0];

        /// <summary>
        /// The 12-byte boot loader signature each target must report before it is programmed.
        /// </summary>
        public byte[] au8SysSignature = Encoding.ASCII.GetBytes("SYS         ");
        public byte[] au8DcSignature = Encoding.ASCII.GetBytes("DC          ");
        public byte[] au8EnsSignature = Encoding.ASCII.GetBytes("ENS         ");
        public byte[] au8AfciSignature = Encoding.ASCII.GetBytes("AFCI        ");
        public byte[] au8AcSignature = Encoding.ASCII.GetBytes("IMAGE       ");
        public byte[] au8Ac1Signature = Encoding.ASCII.GetBytes("AC          ");
        public byte[] au8AtsSignature = Encoding.ASCII.GetBytes("ATS         ");

        /// <summary>
        /// Length and CRC-32 of the BIN image last read.
        /// </summary>
        public uint mg_u32BinDataLength = 0;
        public uint mg_u32CrcData = 0;

        public DataGridView dgvFileLoad;
        public Button btnAdd;
        public Button btnDelete;
        public Button btnClear;
        public Button btnProgram;
        public Button btnCycleProgram;
        public Button btnTest;
        public Button btnStop;
        public ProgressBar barProgress;
        public Label Percent;

        public FirmwareUpdate()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.dgvFileLoad = new DataGridView();
            this.btnAdd = new Button();
            this.btnDelete = new Button();
            this.btnClear = new Button();
            this.btnProgram = new Button();
            this.btnCycleProgram = new Button();
            this.btnTest = new Button();
            this.btnStop = new Button();
            this.barProgress = new ProgressBar();
            this.Percent = new Label();

            this.dgvFileLoad.Name = "dgvFileLoad";
            this.dgvFileLoad.Location = new Point(12, 12);
            this.dgvFileLoad.Size = new Size(660, 220);
            this.dgvFileLoad.AllowUserToAddRows = false;
            this.dgvFileLoad.ReadOnly = true;
            this.dgvFileLoad.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvFileLoad.Columns.Add("colNo", "No.");
            this.dgvFileLoad.Columns.Add("colType", "Type");
            this.dgvFileLoad.Columns.Add("colFile", "File");
            this.dgvFileLoad.Columns.Add("colMark", "");
            this.dgvFileLoad.Columns.Add("colStatus", "Status");
            this.dgvFileLoad.Columns.Add("colPath", "Path");

            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Location = new Point(12, 244);
            this.btnAdd.Size = new Size(90, 28);
            this.btnAdd.Text = "Add";
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Location = new Point(108, 244);
            this.btnDelete.Size = new Size(90, 28);
            this.btnDelete.Text = "Delete";
            this.btnClear.Name = "btnClear";
            this.btnClear.Location = new Point(204, 244);
            this.btnClear.Size = new Size(90, 28);
            this.btnClear.Text = "Clear";
            this.btnProgram.Name = "btnProgram";
            this.btnProgram.Location = new Point(300, 244);
            this.btnProgram.Size = new Size(90, 28);
            this.btnProgram.Text = "Program";
            this.btnCycleProgram.Name = "btnCycleProgram";
            this.btnCycleProgram.Location = new Point(396, 244);
            this.btnCycleProgram.Size = new Size(100, 28);
            this.btnCycleProgram.Text = "CycleProgram";
            this.btnTest.Name = "btnTest";
            this.btnTest.Location = new Point(502, 244);
            this.btnTest.Size = new Size(80, 28);
            this.btnTest.Text = "Test";
            this.btnStop.Name = "btnStop";
            this.btnStop.Location = new Point(588, 244);
            this.btnStop.Size = new Size(84, 28);
            this.btnStop.Text = "Stop";
            this.btnStop.Enabled = false;

            this.barProgress.Name = "barProgress";
            this.barProgress.Location = new Point(12, 284);
            this.barProgress.Size = new Size(600, 22);
            this.Percent.Name = "Percent";
            this.Percent.Location = new Point(620, 288);
            this.Percent.Size = new Size(52, 18);
            this.Percent.Text = "0%";

            this.Name = "FirmwareUpdate";
            this.Text = "Firmware Update";
            this.ClientSize = new Size(684, 318);
            this.Controls.Add(this.dgvFileLoad);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnClear);
            this.Controls.Add(this.btnProgram);
            this.Controls.Add(this.btnCycleProgram);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.barProgress);
            this.Controls.Add(this.Percent);
            this.FormClosing += new FormClosingEventHandler(this.FirmwareUpdate_FormClosing);
            this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
            this.btnDelete.Click += new EventHandler(this.btnDelete_Click);
            this.btnClear.Click += new EventHandler(this.btnClear_Click);
            this.btnProgram.Click += new EventHandler(this.btnProgram_Click);
            this.btnCycleProgram.Click += new EventHandler(this.btnCycleProgram_Click);
            this.btnTest.Click += new EventHandler(this.btnTest_Click);
            this.btnStop.Click += new EventHandler(this.btnStop_Click);
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlgOpen = new OpenFileDialog();
            dlgOpen.Filter = "Firmware (*.hex;*.bin)|*.hex;*.bin";
            dlgOpen.Multiselect = true;
            if (dlgOpen.ShowDialog(this) == DialogResult.OK)
            {
                foreach (string path in dlgOpen.FileNames)
                {
                    mg_vAddFileRow(path);
                }
            }
        }

        /// <summary>
        /// Adds one row for an image file. A .bin file is "BIN"; a HEX file's type is the first
        /// part of its file name (split at '_', '-', '.', ' ') that names a target, e.g.
        /// "MARIO_SYS_V1.2.hex" is SYS. A HEX file naming no target is not added.
        /// </summary>
        public void mg_vAddFileRow(string path)
        {
            string[] asTypes = { "SYS", "DC", "ENS", "AFCI", "IMAGE", "AC", "ATS" };
            string type = "BIN";

            if (!path.EndsWith(".bin", StringComparison.OrdinalIgnoreCase))
            {
                type = Array.Find(Path.GetFileNameWithoutExtension(path).ToUpper().Split('_', '-', '.', ' '), s => Array.IndexOf(asTypes, s) >= 0);
                if (type == null)
                {
                    MessageBox.Show(this, "The file name names no target (SYS, DC, ENS, AFCI, IMAGE, AC, ATS): " + Path.GetFileName(path), "Warning");
                    return;
                }
            }
            dgvFileLoad.Rows.Add(dgvFileLoad.RowCount + 1, type, Path.GetFileName(path), "", "", path);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dgvFileLoad.SelectedRows)
            {
                dgvFileLoad.Rows.Remove(row);
            }
            foreach (DataGridViewRow row in dgvFileLoad.Rows)
            {
                row.Cells[0].Value = row.Index + 1;
            }
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            dgvFileLoad.Rows.Clear();
        }

        private void btnProgram_Click(object sender, EventArgs e)
        {
            btnProgram.Text = "Progress";
            mg_vLockFileList();
        }

        private void btnCycleProgram_Click(object sender, EventArgs e)
        {
            btnCycleProgram.Text = "CycleProgress";
            mg_vLockFileList();
        }

        /// <summary>
        /// FormMain's next tick starts programming. The window counts as open from now on, so the
        /// energy read that a cycle starts with is taken as such.
        /// </summary>
        private void mg_vLockFileList()
        {
            bClosed = false;
            btnStop.Enabled = true;
            btnAdd.Enabled = false;
            btnDelete.Enabled = false;
            btnClear.Enabled = false;
        }

        /// <summary>
        /// Programs with Test disabled, which makes FormMain program again after each success.
        /// </summary>
        private void btnTest_Click(object sender, EventArgs e)
        {
            btnTest.Enabled = false;
            btnProgram_Click(sender, e);
        }

        /// <summary>
        /// With neither "Progress" caption showing, FormMain's next tick resets the update.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            btnProgram.Text = "Program";
            btnCycleProgram.Text = "CycleProgram";
            btnTest.Enabled = true;
        }

        /// <summary>
        /// Closing only hides the window, so FormMain keeps the same one and its file list.
        /// </summary>
        private void FirmwareUpdate_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
            bClosed = true;
        }

        /// <summary>
        /// Reads an Intel HEX file into the image of the given type, each line kept as one binary
        /// record: count, address high, address low, type, data, checksum.
        /// </summary>
        public void mg_ReadHexProcess(string type, string path)
        {
            List<byte> records = new List<byte>();

            foreach (string line in File.ReadAllLines(path))
            {
                string record = line.Trim();
                if (!record.StartsWith(":"))
                {
                    continue;
                }
                for (int i = 1; i + 1 < record.Length; i += 2)
                {
                    records.Add(Convert.ToByte(record.Substring(i, 2), 16));
                }
            }

            byte[] image = records.ToArray();
            switch (type)
            {
                case "SYS": au8SysData = image; break;
                case "DC": au8DcData = image; break;
                case "ENS": au8EnsData = image; break;
                case "AFCI": au8AfciData = image; break;
                case "IMAGE": au8AcData = image; break;
                case "AC": au8Ac1Data = image; break;
                case "ATS": au8AtsData = image; break;
            }
        }

        /// <summary>
        /// Reads a BIN image: its bytes, its length and its CRC-32. The progress bar counts its
        /// 64-byte packets.
        /// </summary>
        public void mg_ReadBinProcess(string path)
        {
            au8BinData = File.ReadAllBytes(path);
            mg_u32BinDataLength = (uint)au8BinData.Length;

            uint u32Crc = 0xFFFFFFFF;
            foreach (byte b in au8BinData)
            {
                u32Crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    u32Crc = ((u32Crc & 1) != 0) ? ((u32Crc >> 1) ^ 0xEDB88320) : (u32Crc >> 1);
                }
            }
            mg_u32CrcData = ~u32Crc;
            barProgress.Maximum = (int)(mg_u32BinDataLength / 64) + 1;
        }
    }
}
