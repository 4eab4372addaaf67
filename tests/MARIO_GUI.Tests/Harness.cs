using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MARIO_GUI.Tests
{
    /// <summary>
    /// The device stand-in (stubs/inverter_sim.py) on its own pseudo-terminal, for one test.
    /// </summary>
    sealed class StandIn : IDisposable
    {
        /// <summary>
        /// The static counter combined with the process id gives each StandIn its own link path,
        /// e.g. process 4242 first gets /dev/ttyUSB424210.
        /// </summary>
        static int next = 10;
        public readonly string Link = "/dev/ttyUSB" + Process.GetCurrentProcess().Id + next++;
        public readonly string StatePath = Path.GetTempFileName();
        readonly Process process;

        public static string Root()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "inverter_sim.py")))
            {
                // Trimming a trailing slash makes GetDirectoryName drop the last folder instead of
                // only the slash.
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }

        public StandIn(params string[] args)
        {
            // The arguments are joined with spaces, so one string may carry several options; the
            // script path is relative to Root.
            var info = new ProcessStartInfo("python3", "stubs/inverter_sim.py --link " + Link + " --state " + StatePath + " " + string.Join(" ", args));
            info.WorkingDirectory = Root();
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            process = Process.Start(info);
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("READY")) { }
            Assert.NotNull(line);
        }

        /// <summary>The stand-in's state file: values, access level, boot loaders, BIN image, registers.</summary>
        public Dictionary<string, object> State()
        {
            string text = File.ReadAllText(StatePath);
            return text == "" ? new Dictionary<string, object>() : (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(text);
        }

        public object Value(string name)
        {
            var values = State();
            return values.ContainsKey("values") ? ((Dictionary<string, object>)values["values"])[name] : null;
        }

        public void ToggleSilent()
        {
            Process.Start("kill", "-USR1 " + process.Id).WaitForExit();
        }

        public void Dispose()
        {
            // SIGTERM lets the stand-in remove its link.
            Process.Start("kill", process.Id.ToString()).WaitForExit();
            if (!process.WaitForExit(5000))
            {
                process.Kill();
            }
            File.Delete(StatePath);
        }
    }

    /// <summary>
    /// The program's main window, created as Main creates it, on a UI thread with its own
    /// message loop; the test thread reads and clicks through that thread.
    /// </summary>
    sealed class App : IDisposable
    {
        /// <summary>
        /// Created once by the first App and reused, so every later App reaches the same UI thread
        /// through it.
        /// </summary>
        static Form host;
        public readonly FormMain Form;

        public App()
        {
            if (host == null)
            {
                var ready = new ManualResetEvent(false);
                var thread = new Thread(() =>
                {
                    host = new Form();
                    // Reading Handle forces the handle to exist before ready is set, since
                    // BeginInvoke needs one.
                    IntPtr handle = host.Handle;
                    ready.Set();
                    Application.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                ready.WaitOne();
            }
            Form = Run(() => { var form = new FormMain(); form.Show(); return form; });
        }

        public T Run<T>(Func<T> func)
        {
            // Waits at most 30 s for the UI thread to run func, so a blocked thread gives a
            // TimeoutException instead of a hung test.
            IAsyncResult result = host.BeginInvoke(func);
            if (!result.AsyncWaitHandle.WaitOne(30000))
            {
                throw new TimeoutException("the window's thread did not answer");
            }
            return (T)host.EndInvoke(result);
        }

        public void Do(Action action)
        {
            Run(() => { action(); return 0; });
        }

        /// <summary>Queues a click; a message box it opens does not block the test.</summary>
        public void Click(string name)
        {
            host.BeginInvoke(new Action(() => ((Button)Find(name)).PerformClick()));
        }

        public void Select(string page)
        {
            Do(() => ((TabControl)Find("tabControl1")).SelectedTab = (TabPage)Find(page));
        }

        public Control Find(string name)
        {
            // Searches the form's control tree recursively, then falls back to a FormMain field of
            // that name; neither lookup switches threads, so callers use it inside Run or Do.
            Control[] found = Form.Controls.Find(name, true);
            return found.Length > 0 ? found[0] : (Control)Field(name);
        }

        public string Text(string name)
        {
            return Run(() => Find(name).Text);
        }

        public void SetText(string name, string text)
        {
            Do(() => Find(name).Text = text);
        }

        public object Field(string name)
        {
            return typeof(FormMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(Form);
        }

        public object Get(string name)
        {
            return Run(() => Field(name));
        }

        /// <summary>
        /// Each check runs on the UI thread, 50 ms apart. Returning false at the deadline lets
        /// callers assert either outcome, including that something does not happen.
        /// </summary>
        public bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (Run(condition))
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>Opens the stand-in's port from the port box and the Open button.</summary>
        public void Open(StandIn device, string id = "1")
        {
            SetText("cmbPort", device.Link);
            SetText("cmbId", id);
            Click("btnOpen");
            Assert.True(WaitFor(() => ((System.IO.Ports.SerialPort)Field("comport")).IsOpen), "the port did not open");
        }

        /// <summary>Waits for a message box, closes it and returns its text.</summary>
        public string TakeMessageBox(int seconds = 10)
        {
            string text = null;
            WaitFor(() =>
            {
                foreach (Form open in Application.OpenForms)
                {
                    // A form counts as the message box only if it has a private msgbox_text field
                    // and is visible; text stays null when none appears in time.
                    FieldInfo field = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (field != null && open.Visible)
                    {
                        text = (string)field.GetValue(open);
                        open.Close();
                        return true;
                    }
                }
                return false;
            }, seconds);
            return text;
        }

        public void Dispose()
        {
            // Runs on the UI thread; the shared host form and its thread stay alive for the next
            // App.
            Do(() =>
            {
                ((System.IO.Ports.SerialPort)Field("comport")).Close();
                ((Form)Field("FirmwareUpdate")).Dispose();
                Form.Dispose();
            });
        }
    }
}
