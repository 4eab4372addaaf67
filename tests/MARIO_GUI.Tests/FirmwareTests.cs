/*
 * Runs the firmware update window against a StandIn device and checks both the grid and what the
 * device stored. Image writes test files into a shared temp folder. Start opens the port and the
 * update window, adds one grid row per file and presses the chosen button, all in a single call on
 * the window's thread. The tests then poll grid cells through Cell and read the device's state
 * through Part. The cases cover a HEX plus BIN run, a signature mismatch, frames lost while the
 * device is silent, a conflict reply, cycle programming ended by Stop, and the rules for adding
 * and deleting rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace MARIO_GUI.Tests
{
    public class FirmwareTests
    {
        /// <summary>
        /// A four-record Intel HEX image that ends in its end-of-file record; several tests compare
        /// or count the records the device stored against these lines.
        /// </summary>
        const string Hex = ":020000040000FA\n:100000000102030405060708090A0B0C0D0E0F1068\n:04001000DEADBEEFB4\n:00000001FF\n";

        /// <summary>
        /// Every file goes into one folder under the temp path, and a name used again is
        /// overwritten; the full path is returned for mg_vAddFileRow.
        /// </summary>
        static string Image(string name, byte[] bytes)
        {
            string dir = Path.Combine(Path.GetTempPath(), "mario_fw_tests");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, name), bytes);
            return Path.Combine(dir, name);
        }

        /// <summary>Opens the port and the update window, adds a row per file and presses the button.</summary>
        static FirmwareUpdate Start(App app, StandIn device, Func<FirmwareUpdate, Button> button, params string[] files)
        {
            app.Open(device);
            app.Click("btnUpdate");
            var window = (FirmwareUpdate)app.Get("FirmwareUpdate");
            Assert.True(app.WaitFor(() => window.Visible));
            app.Do(() =>
            {
                foreach (string file in files)
                {
                    window.mg_vAddFileRow(file);
                }
                button(window).PerformClick();
            });
            return window;
        }

        /// <summary>
        /// The DataGridView indexer takes the column first, and Convert.ToString turns an empty
        /// cell into an empty string.
        /// </summary>
        static string Cell(App app, FirmwareUpdate window, int column, int row)
        {
            return app.Run(() => Convert.ToString(window.dgvFileLoad[column, row].Value));
        }

        /// <summary>
        /// Walks the nested dictionaries of the state file, e.g. the keys "boot", "120" give
        /// State()["boot"]["120"]; an absent key or a step that is not an object throws.
        /// </summary>
        static Dictionary<string, object> Part(StandIn device, params string[] keys)
        {
            object part = device.State();
            foreach (string key in keys)
            {
                part = ((Dictionary<string, object>)part)[key];
            }
            return (Dictionary<string, object>)part;
        }

        [Fact]
        public void HexThenTwoBinImagesProgramToSuccessThroughARestart()
        {
            // The byte cast wraps, so i = 37 gives 259, which is stored as 3.
            byte[] bin = Enumerable.Range(0, 130).Select(i => (byte)(i * 7)).ToArray();
            using (var device = new StandIn("--bin-status 4"))
            using (var app = new App())
            {
                // 130 bytes end in a short block; 128 bytes in the empty block past the end.
                var window = Start(app, device, w => w.btnProgram, Image("board_SYS_v1.hex", Encoding.ASCII.GetBytes(Hex)),
                                   Image("a.bin", bin), Image("b.bin", bin.Take(128).ToArray()));
                Assert.Equal("SYS", Cell(app, window, 1, 0));
                Assert.Equal("BIN", Cell(app, window, 1, 1));
                // The Program button's text returning to "Program" marks the end of the run; the
                // failure message joins the status cells of all three rows.
                Assert.True(app.WaitFor(() => window.btnProgram.Text == "Program", 90), Cell(app, window, 4, 0) + Cell(app, window, 4, 1) + Cell(app, window, 4, 2));
                for (int row = 0; row < 3; row++)
                {
                    Assert.Equal("√ Success", Cell(app, window, 3, row) + " " + Cell(app, window, 4, row));
                }
                var sys = Part(device, "boot", "120");
                Assert.Equal(true, sys["done"]);
                // One entry per Hex line in the same order, each joined as address, record type
                // and data, with the end-of-file record carrying no data.
                Assert.Equal("0,4,0000 0,0,0102030405060708090A0B0C0D0E0F10 16,0,DEADBEEF 0,1,",
                             string.Join(" ", ((object[])sys["records"]).Select(r => string.Join(",", (object[])r))));
                var image = Part(device, "bin");
                // A length of 128 is the size of b.bin, the last row.
                Assert.Equal(new object[] { 128, true, true }, new[] { image["length"], image["crc_ok"], image["done"] });
                Assert.True(app.WaitFor(() => window.btnAdd.Enabled && !window.btnStop.Enabled));
            }
        }

        [Fact]
        public void SignatureDifferingInItsLastPartEndsInRevisionErrorAfterTheDcRetries()
        {
            // BitConverter writes the ASCII bytes as dash-separated upper-case hex, e.g. "DC" as
            // 44-43, and Replace removes the dashes.
            string signature = BitConverter.ToString(Encoding.ASCII.GetBytes("DC         X")).Replace("-", "");
            using (var device = new StandIn("--signature 121=" + signature))
            using (var app = new App())
            {
                var window = Start(app, device, w => w.btnProgram, Image("DC.hex", Encoding.ASCII.GetBytes(Hex)));
                Assert.True(app.WaitFor(() => Convert.ToString(window.dgvFileLoad[4, 0].Value) == "Revision error", 30));
                Assert.True(app.WaitFor(() => window.btnProgram.Text == "Program" && window.btnAdd.Enabled));
                var dc = Part(device, "boot", "121");
                // With no stored record and boot_flag false, nothing was written for boot key 121
                // after the revision error.
                Assert.Empty((object[])dc["records"]);
                Assert.Equal(false, dc["boot_flag"]);
            }
        }

        [Fact]
        public void FramesLostWhileTheDeviceIsSilentAreSentAgain()
        {
            using (var device = new StandIn())
            using (var app = new App())
            {
                device.ToggleSilent();
                var window = Start(app, device, w => w.btnProgram, Image("SYS.hex", Encoding.ASCII.GetBytes(Hex)));
                // Four seconds of silence leave the first frames unanswered, so the run can only
                // succeed if they are sent again.
                Thread.Sleep(4000);
                device.ToggleSilent();
                Assert.True(app.WaitFor(() => Convert.ToString(window.dgvFileLoad[4, 0].Value) == "Success", 60), Cell(app, window, 4, 0));
                // The count must equal the four lines of Hex, so resending must leave no record
                // stored twice or dropped.
                Assert.Equal(4, ((object[])Part(device, "boot", "120")["records"]).Length);
            }
        }

        [Fact]
        public void ConflictReplyEndsInProgramConflict()
        {
            // With this --bin-status option, the row must end in Program Conflict and the image
            // must not be marked done.
            using (var device = new StandIn("--bin-status 14"))
            using (var app = new App())
            {
                var window = Start(app, device, w => w.btnProgram, Image("c.bin", new byte[100]));
                Assert.True(app.WaitFor(() => Convert.ToString(window.dgvFileLoad[4, 0].Value) == "Program Conflict", 30));
                Assert.True(app.WaitFor(() => window.btnProgram.Text == "Program" && window.btnAdd.Enabled));
                Assert.Equal(false, Part(device, "bin")["done"]);
            }
        }

        [Fact]
        public void CycleReadsTheEnergyThenProgramsAndStopEndsTheWait()
        {
            using (var device = new StandIn())
            using (var app = new App())
            {
                var window = Start(app, device, w => w.btnCycleProgram, Image("x-DC.hex", Encoding.ASCII.GetBytes(Hex)));
                Assert.True(app.WaitFor(() => Convert.ToString(window.dgvFileLoad[4, 0].Value) == "Success", 60));
                Assert.Equal("100%", app.Run(() => window.Percent.Text));
                // The name x-DC.hex ends up under boot key 121, the same key the DC signature test
                // reads.
                Assert.Equal(true, Part(device, "boot", "121")["done"]);
                // The energy wait after a pass keeps the cycle going until Stop.
                Assert.Equal("CycleProgress", app.Run(() => window.btnCycleProgram.Text));
                app.Do(() => window.btnStop.PerformClick());
                Assert.True(app.WaitFor(() => window.btnCycleProgram.Text == "CycleProgram" && window.btnAdd.Enabled && !window.btnStop.Enabled));
            }
        }

        [Fact]
        public void AddTypesAFileByItsNameRefusesANameWithoutTargetAndDeleteRenumbers()
        {
            using (var app = new App())
            {
                var window = (FirmwareUpdate)app.Get("FirmwareUpdate");
                app.Click("btnUpdate");
                Assert.True(app.WaitFor(() => window.Visible));
                app.Do(() =>
                {
                    window.mg_vAddFileRow("/fw/inverter_dc-v2.hex");
                    window.mg_vAddFileRow("/fw/IMAGE.hex");
                    window.mg_vAddFileRow("/fw/acdc.bin");
                });
                // Adding tracer.hex opens a modal message box, so the call runs from another task.
                // The box's own loop still runs the calls TakeMessageBox queues, which lets it
                // close the box.
                Task.Run(() => app.Do(() => window.mg_vAddFileRow("/fw/tracer.hex")));
                Assert.Contains("names no target", app.TakeMessageBox());
                // Only three rows exist because the refused name added none; inverter_dc-v2.hex is
                // typed DC and acdc.bin is typed BIN.
                Assert.Equal("DC IMAGE BIN", string.Join(" ", Enumerable.Range(0, 3).Select(row => Cell(app, window, 1, row))));
                app.Do(() =>
                {
                    window.dgvFileLoad.ClearSelection();
                    window.dgvFileLoad.Rows[0].Selected = true;
                    window.btnDelete.PerformClick();
                });
                // After row 0 is deleted, the IMAGE row moves up and is renumbered 1, and acdc.bin
                // becomes row 1, numbered 2.
                Assert.Equal("1 IMAGE acdc.bin 2", Cell(app, window, 0, 0) + " " + Cell(app, window, 1, 0) + " " + Cell(app, window, 2, 1) + " " + Cell(app, window, 0, 1));
            }
        }
    }
}
