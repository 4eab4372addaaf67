using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace MARIO_GUI.Tests
{
    public class LinkAndPagesTests
    {
        [Fact]
        public void MonitoringPageShowsTheDeviceValuesScaledAndNakAsNak()
        {
            // StandIn joins the three strings with spaces into one command line; --unknown makes
            // DC_PV2_VOLT_INDEX come back as NAK.
            using (var device = new StandIn("--set DC_PV1_VOLT_INDEX=3512 --set DC_PV1_CURR_INDEX=57 --set AC_FREQ_INDEX=6001",
                                            "--set MON_START_INDEX=-53 --set INVERTER_SN_INDEX=SN12345 --set DEVICE_RUN_STOP=1",
                                            "--unknown DC_PV2_VOLT_INDEX"))
            using (var app = new App())
            {
                app.Open(device);
                Assert.True(app.WaitFor(() => app.Find("txtBoxAcFreq").Text == "60.01"), app.Text("labelInfoAux"));
                // The expected texts trace the scaling: 57 shows as 5.7, 6001 as 60.01 and -53 as
                // -5.3, while 3512 shows unscaled.
                Assert.Equal("3512", app.Text("txtBoxPv1Volt"));
                Assert.Equal("5.7", app.Text("txtBoxPv1Curr"));
                Assert.Equal("-5.3", app.Text("txtBoxTempFilterBoardNtc1"));
                Assert.Equal("SN12345", app.Text("txtBoxSn"));
                Assert.Equal("Normal Operation", app.Text("txtBoxOpStatus"));
                Assert.Equal("NAK", app.Text("txtBoxPv2Volt"));
                Assert.Contains("Rx Data: ", app.Text("labelInfoAux"));
            }
        }

        [Fact]
        public void ThresholdBelowAValueTurnsItsLedRedAndAnInvalidOneIsRefused()
        {
            string[] boxes = { "txtBoxThreFiltBoardNtc1", "txtBoxThreFiltBoardNtc2", "txtBoxThreHeatsinkNtc1", "txtBoxThreHeatsinkNtc2",
                               "txtBoxThreSysBoardNtc", "txtBoxThrePv1Volt", "txtBoxThrePv1Curr", "txtBoxThrePv2Volt", "txtBoxThrePv2Curr",
                               "txtBoxThrePv3Volt", "txtBoxThrePv3Curr", "txtBoxThrePv4Volt", "txtBoxThrePv4Curr", "txtBoxThreBusVolt",
                               "txtBoxThreRiso", "txtBoxThreAcVolt", "txtBoxThreAcFreq", "txtBoxThreAcCurr", "txtBoxThreAcPower",
                               "txtBoxThreAcRePower", "txtBoxThreAcPowF", "txtBoxThreAcEnergy" };
            using (var device = new StandIn("--set DC_PV1_VOLT_INDEX=3512 --set DC_PV2_VOLT_INDEX=3000"))
            using (var app = new App())
            {
                app.Open(device);
                app.Select("tabPageMonThre");
                // Every threshold is filled with 9999 so that each box parses, then only PV1's is
                // lowered to 100, below the device's 3512.
                foreach (string box in boxes)
                {
                    app.SetText(box, "9999");
                }
                app.SetText("txtBoxThrePv1Volt", "100");
                app.Click("btnMonThreSetEna");
                Assert.True(app.WaitFor(() => app.Find("labelInfoAux").Text.Contains("Set error counter = 0")));

                app.Select("tabPageMon");
                // 3512 is above the 100 threshold, so PV1's LED turns red; PV2's 3000 stays below
                // 9999, so its LED stays white.
                Assert.True(app.WaitFor(() => app.Find("ledPv1Volt").BackColor == Color.Red));
                Assert.True(app.WaitFor(() => app.Find("txtBoxPv2Volt").Text == "3000"));
                Assert.Equal(Color.White, app.Run(() => app.Find("ledPv2Volt").BackColor));

                app.Select("tabPageMonThre");
                // A value with a non-digit is refused with a message box and with a label that
                // names the rule.
                app.SetText("txtBoxThrePv2Volt", "1a");
                app.Click("btnMonThreSetEna");
                Assert.Contains("Input string is not valid", app.TakeMessageBox());
                Assert.True(app.WaitFor(() => app.Find("labelInfoAux").Text.StartsWith("[1] Only number 0 to 9")));
            }
        }

        [Fact]
        public void InfoPageShowsVersionsDateAndTime()
        {
            using (var device = new StandIn("--set SYS_HW_VERS_INDEX=3 --set SYS_VERS_INDEX=0x010203 --set POW_VERS_INDEX=0x020304",
                                            "--set SAF_VERS_INDEX=0x030405 --set DATE_INDEX=0x030A0412 --set TIME_INDEX=0x081E05"))
            using (var app = new App())
            {
                app.Open(device);
                app.Select("tabPageInvInfo");
                // The expected texts read each byte of the hex values as one field, e.g. 0x030405
                // shows as 3.4.5.
                Assert.True(app.WaitFor(() => app.Find("txtBoxInvInfoPageSafVers").Text == "3.4.5"));
                Assert.Equal("3.0", app.Text("txbInvInfoPageSysHwVers"));
                Assert.Equal("1.2.3", app.Text("txtBoxInvInfoPageSysVers"));
                Assert.Equal("2.3.4", app.Text("txtBoxInvInfoPagePowVers"));
                Assert.Equal("( 3 ) 10/4/2018", app.Text("txbInvInfoPageRtcDate"));
                Assert.Equal("8:30:5", app.Text("txbInvInfoPageRtcTime"));
            }
        }

        [Fact]
        public void DiagnosisPageListsTheSetBits()
        {
            using (var device = new StandIn("--set POWER_ERR_STATUS_INDEX=5 --set SAFETY_ERR_STATUS_INDEX=0 --set POWER_ERR_LAST_INDEX=0"))
            using (var app = new App())
            {
                app.Open(device);
                app.Select("tabPageDiagnosis");
                app.Do(() => ((CheckBox)app.Find("checkBoxDiagnosisPagePowErr")).Checked = true);
                // 5 is binary 101, so bits 0 and 2 are listed and bit 1 is not. The data box shows
                // the 32 bits in groups of eight, with the lowest bits last.
                Assert.True(app.WaitFor(() => app.Find("ledDiagnosisPagePowErr").BackColor == Color.Red));
                string list = app.Text("txtBoxDiagnosisPageErrList1");
                Assert.Contains("Bit0:  PV Under Voltage;", list);
                Assert.Contains("Bit2:  Bus Under Voltage (SW);", list);
                Assert.DoesNotContain("Bit1:", list);
                Assert.Equal("00000000 00000000 00000000 00000101 ", app.Text("txtBoxDiagnosisPageErrData1"));
                // A safety status of zero gives a green LED.
                Assert.True(app.WaitFor(() => app.Find("ledDiagnosisPageSafErr").BackColor == Color.Green));
            }
        }

        [Fact]
        public void SilentDeviceGivesTheTimeoutLineAndPollingResumes()
        {
            using (var device = new StandIn("--set AC_VOLT_INDEX=230"))
            using (var app = new App())
            {
                app.Open(device);
                Assert.True(app.WaitFor(() => app.Find("txtBoxAcVolt").Text == "230"));
                device.ToggleSilent();
                // Waits up to 15 s each for the timeout line while silent and for received data
                // once replies resume.
                Assert.True(app.WaitFor(() => app.Find("labelInfoAux").Text.StartsWith("Timeout occur"), 15));
                device.ToggleSilent();
                Assert.True(app.WaitFor(() => app.Find("labelInfoAux").Text.StartsWith("Rx Data: "), 15));
            }
        }

        [Fact]
        public void OpeningAMissingPortSaysWhy()
        {
            using (var device = new StandIn())
            using (var app = new App())
            {
                app.SetText("cmbPort", device.Link + "missing");
                app.Click("btnOpen");
                Assert.Contains("Open port failed", app.TakeMessageBox());
                Assert.Equal("OPEN", app.Text("btnOpen"));
            }
        }
    }
}
