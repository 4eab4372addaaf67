using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace MARIO_GUI.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowShowsItsElevenPagesAndOpensTheUpdateWindow()
        {
            using (var device = new StandIn())
            using (var app = new App())
            {
                string[] pages = app.Run(() => ((TabControl)app.Find("tabControl1")).TabPages.Cast<TabPage>().Select(p => p.Name).ToArray());
                Assert.Equal(new[] { "tabPageMon", "tabPageMonThre", "tabPageInvSet", "tabPageOpenLoop", "tabPageInvInfo", "tabPageDebug",
                                     "tabPageStandAlone", "tabPageGridConn", "tabPageDiagnosis", "tabPageDebugTool", "tabPageModbusTool" }, pages);
                foreach (string name in new[] { "cmbPort", "btnScan", "btnOpen", "cmbBaudRate", "cmbId", "chbBLE", "btnUpdate", "txtBoxPv1Volt", "grpSwitch", "labelInfoAux" })
                {
                    Assert.True(app.Run(() => app.Form.Controls.Find(name, true).Length == 1), name);
                }
                Assert.Equal("OPEN", app.Text("btnOpen"));

                var update = (Form)app.Get("FirmwareUpdate");
                app.Click("btnUpdate");
                Assert.True(app.WaitFor(() => update.Visible));
                Assert.True((bool)app.Run(() => update.GetType().GetField("bClosed").GetValue(update)));
            }
        }

        [Fact]
        public void ProgramStartedAsTheReadmeDoesRunsBesideAShareHoldingAnOlderBuild()
        {
            // Under MONO_IOMAP=all the update share's path is this local folder.
            string share = "/fileserver.example/share/upmonitor/MARIO_GUI";
            try
            {
                Directory.CreateDirectory(share);
                File.WriteAllText(Path.Combine(share, "MARIO_GUI_1.1.13.exe"), "");
                var info = new ProcessStartInfo("mono", "\"" + typeof(FormMain).Assembly.Location + "\"");
                info.UseShellExecute = false;
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process program = Process.Start(info))
                {
                    bool ended = program.WaitForExit(8000);
                    if (!ended)
                    {
                        program.Kill();
                    }
                    Assert.False(ended, "the program ended at start");
                }
            }
            finally
            {
                Directory.Delete("/fileserver.example", true);
            }
        }

        [Fact]
        public void FrameCrcChecksOutOnlyForTheUnchangedFrame()
        {
            MethodInfo crc = typeof(FormMain).GetMethod("CRC_DeltaCRC16", BindingFlags.NonPublic | BindingFlags.Instance);
            var form = (FormMain)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(FormMain));
            // A read of (51, 1) laid out as Comm_SendCmdInTable lays it out.
            byte[] frame = { 0x02, 0x05, 0x01, 0x02, 51, 1, 0, 0, 0x03 };
            ushort value = (ushort)crc.Invoke(form, new object[] { frame, 6 });
            frame[6] = (byte)value;
            frame[7] = (byte)(value >> 8);
            Assert.Equal((ushort)0, (ushort)crc.Invoke(form, new object[] { frame, 8 }));
            frame[5] = 2;
            Assert.NotEqual((ushort)0, (ushort)crc.Invoke(form, new object[] { frame, 8 }));
        }
    }
}
