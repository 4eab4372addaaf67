/*
 * Drives FormMain through App in BLE mode against a StandIn device. Discovery fills cmbBLEDevice,
 * picking an item or scanning a barcode brings mg_eInitBle to SEND_DATA, and Connect starts
 * polling. Each test first waits for the listing through OpenBle.
 */
using System.Windows.Forms;
using Xunit;

namespace MARIO_GUI.Tests
{
    public class BluetoothTests
    {
        const string Listed = "Select device manually or scan barcode and click connect.";

        /// <summary>Opens the stand-in as a dongle and waits until discovery has listed its devices.</summary>
        static App OpenBle(StandIn device, int devices)
        {
            var app = new App();
            app.Do(() => ((CheckBox)app.Find("chbBLE")).Checked = true);
            app.Open(device);
            // The wait ends only when the combo holds exactly the given number of items and shows
            // the Listed text. Tests pass the number of distinct devices their StandIn arguments
            // name.
            Assert.True(app.WaitFor(() => ((ComboBox)app.Find("cmbBLEDevice")).Items.Count == devices && app.Find("cmbBLEDevice").Text == Listed));
            return app;
        }

        static string Barcode(string sn, string group)
        {
            // The tests vary only the serial and the material group; the group follows the serial
            // after a double star.
            return "4711-0815/abc*def*ghi" + sn + "**" + group;
        }

        static void Scan(App app, string barcode)
        {
            app.Do(() => ((CheckBox)app.Find("chbScanBarcode")).Checked = true);
            app.SetText("txtBoxScanBarcode", barcode);
        }

        static object Member(object value, string member)
        {
            // Reads a public field by reflection, so values returned by app.Get can be checked
            // without naming their types.
            return value.GetType().GetField(member).GetValue(value);
        }

        [Theory]
        [InlineData("")]
        [InlineData("--chunk 3")]   // notifications arriving in pieces, the first too short to show its header
        public void DiscoveryListsEachDeviceOnceAndTheChosenOneIsPolledAfterConnect(string chunks)
        {
            // R3-North is given twice with the same address and serial, yet two items are
            // expected: it is listed once, and M5-South from the second argument is the other
            // item.
            using (var device = new StandIn("--ble --device R3-North,A1B2C3D4E5F6,0123456789ABC --device R3-North,A1B2C3D4E5F6,0123456789ABC",
                                            "--device M5-South,0A0B0C0D0E0F,XY9 --set DC_PV1_VOLT_INDEX=3512 --set AC_FREQ_INDEX=6001 --set INVERTER_SN_INDEX=SN0123456789ABCDEF", chunks))
            using (var app = OpenBle(device, 2))
            {
                var combo = (ComboBox)app.Find("cmbBLEDevice");
                // Each item is the name, a tab, the serial's last four characters right-aligned in
                // four places, then the address. So XY9 gets a leading space.
                Assert.Equal("R3-North\t: 9ABC :A1B2C3D4E5F6", app.Run(() => combo.Items[0]));
                Assert.Equal("M5-South\t:  XY9 :0A0B0C0D0E0F", app.Run(() => combo.Items[1]));

                app.Do(() => combo.SelectedIndex = 1);
                // Choosing an item has to bring the link to SEND_DATA before Connect is clicked.
                Assert.True(app.WaitFor(() => app.Field("mg_eInitBle").ToString() == "SEND_DATA"));
                app.Click("btnConnect");
                // The reading 6001 shows as 60.01 while 3512 shows unchanged, so only the
                // frequency is scaled. On failure, labelInfoAux's text is reported.
                Assert.True(app.WaitFor(() => app.Find("txtBoxAcFreq").Text == "60.01"), app.Text("labelInfoAux"));
                Assert.Equal("3512", app.Text("txtBoxPv1Volt"));
                Assert.True(app.WaitFor(() => app.Find("txtBoxSn").Text == "SN0123456789ABCDEF"));
                // Once connected, the poll timer runs at a 100 ms period.
                Assert.Equal(100, app.Run(() => ((Timer)app.Field("tmrPeriod")).Interval));
            }
        }

        [Fact]
        public void BarcodeSelectsTheMatchingDeviceAndItsSerialCommands()
        {
            using (var device = new StandIn("--ble --device M3-West,0A0B0C0D0E0F,X9ABC --device R3-East,1A1B1C1D1E1F,99AB",
                                            "--device R3-North,A1B2C3D4E5F6,0123456789ABC"))
            using (var app = OpenBle(device, 3))
            {
                // The serial is lower case here, yet R3-North is chosen, so the match ignores
                // case.
                Scan(app, Barcode("0123456789abc", "r3-fix-1x"));
                Assert.True(app.WaitFor(() => app.Field("mg_eInitBle").ToString() == "SEND_DATA"));
                Assert.Equal("R3-North\t: 9ABC :A1B2C3D4E5F6", app.Text("cmbBLEDevice"));
                // The serial is stored upper case and right-aligned in 18 places; the group is
                // stored upper case and left-aligned in 12. The group also sets inverter type 3
                // and sub-command 9 on the first command.
                Assert.Equal("     0123456789ABC", Member(app.Get("mg_sCmdFromComm"), "sSn"));
                Assert.Equal("R3-FIX-1X   ", Member(app.Get("mg_sCmdFromComm"), "sMaterialGroup"));
                Assert.Equal((ushort)3, Member(app.Get("mg_sCmdFromComm"), "u16InvType"));
                Assert.Equal((byte)9, Member(((System.Array)app.Get("mg_asCommand")).GetValue(0), "u8SubCmd"));
            }
        }

        [Fact]
        public void BarcodeOfNoListedDeviceShowsTheFailureTextAndANewScanStillPicks()
        {
            using (var device = new StandIn("--ble --device R3-North,A1B2C3D4E5F6,0123456789ABC"))
            using (var app = OpenBle(device, 1))
            {
                // The serial matches R3-North but the group is M5FIX1XYZ, and the match is still
                // expected to fail.
                Scan(app, Barcode("0123456789ABC", "M5FIX1XYZ"));
                Assert.True(app.WaitFor(() => app.Find("cmbBLEDevice").Text.StartsWith("Device match failed!")));
                // Even without a match, the group's values are applied: type 21 and command 110 on
                // the first command. The scan box is also unticked.
                Assert.Equal((ushort)21, Member(app.Get("mg_sCmdFromComm"), "u16InvType"));
                Assert.False(app.Run(() => ((CheckBox)app.Find("chbScanBarcode")).Checked));
                Assert.Equal((byte)110, Member(((System.Array)app.Get("mg_asCommand")).GetValue(0), "u8Cmd"));

                // Opening the link again offers the scan again; ticking the box again scans anew.
                app.Click("btnOpen");
                Assert.True(app.WaitFor(() => app.Find("btnOpen").Text == "OPEN"));
                app.Open(device);
                Assert.True(app.WaitFor(() => app.Find("cmbBLEDevice").Text == Listed && app.Find("chbScanBarcode").Enabled));
                Scan(app, Barcode("0123456789ABC", "M5FIX1XYZ"));
                Assert.True(app.WaitFor(() => app.Find("cmbBLEDevice").Text.StartsWith("Device match failed!")));
                // After a failure, a barcode that does match still picks the device.
                Scan(app, Barcode("0123456789abc", "r3-fix-1x"));
                Assert.True(app.WaitFor(() => app.Field("mg_eInitBle").ToString() == "SEND_DATA"));
                Assert.Equal("R3-North\t: 9ABC :A1B2C3D4E5F6", app.Text("cmbBLEDevice"));
            }
        }
    }
}
