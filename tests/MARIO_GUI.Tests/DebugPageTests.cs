/*
 * Drives the Debug page of the main window against a StandIn device. OpenOnDebugPage opens the
 * port and switches to the page, optionally while the device is silenced so that a poll stays
 * outstanding across the switch. Choose then picks an entry in the selector and queues a button
 * click. One test checks that installation access is granted and unlocks the display switch. The
 * other checks that production access is refused and leaves the switch locked.
 */
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MARIO_GUI.Tests
{
    public class DebugPageTests
    {
        /// <summary>
        /// Sets the selector's text on the window's thread, then queues the click without waiting
        /// for it, so callers must WaitFor its effect or take the message box it opens.
        /// </summary>
        static void Choose(App app, string item, string button)
        {
            app.SetText("comboBoxDebugItemSel", item);
            app.Click(button);
        }

        static App OpenOnDebugPage(StandIn device, bool leaveAPollUnanswered = false)
        {
            var app = new App();
            app.Open(device);
            if (leaveAPollUnanswered)
            {
                // Silencing first and then checking comm_bCmdSentFlag after 500 ms makes sure a
                // command is out with no reply when the tab changes.
                device.ToggleSilent();
                Thread.Sleep(500);
                Assert.True(app.Run(() => (bool)app.Field("comm_bCmdSentFlag")));
            }
            app.Do(() => ((TabControl)app.Find("tabControl1")).SelectedTab = (TabPage)app.Find("tabPageDebug"));
            Assert.True(app.WaitFor(() => app.Find("labelInfoMain").Text == "Debug Page is selected."));
            if (leaveAPollUnanswered)
            {
                // Replies resume only after the page label has changed, so the reply to that
                // outstanding command is lost.
                device.ToggleSilent();
            }
            return app;
        }

        [Fact]
        public void InstallationAccessIsGrantedShownAndUnlocksTheSwitches()
        {
            // The poll out when the page changed never gets its reply; Set does not wait for it.
            using (var device = new StandIn())
            using (var app = OpenOnDebugPage(device, true))
            {
                Choose(app, "Installation access", "btnDebugSet");
                Assert.True(app.WaitFor(() => app.Find("labelInfoAux").Text == "Access granted, access level = 1"), app.Text("labelInfoAux"));
                Assert.Equal(1, device.State()["access_level"]);
                Assert.Equal(6532, device.Value("CMD_INSTALL_PIN"));

                Choose(app, "Access level display", "btnDebugPageEnaCtrlEnable");
                Assert.True(app.WaitFor(() => app.Find("labelInfoMain").Text == "Current Access Level = 1"));
                Choose(app, "Access level display", "btnDebugPageEnaCtrlDisable");
                Assert.True(app.WaitFor(() => app.Find("labelInfoMain").Text == "Debug Page is selected."));
            }
        }

        [Fact]
        public void ProductionAccessIsRefusedWhateverIsTypedAndTheSwitchesStayLocked()
        {
            using (var device = new StandIn())
            using (var app = OpenOnDebugPage(device))
            {
                app.SetText("txtBoxDebugPassword", "12ab");
                Choose(app, "Production access", "btnDebugSet");
                Assert.Contains("must be a number", app.TakeMessageBox());

                // A grant held before is dropped by the refused request.
                Choose(app, "Installation access", "btnDebugSet");
                Assert.True(app.WaitFor(() => app.Find("labelInfoAux").Text == "Access granted, access level = 1"));
                app.SetText("txtBoxDebugPassword", "305419896");
                Choose(app, "Production access", "btnDebugSet");
                Assert.True(app.WaitFor(() => app.Find("labelInfoAux").Text.StartsWith("Access refused by the device (CMD_PRODUCTION_PIN")),
                            app.Text("labelInfoAux"));

                Choose(app, "Access level display", "btnDebugPageEnaCtrlEnable");
                Assert.True(app.WaitFor(() => app.Find("labelInfoAux").Text.StartsWith("Access needed")));
                // WaitFor returns false once its 3 seconds pass, so this asserts that the main
                // label never changes in that time.
                Assert.False(app.WaitFor(() => app.Find("labelInfoMain").Text != "Debug Page is selected.", 3));
            }
        }
    }
}
