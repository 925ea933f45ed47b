using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Sumo;
using Sumo.Engine;
using Sumo.GUI.Main;
using Xunit;

namespace Tests.Sumo
{
    /// <summary>
    /// M0: Program.Main as ./start.sh sumo runs it (-noinstall demo.dynlic sumo.ini), in an
    /// application domain of its own whose base is the test output, which holds the install
    /// folder the build copies beside Sumo.exe. The program keeps its state in statics (GSE, the
    /// undo manager, the unit palette), so a start that has ended is not repeated in the test
    /// domain.
    /// </summary>
    public class StartTests : IDisposable
    {
        readonly string _root = Path.Combine(Path.GetTempPath(), "sumostart" + Guid.NewGuid().ToString("N"));
        readonly string _config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        readonly string _install = Path.GetDirectoryName(typeof(Program).Assembly.Location) + Path.DirectorySeparatorChar;

        public StartTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "config", "Zenlania", "Calsatia26"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Runs Program.Main, while processes come and go as on a busy machine, and answers the
        /// licence window: a second start of the program beside it, then the machine code, then
        /// demo, licence server and dongle (each refused by the core stand-in), then Close. The
        /// start has cleaned the temp folder an earlier run left.
        /// </summary>
        public class Start : MarshalByRefObject
        {
            public string[] Run(string[] args)
            {
                var result = new List<string>();
                var churn = Process.Start(new ProcessStartInfo("sh", "-c \"while :; do sleep 0.01 & sleep 0.003; done\"") { UseShellExecute = false });
                bool busy = false;
                EventHandler idle = (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !(f is NoLicenseWindow) && !(f is LoadingForm)).ToList())
                    {
                        result.Add("box " + User.Message(box));
                        box.Close();
                    }
                    var window = Application.OpenForms.OfType<NoLicenseWindow>().FirstOrDefault(w => w.Visible);
                    if (busy || window == null)
                        return;
                    busy = true;
                    churn.Kill();
                    Func<string, Button> button = name => (Button)window.Controls.Find(name, true).Single();
                    result.Add("initialized " + GSE.MainForm.Initialized + ", system code " + (GSE.SystemCode != null));
                    result.Add("second start keeps the temp folder " + SecondStart(args));
                    button("bt_obtain").PerformClick();
                    result.Add("machine code " + (window.Controls.Find("tb_mic", true).Single().Text == GSE.Engine.Core.CSumo_License_Machine_Identification_Code()));
                    foreach (string name in new[] { "bt_demo", "bt_apply", "bt_network", "bt_connect", "bt_dongle" })
                    {
                        button(name).PerformClick();
                        if (name != "bt_apply" && name != "bt_network")
                            result.Add(name + " " + GSE.License.Result);
                    }
                    button("bt_close").PerformClick();
                };
                Application.Idle += idle;
                try
                {
                    Program.Main(args);
                }
                finally
                {
                    if (!churn.HasExited)
                        churn.Kill();
                }
                result.Add("ended " + GSE.MainForm.IsDisposed + " " + GSE.License.Result);
                return result.ToArray();
            }

            /// <summary>
            /// Starts the program a second time, as ./start.sh sumo does, with a file in the temp
            /// folder as a running window keeps there, and ends it once its settings are loaded
            /// (and the temp folder cleaned or left); true when the file is still there.
            /// </summary>
            static bool SecondStart(string[] args)
            {
                string kept = Path.Combine(GSE.Settings.TempDirectory, "kept"), log = Path.Combine(GSE.Settings.LogDirectory, "second.log");
                File.WriteAllText(kept, "in use");
                string line = string.Join(" ", new[] { typeof(Program).Assembly.Location }.Concat(args).Concat(new[] { "-log", log }).Select(a => "\"" + a + "\""));
                using (var second = Process.Start(new ProcessStartInfo("mono", line) { UseShellExecute = false }))
                {
                    for (var end = DateTime.Now.AddSeconds(30); DateTime.Now < end && !(File.Exists(log) && File.ReadAllText(log).Contains("Loading core"));)
                        Thread.Sleep(100);
                    second.Kill();
                }
                return File.Exists(kept);
            }
        }

        [Fact]
        public void LicenceWindowRefusesEveryChoiceAndClosingItEndsTheProgram()
        {
            string ini = Path.Combine(_root, "sumo.ini");
            File.WriteAllLines(ini, new[] { "WorkingDirectory = " + Path.Combine(_root, "work"), "Default_Language = English" });
            string stale = Path.Combine(Directory.CreateDirectory(Path.Combine(_root, "work", ".tmp", "old")).FullName, "file");
            File.WriteAllText(stale, "left by an earlier run");
            AppDomain domain = AppDomain.CreateDomain("Sumo", null, new AppDomainSetup { ApplicationBase = _install });
            var start = (Start)domain.CreateInstanceAndUnwrap(typeof(Start).Assembly.FullName, typeof(Start).FullName);
            string[] result = null;
            var thread = new Thread(() => result = start.Run(new[] { "-noinstall", Path.Combine(_install, "demo.dynlic"), ini })) { IsBackground = true };
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(2)), "the program did not end");
            AppDomain.Unload(domain);

            Assert.Equal(new[] {
                "initialized True, system code True", "second start keeps the temp folder True", "machine code True",
                "box : Error #LR_NotForThisComputer: ", "bt_demo " + LicenseTypeResult.Close,
                "box : Error #LR_NotForThisComputer: ", "bt_connect " + LicenseTypeResult.Close,
                "box : Error #LR_NotForThisComputer: ", "bt_dongle " + LicenseTypeResult.Close,
                "ended True " + LicenseTypeResult.Close }, result);
            Assert.False(File.Exists(stale), "the temp folder was not cleaned at the start");
        }
    }
}
