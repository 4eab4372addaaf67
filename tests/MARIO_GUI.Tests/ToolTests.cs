/*
 * Drives the Debug Tool and Modbus Tool pages against a StandIn device. It sets text boxes, combo
 * boxes and radio buttons through App, then checks the values the device holds and the lines the
 * page logs. Several steps change a format or address while polling is running and wait for the
 * next logged line, instead of clicking Start again. Write runs on the Modbus page are one-shot.
 * Bad input is reported in a message box, or in the log when polling is already under way.
 */
using System.Windows.Forms;
using Xunit;

namespace MARIO_GUI.Tests
{
    public class ToolTests
    {
        static void Check(App app, string name)
        {
            // The Checked change is made through app.Do, the same way the other control changes
            // are made.
            app.Do(() => ((RadioButton)app.Find(name)).Checked = true);
        }

        static bool Logged(App app, string line)
        {
            // The line is matched together with its "\r\n", so a longer line that starts with the
            // same text does not count. For example, "Read 3 x2: -1 -2" is not taken as a match
            // for "Read 3 x2: -2".
            return app.WaitFor(() => app.Find("txbModbusToolPageInfo").Text.Contains(line + "\r\n"));
        }

        [Fact]
        public void DebugToolReadsACommandInCombAndHexAndClearRestartsTheCount()
        {
            using (var device = new StandIn("--set AC_VOLT_INDEX=4660"))
            using (var app = new App())
            {
                app.Open(device);
                app.Select("tabPageDebugTool");
                app.SetText("txbFirstMcd", "51");
                app.SetText("txbFirstScd", "1");
                app.Click("btnStart");
                Assert.True(app.WaitFor(() => app.Find("txbFirstResult").Text.Contains("]: 4660\r\n")), app.Text("txbFirstResult"));
                // While polling, the button reads STOP. Clicking it again at the end stops polling
                // and sets it back to START.
                Assert.Equal("STOP", app.Text("btnStart"));

                app.SetText("cmbFirstType", "HEX");
                // 4660 is 0x1234, so the HEX format shows its two bytes as "12 34 ".
                Assert.True(app.WaitFor(() => app.Find("txbFirstResult").Text.Contains("]: 12 34 \r\n")));
                app.Click("btnClear");
                Assert.True(app.WaitFor(() => app.Find("txbFirstResult").Text.Contains("[001]")));
                // [001] is present while the text still ends with [000], so newer entries are
                // placed above older ones. The count restarted at zero after Clear.
                Assert.EndsWith("[000]: 12 34 \r\n", app.Text("txbFirstResult"));

                app.Click("btnStart");
                Assert.True(app.WaitFor(() => app.Find("btnStart").Text == "START"));
            }
        }

        [Fact]
        public void DebugToolWritesASignedByteOnceAndStops()
        {
            using (var device = new StandIn("--set COUNTRY_CODE_CMD_INDEX=3"))
            using (var app = new App())
            {
                app.Open(device);
                app.Select("tabPageDebugTool");
                app.SetText("txbFirstMcd", "80");
                app.SetText("txbFirstScd", "10");
                Check(app, "radFirstWrite");
                app.SetText("cmbFirstType", "IByte");
                app.SetText("txbFirstData", "-5");
                app.Click("btnStart");
                // -5 as a signed byte is 256 - 5 = 251, which is the value the device ends up
                // holding.
                Assert.True(app.WaitFor(() => device.Value("COUNTRY_CODE_CMD_INDEX").Equals(251)), app.Text("txbFirstResult"));
                Assert.True(app.WaitFor(() => app.Find("btnStart").Text == "START"));

                app.SetText("txbFirstData", "200");
                app.Click("btnStart");
                // 200 is outside the signed byte range, so the run is refused with a message box
                // and the device value stays 251.
                Assert.Contains("range(-128,127)", app.TakeMessageBox());
                Assert.Equal(251, device.Value("COUNTRY_CODE_CMD_INDEX"));

                // The refused write is not counted in the next run, which writes once and stops.
                app.SetText("txbFirstData", "7");
                app.Click("btnStart");
                Assert.True(app.WaitFor(() => device.Value("COUNTRY_CODE_CMD_INDEX").Equals(7)));
                Assert.True(app.WaitFor(() => app.Find("btnStart").Text == "START"), app.Text("txbFirstResult"));

                // A date goes as its fields.
                app.SetText("txbFirstMcd", "0");
                app.SetText("txbFirstScd", "32");
                app.SetText("cmbFirstType", "Date");
                app.SetText("txbFirstData", "03/10/4/2018");
                app.Click("btnStart");
                // Each date field becomes one byte: 03, 10 → 0x0A, 4 → 0x04, and 2018 → 18 → 0x12,
                // giving 0x030A0412.
                Assert.True(app.WaitFor(() => device.Value("DATE_INDEX").Equals(0x030A0412)));
            }
        }

