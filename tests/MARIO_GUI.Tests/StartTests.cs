/*
 * Starts the program three ways and checks what it does at start, using the StandIn device and the
 * App driver. The window test reads the tab pages and controls by name and clicks Update. The
 * process test runs the built assembly under mono beside a fake update share: first with an older
 * build on the share, then with a newer one. The CRC test calls the private CRC routine on an
 * uninitialised form, so no window is built.
 */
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
                // Tab pages are compared by Name in order, so adding, removing or reordering a
                // page breaks this assertion.
                string[] pages = app.Run(() => ((TabControl)app.Find("tabControl1")).TabPages.Cast<TabPage>().Select(p => p.Name).ToArray());
                Assert.Equal(new[] { "tabPageMon", "tabPageMonThre", "tabPageInvSet", "tabPageOpenLoop", "tabPageInvInfo", "tabPageDebug",
                                     "tabPageStandAlone", "tabPageGridConn", "tabPageDiagnosis", "tabPageDebugTool", "tabPageModbusTool" }, pages);
                foreach (string name in new[] { "cmbPort", "btnScan", "btnOpen", "cmbBaudRate", "cmbId", "chbBLE", "btnUpdate", "txtBoxPv1Volt", "grpSwitch", "labelInfoAux" })
                {
                    // Controls.Find with true searches every nested container, so a length of
                    // exactly 1 also checks that the name is not used twice.
                    Assert.True(app.Run(() => app.Form.Controls.Find(name, true).Length == 1), name);
                }
                Assert.Equal("OPEN", app.Text("btnOpen"));

                // The update form is taken before the click, so the visibility and bClosed checks
                // are made on this same instance.
                var update = (Form)app.Get("FirmwareUpdate");
                app.Click("btnUpdate");
                Assert.True(app.WaitFor(() => update.Visible));
                // The test expects bClosed to read true while the update window is visible.
                Assert.True((bool)app.Run(() => update.GetType().GetField("bClosed").GetValue(update)));
            }
        }

        /// <summary>Starts the program file with mono as the README does, in a folder that is also its temp folder.</summary>
        static Process StartProgram(string exe, string folder)
        {
            var info = new ProcessStartInfo("mono", "\"" + exe + "\"");
            info.UseShellExecute = false;
            info.WorkingDirectory = folder;
            // MONO_IOMAP=all lets the program's share path resolve to the local folder created by
            // the test.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // TMPDIR points the program's temp path at the test folder, which is where the
            // SPA_GUI.bat check later looks.
            info.EnvironmentVariables["TMPDIR"] = folder;
            return Process.Start(info);
        }

        [Fact]
        public void ProgramRunsBesideAnOlderBuildUnderAnyFileNameAndHandsOverToANewerOne()
        {
            // Under MONO_IOMAP=all the update share's path is this local folder.
            string share = "/fileserver.example/share/upmonitor/MARIO_GUI";
            string folder = Path.Combine(Path.GetTempPath(), "mario_start_" + Process.GetCurrentProcess().Id);
            string exe = typeof(FormMain).Assembly.Location;
            try
            {
                Directory.CreateDirectory(share);
                Directory.CreateDirectory(folder);
                // An empty build file with a version on the share exists only so the program finds
                // a file there at start.
                File.WriteAllText(Path.Combine(share, "MARIO_GUI_1.1.13.exe"), "");
                // A copy whose name holds no version still starts.
                File.Copy(exe, Path.Combine(folder, "MARIO.exe"));
                using (Process program = StartProgram(exe, folder))
                using (Process renamed = StartProgram(Path.Combine(folder, "MARIO.exe"), folder))
                {
                    // Passing means the program is still running after 8 s. renamedEnded is read
                    // after this wait, so both processes get about the same time.
                    bool ended = program.WaitForExit(8000);
                    bool renamedEnded = renamed.HasExited;
                    // Whatever is still running is killed before the asserts, so a failed assert
                    // leaves no mono process behind.
                    foreach (Process running in new[] { program, renamed }.Where(p => !p.HasExited))
                    {
                        running.Kill();
                    }
                    Assert.False(ended, "the program ended at start");
                    Assert.False(renamedEnded, "the program named MARIO.exe ended at start");
                }

                // A newer build is started, and the batch that removes this one once it has ended
                // is left in the temp folder (starting it needs Windows' cmd.exe).
                string newer = Path.Combine(share, "MARIO_GUI_1.1.15.exe");
                File.Delete(Path.Combine(share, "MARIO_GUI_1.1.13.exe"));
                // The newer build is a shell script that only creates a file named started.
                // Finding that file shows the program launched it.
                File.WriteAllText(newer, "#!/bin/sh\ntouch started\n");
                Process.Start("chmod", "+x " + newer).WaitForExit();
                using (Process program = StartProgram(exe, folder))
                {
                    // Unlike the first run, the program is expected to exit on its own within 20 s
                    // once it hands over.
                    Assert.True(program.WaitForExit(20000));
                }
                Assert.True(File.Exists(Path.Combine(folder, "started")), "the newer build was not started");
                // The batch waits 3 s, deletes the running build's file, then deletes itself (%~f0
                // is the batch's own full path).
                Assert.Equal("timeout /t 3 /nobreak >nul\r\ndel \"" + exe + "\"\r\ndel /f /q \"%~f0\"\r\nexit",
                             File.ReadAllText(Path.Combine(folder, "SPA_GUI.bat")));
            }
            finally
            {
                // The fake share root is deleted as well as the test folder, so the next run
                // starts without the build files.
                Directory.Delete("/fileserver.example", true);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FrameCrcChecksOutOnlyForTheUnchangedFrame()
        {
            MethodInfo crc = typeof(FormMain).GetMethod("CRC_DeltaCRC16", BindingFlags.NonPublic | BindingFlags.Instance);
            // GetUninitializedObject skips the constructor, so CRC_DeltaCRC16 runs without any
            // controls or serial port being created.
            var form = (FormMain)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(FormMain));
            // A read of (51, 1) laid out as Comm_SendCmdInTable lays it out.
            byte[] frame = { 0x02, 0x05, 0x01, 0x02, 51, 1, 0, 0, 0x03 };
            // The CRC covers the first 6 bytes and is stored low byte first at positions 6 and 7.
            ushort value = (ushort)crc.Invoke(form, new object[] { frame, 6 });
            frame[6] = (byte)value;
            frame[7] = (byte)(value >> 8);
            // Running the CRC over the data plus its stored CRC gives 0, which is the test applied
            // to an intact frame.
            Assert.Equal((ushort)0, (ushort)crc.Invoke(form, new object[] { frame, 8 }));
            // Changing one data byte after the CRC was stored must give a nonzero result.
            frame[5] = 2;
            Assert.NotEqual((ushort)0, (ushort)crc.Invoke(form, new object[] { frame, 8 }));
        }
    }
}
