/*
 * Works each settings page through App against a StandIn device. Each test checks the value the
 * device ends up holding and what the page shows after reading it back. Holds polls the StandIn
 * value, so it passes only once the write has arrived. The WaitFor that follows checks the read
 * back, since Main_PageConfigureSingleCmd alternates a write with a read.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace MARIO_GUI.Tests
{
    public class ConfigTests
    {
        /// <summary>Selects an item as a user does, so the list's own handler runs.</summary>
        static void Pick(App app, string name, string item)
        {
            app.Do(() =>
            {
                var list = app.Find(name) as ListBox;
                // Only a ListBox or a ComboBox is expected; any other control name fails with a
                // cast exception.
                if (list != null) list.SelectedItem = item; else ((ComboBox)app.Find(name)).SelectedItem = item;
            });
        }

        static bool Holds(App app, StandIn device, string name, int value)
        {
            // Convert.ToInt32 lets the StandIn value be compared whatever numeric type it holds.
            return app.WaitFor(() => Convert.ToInt32(device.Value(name)) == value);
        }

        [Fact]
        public void CommonBlockAndDebugToolSaveWriteAndTheReadBackShows()
        {
            using (var device = new StandIn("--set DEVICE_RUN_STOP=0 --set COUNTRY_CODE_CMD_INDEX=0"))
            using (var app = new App())
            {
                app.Open(device);
                // With DEVICE_RUN_STOP at 0 the status reads Shutdown; after the run click writes
                // 1 it reads Normal Operation.
                Assert.True(app.WaitFor(() => app.Find("txtBoxOpStatus").Text == "Shutdown"));
                app.Click("btnDeviceRun");
                Assert.True(Holds(app, device, "DEVICE_RUN_STOP", 1));
                Assert.True(app.WaitFor(() => app.Find("txtBoxOpStatus").Text == "Normal Operation"));
                app.Click("btnGridTypeUs240");
                // The US 240 button writes country code 17, and its DodgerBlue colour marks it as
                // the selected grid type once read back.
                Assert.True(Holds(app, device, "COUNTRY_CODE_CMD_INDEX", 17));
                Assert.True(app.WaitFor(() => app.Find("btnGridTypeUs240").BackColor == Color.DodgerBlue));
                // main_bButtonClickedFlag falling back to false shows that the read back, not only
                // the write, completed.
                Assert.True(app.WaitFor(() => !(bool)app.Field("main_bButtonClickedFlag")), "the read back did not end the write");

                app.Select("tabPageDebugTool");
                // Save on the debug tool page goes through the same write path, writing 1 to
                // WRITE_ALL_CONFIG_INDEX.
                app.Click("btnSaveConfig");
                Assert.True(Holds(app, device, "WRITE_ALL_CONFIG_INDEX", 1));
                Assert.True(app.WaitFor(() => !(bool)app.Field("main_bButtonClickedFlag")), "the read back did not end the save");
            }
        }

        [Fact]
        public void OpenLoopPageEnablesTheChosenTestAndWritesType5As21()
        {
            using (var device = new StandIn("--set OPEN_LOOP_TEST_INDEX=4444 --set INVERTER_TYPE_INDEX=6"))
            using (var app = new App())
            {
                app.Open(device);
                app.Select("tabPageOpenLoop");
                Pick(app, "comboBoxOpenLoopTestItemSel", "Inverter open loop test");
                app.Click("btnOpenLoopTestEna");
                // Choosing the inverter open loop test and enabling it changes the register from
                // 4444 to 7777.
                Assert.True(Holds(app, device, "OPEN_LOOP_TEST_INDEX", 7777));
                Assert.True(app.WaitFor(() => app.Find("labelOpenLoopTestPageInfo").Text == "Open Loop Test is Enabled !"));
                Pick(app, "comboBoxOpenLoopPageInvType", "5");
                app.Click("btnOpenLoopPageInvTypeSet");
                // Type 5 goes to the device as 21, and the received box shows 5 again, so the page
                // maps the value both ways.
                Assert.True(Holds(app, device, "INVERTER_TYPE_INDEX", 21));
                Assert.True(app.WaitFor(() => app.Find("txtBoxOpenLoopPageReceivedType").Text == "5"));
            }
        }

        [Fact]
        public void StandAlonePageScalesTheVoltageAndRunStopWritesTheCaptionsAction()
        {
            using (var device = new StandIn("--set AC_VOLTAGE_REF_INDEX=2200 --set DEVICE_RUN_STOP=0"))
            using (var app = new App())
            {
                app.Open(device);
                app.Select("tabPageStandAlone");
                app.SetText("txtBoxStandAlonePageAcVoltRefExpected", "230.5");
                app.Click("btnStandAlonePageAcVoltRefSet1");
                // The entered volts are written in tenths: 230.5 becomes 2305, and the read back
                // shows 230.5.
                Assert.True(Holds(app, device, "AC_VOLTAGE_REF_INDEX", 2305));
                Assert.True(app.WaitFor(() => app.Find("txtBoxStandAlonePageAcVoltRef1").Text == "230.5"));

                // The caption names the action the next click takes. With the device stopped it
                // shows RUN; the click writes 1 and the caption turns to STOP; the next click
                // writes 0.
                Assert.True(app.WaitFor(() => app.Find("btnStandAlonePageRunStopSet1").Text == "RUN"));
                app.Click("btnStandAlonePageRunStopSet1");
                Assert.True(Holds(app, device, "DEVICE_RUN_STOP", 1));
                Assert.True(app.WaitFor(() => app.Find("btnStandAlonePageRunStopSet1").Text == "STOP"));
                app.Click("btnStandAlonePageRunStopSet1");
                Assert.True(Holds(app, device, "DEVICE_RUN_STOP", 0));
            }
        }

        [Fact]
        public void EmptyOrInvalidValueWarnsAndWritesNothing()
        {
            using (var device = new StandIn("--set AC_VOLTAGE_REF_INDEX=2200"))
            using (var app = new App())
            {
                app.Open(device);
                app.Select("tabPageStandAlone");
                app.SetText("txtBoxStandAlonePageAcVoltRefExpected", "");
                app.Click("btnStandAlonePageAcVoltRefSet1");
                // An empty box and text that does not parse each show a warning to be dismissed,
                // and neither starts a write.
                Assert.Equal("Input value is null, please input valid value!!!", app.TakeMessageBox());
                // A lone minus is refused too.
                foreach (string text in new[] { "23x", "-" })
                {
                    app.SetText("txtBoxStandAlonePageAcVoltRefExpected", text);
                    app.Click("btnStandAlonePageAcVoltRefSet1");
                    Assert.Contains("Input string is not valid", app.TakeMessageBox());
                }

                // Polling goes on only while nothing is being written: a write begun by either click
                // would have landed before two more cycles.
                int cycles = (int)app.Get("main_i32UpdateCycleCnt");
                // app.Get reads the counter once, while app.Field is read again on each poll of
                // WaitFor.
                Assert.True(app.WaitFor(() => (int)app.Field("main_i32UpdateCycleCnt") >= cycles + 2));
                Assert.Equal(2200, Convert.ToInt32(device.Value("AC_VOLTAGE_REF_INDEX")));
            }
        }

        [Fact]
        public void GridConnPageWritesModeAndCurrentAndARejectedWriteTimesOut()
        {
            using (var device = new StandIn("--set OPER_MODE_INDEX=3 --set DC_PV2_CURR_REF_INDEX=40 --reject DC_PV2_CURR_REF_INDEX"))
            using (var app = new App())
            {
                app.Open(device);
                app.Select("tabPageGridConn");
                Pick(app, "comboBoxGridConnPageOperModeSel", "MPPT mode");
                app.Click("btnGridConnPageModeSet");
                // Picking MPPT mode writes 5, shown back as MPPT Mode.
                Assert.True(Holds(app, device, "OPER_MODE_INDEX", 5));
                Assert.True(app.WaitFor(() => app.Find("txtBoxGridConnPageOperMode").Text == "MPPT Mode"));
                app.SetText("txtBoxGridConnPageDcCurrRef3Expected", "1.25");
                app.Click("btnGridConnPageCtlSet3");
                // Currents are written in hundredths: 1.25 becomes 125.
                Assert.True(Holds(app, device, "DC_PV3_CURR_REF_INDEX", 125));
                Assert.True(app.WaitFor(() => app.Find("txtBoxGridConnPageDcCurrRef3Received").Text == "1.25"));

                app.SetText("txtBoxGridConnPageDcCurrRef2Expected", "2");
                app.Click("btnGridConnPageCtlSet2");
                // PV2 writes are rejected, so the read back never matches. Writing stops after ten
                // tries and the page reports a timeout.
                Assert.True(app.WaitFor(() => app.Find("labelGridConnPageInfo").Text == "Configuration Timeout."));
                Assert.Equal(10, (int)app.Get("main_i32ConfTryCounter"));
                // The rejected writes leave the device at its starting value of 40.
                Assert.Equal(40, Convert.ToInt32(device.Value("DC_PV2_CURR_REF_INDEX")));
            }
        }

        [Fact]
        public void InverterSettingsPageWritesPcDateGridPvCurrentAndSaves()
        {
            using (var device = new StandIn())
            using (var app = new App())
            {
                app.Open(device);
                app.Select("tabPageInvSet");
                Pick(app, "InvSettingList", "Time setting");
                Pick(app, "comboBoxItemSel", "Date");
                DateTime now = DateTime.Now;
                app.Click("btnItemSelSet");
                // The date goes into one value: day of week in the top byte, then day of month,
                // month, and the year's last two digits in the low byte.
                Assert.True(Holds(app, device, "DATE_INDEX", ((int)now.DayOfWeek << 24) | (now.Day << 16) | (now.Month << 8) | (now.Year % 100)));

                Pick(app, "InvSettingList", "Grid selection");
                Pick(app, "comboBoxItemSel", "208V / 60Hz");
                app.Click("btnItemSelSet");
                // The 208 V / 60 Hz grid choice writes country code 15, and DC current mode writes
                // operation mode 3.
                Assert.True(Holds(app, device, "COUNTRY_CODE_CMD_INDEX", 15));

                Pick(app, "InvSettingList", "Operation mode setting");
                Pick(app, "comboBoxItemSel", "DC current mode");
                app.Click("btnItemSelSet");
                Assert.True(Holds(app, device, "OPER_MODE_INDEX", 3));
                Pick(app, "comboBoxParaSet", "PV4 current");
                app.SetText("txtBoxParaSetValue", "2.5");
                app.Click("btnParaSet");
                // The PV4 current uses the same hundredths scale: 2.5 becomes 250.
                Assert.True(Holds(app, device, "DC_PV4_CURR_REF_INDEX", 250));

                app.Click("btnInvSetPageSave");
                Assert.True(Holds(app, device, "WRITE_ALL_CONFIG_INDEX", 1));
                // The save on this page ends the same way as on the debug tool page, with the
                // clicked flag cleared after the read back.
                Assert.True(app.WaitFor(() => !(bool)app.Field("main_bButtonClickedFlag")), "the read back did not end the write");
            }
        }
    }
}