        [Fact]
        public void ModbusToolReadsInTheChosenFormatsFromTheBlockOffset()
        {
            // Registers 3 and 4 hold 0xFFFF and 0xFFFE, which the later signed and combined reads
            // decode.
            using (var device = new StandIn("--reg 3=0xFFFF --reg 4=0xFFFE"))
            using (var app = new App())
            {
                app.Open(device);
                app.Select("tabPageModbusTool");
                app.Do(() => ((ComboBox)app.Find("cmbModbusToolPageBlockName")).SelectedIndex = 0);
                app.SetText("txbModbusToolPageSize", "2");
                Check(app, "rbtnModbusToolPageFormatStr");
                app.Click("btnModbusToolPageStart");
                // With block 0 selected, the log shows the read at address 40000.
                Assert.True(Logged(app, "Read 40000 x2: SunS"), app.Text("txbModbusToolPageInfo"));
                Check(app, "rbtnModbusToolPageFormatHex");
                // Switching to Hex while polling relogs the same two registers as raw words, with
                // no second Start click.
                Assert.True(Logged(app, "Read 40000 x2: 0x5375 0x6E53"));

                app.Do(() => ((ComboBox)app.Find("cmbModbusToolPageBlockName")).SelectedIndex = 17);
                app.SetText("txbModbusToolPageStartAddr", "3");
                app.Do(() => ((CheckBox)app.Find("chbModbusToolPageFormatSigned")).Checked = true);
                Check(app, "rbtnModbusToolPageFormatDec");
                // With block 17 selected, start address 3 is logged as address 3. Signed Dec shows
                // 0xFFFF as -1 and 0xFFFE as -2.
                Assert.True(Logged(app, "Read 3 x2: -1 -2"));
                Check(app, "rbtnModbusToolPageFormatComb");
                // Comb joins the two registers, register 3 as the high word, into 0xFFFFFFFE,
                // which is -2 when signed.
                Assert.True(Logged(app, "Read 3 x2: -2"));
                app.Do(() => ((CheckBox)app.Find("chbModbusToolPageFormatSigned")).Checked = false);
                // Unsigned, the same 32-bit value 0xFFFFFFFE is 4294967294.
                Assert.True(Logged(app, "Read 3 x2: 4294967294"));

                app.SetText("txbModbusToolPageStartAddr", "abc");
                // During polling, a non-numeric address goes to the log rather than to a message
                // box.
                Assert.True(Logged(app, "Input value is not valid, please input a number from 0 to 65535!!!"));
                app.SetText("txbModbusToolPageStartAddr", "50");
                // 0x83 is Modbus read function 0x03 with the exception bit 0x80 set, and code 2 is
                // an illegal data address.
                Assert.True(Logged(app, "Exception 0x83: code 2"));
                app.Click("btnModbusToolPageStart");
                Assert.True(app.WaitFor(() => app.Find("btnModbusToolPageStart").Text == "START"));
                app.Click("btnModbusToolPageClear");
                Assert.True(app.WaitFor(() => app.Find("txbModbusToolPageInfo").Text == ""));
            }
        }

        [Fact]
        public void ModbusToolWritesOneOrSeveralRegistersAndReadsThemBack()
        {
            using (var device = new StandIn())
            using (var app = new App())
            {
                app.Open(device);
                app.Select("tabPageModbusTool");
                app.SetText("txbModbusToolPageStartAddr", "4");
                Check(app, "rbtnModbusToolPageWrite");
                // Choosing Write enables the data box.
                Assert.True(app.Run(() => app.Find("txbModbusToolPageData").Enabled));
                app.SetText("txbModbusToolPageData", "-3");
                app.Click("btnModbusToolPageStart");
                // -3 is written as its 16-bit form, 65536 - 3 = 65533.
                Assert.True(Logged(app, "Write 4: 65533"), app.Text("txbModbusToolPageInfo"));
                app.SetText("txbModbusToolPageData", "abc");
                app.Click("btnModbusToolPageStart");
                Assert.Contains("Input string is not valid", app.TakeMessageBox());
                app.SetText("txbModbusToolPageData", " ");
                app.Click("btnModbusToolPageStart");
                Assert.Contains("Input value is null", app.TakeMessageBox());
                app.SetText("txbModbusToolPageStartAddr", "x5");
                app.SetText("txbModbusToolPageData", "9");
                app.Click("btnModbusToolPageStart");
                // When no polling is running, a bad address is reported in a message box instead
                // of the log.
                Assert.Contains("Input value is not valid", app.TakeMessageBox());
                app.SetText("txbModbusToolPageStartAddr", "5");
                app.SetText("txbModbusToolPageData", "7, 8 9");
                app.Click("btnModbusToolPageStart");
                // Commas and spaces both separate values, so "7, 8 9" writes three registers
                // starting at 5.
                Assert.True(Logged(app, "Write 5 x3"));
                // A write run ends by itself, so the button is back at START without a second
                // click.
                Assert.Equal("START", app.Text("btnModbusToolPageStart"));

                app.SetText("txbModbusToolPageStartAddr", "60");
                app.Click("btnModbusToolPageStart");
                // Several values use function 0x10, so the exception comes back as 0x90.
                Assert.True(Logged(app, "Exception 0x90: code 2"));
                app.SetText("txbModbusToolPageData", "1");
                app.Click("btnModbusToolPageStart");
                // A single value uses function 0x06, so the exception comes back as 0x86.
                Assert.True(Logged(app, "Exception 0x86: code 2"));

                Check(app, "rbtnModbusToolPageRead");
                app.SetText("txbModbusToolPageStartAddr", "4");
                app.SetText("txbModbusToolPageSize", "5");
                Check(app, "rbtnModbusToolPageFormatDec");
                app.Do(() => ((CheckBox)app.Find("chbModbusToolPageFormatSigned")).Checked = true);
                app.Click("btnModbusToolPageStart");
                // Registers 4 to 7 read back the -3, 7, 8 and 9 written above, shown signed.
                Assert.True(Logged(app, "Read 4 x5: -3 7 8 9 1008"));
            }
        }
    }
}
