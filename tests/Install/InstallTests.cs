/*
 * Runs the installer and then its uninstaller under Mono as child processes. Each process gets
 * HOME and XDG_CONFIG_HOME inside a temp folder for each test, so the test can read back the
 * files, the sumo.ini and Mono's file registry they write, and remove them with the folder.
 * Registry maps a key path onto Mono's values.xml layout. The other tests call the installer's
 * path page and main form in process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Ionic.Zip;
using Xunit;
using I = global::Install;
using P = global::Install.Pages;

namespace Tests.Install
{
    public class InstallTests : IDisposable
    {
        // Only ASCII letters and digits: the path page refuses anything else.
        readonly string _root = Path.Combine(Path.GetTempPath(), "install" + Guid.NewGuid().ToString("N"));

        public InstallTests() { Directory.CreateDirectory(Path.Combine(_root, "home")); }

        public void Dispose() { Directory.Delete(_root, true); }

        /// <summary>
        /// Runs Install.exe (or the installed uninstall.exe) under Mono as a user starts it, with
        /// its own HOME, so the settings and Mono's file registry it writes stay in the temp folder.
        /// </summary>
        void RunInstaller(string args, string exe = null)
        {
            var psi = new ProcessStartInfo("mono", "\"" + (exe ?? typeof(I.Form1).Assembly.Location) + "\" " + args)
            {
                UseShellExecute = false,
                WorkingDirectory = _root,
            };
            // Both variables point into _root, so Mono's registry under ~/.mono and sumo.ini under
            // .config are written where Registry and the ini check look for them.
            psi.EnvironmentVariables["HOME"] = Path.Combine(_root, "home");
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_root, "home", ".config");
            using (Process p = Process.Start(psi))
            {
                // After two minutes a hung process is killed, so the assert below fails instead of
                // the test waiting forever.
                if (!p.WaitForExit(120000))
                    p.Kill();
                Assert.True(p.HasExited && p.ExitCode == 0, "Install.exe " + args);
            }
        }

        /// <summary>
        /// A value of Mono's file registry under the temp HOME, or null.
        /// </summary>
        string Registry(string key, string name)
        {
            // Mono stores each key as nested folders of lower-cased segments with a values.xml
            // file; for example, SOFTWARE\A\PATHS becomes
            // home/.mono/registry/CurrentUser/software/a/paths/values.xml.
            string file = Path.Combine(new[] { _root, "home", ".mono", "registry", "CurrentUser" }.Concat(key.ToLowerInvariant().Split('\\')).Concat(new[] { "values.xml" }).ToArray());
            if (!File.Exists(file))
                return null;
            // Returns the first value element whose name attribute equals name, or null when none
            // does.
            return XDocument.Load(file).Root.Elements("value").Where(v => (string)v.Attribute("name") == name).Select(v => v.Value).FirstOrDefault();
        }

        [Fact]
        public void SilentInstallThenUninstall()
        {
            string prog = Path.Combine(_root, "prog"), work = Path.Combine(_root, "work");
            string ini = Path.Combine(_root, "home", ".config", "Zenlania", "Calsatia26", "sumo.ini");

            // The last field holds the program and working folders separated by a semicolon, the
            // same form the path page is given below.
            RunInstaller("config \"1|ok|ok|tome|" + prog + ";" + work + "\" exitonfinish");

            // Each line of data is a full path, a tab and an MD5. Every non-directory entry of the
            // embedded install zip must be listed with the MD5 of its copy on disk.
            string[] data = File.ReadAllLines(Path.Combine(prog, "build", "mingw", "bin", "data"));
            using (ZipFile zip = ZipFile.Read(new MemoryStream(I.Properties.Resources.install)))
                foreach (ZipEntry entry in zip.Entries.Where(e => !e.IsDirectory))
                {
                    string file = Path.GetFullPath(Path.Combine(prog, entry.FileName));
                    Assert.Contains(file + "\t" + I.DConv.MD5ofFile(file), data);
                }
            string[] local = File.ReadAllLines(Path.Combine(prog, "build", "mingw", "bin", "local"));
            Assert.Contains(Path.Combine(work, "Custom Process Code") + "/\tDIR", local);
            Assert.True(Directory.Exists(Path.Combine(work, "Custom Process Code")));
            // An ini line may carry a # comment after its value, so the line is split on both =
            // and #.
            Assert.Contains(File.ReadAllLines(ini), l => l.StartsWith("WorkingDirectory") && l.Split('=', '#')[1].Trim() == work);

            // What the main program reads: Software\Zenlania\<Constants.Versioning.RegistryVersion>.
            Assert.Equal(prog, Registry(@"SOFTWARE\Zenlania\Calsatia26\PATHS", "INST"));
            Assert.Equal(prog, Registry(@"SOFTWARE\Zenlania\Calsatia26\Core", "buildPath"));
            Assert.Equal("\"" + Path.Combine(prog, "Sumo.exe") + "\" \"%1\"", Registry(@"Software\Classes\Dynamizu.Project\shell\open\command", ""));
            Assert.True(File.Exists(Path.Combine(_root, "Zenlania", "Dynamizu26", "Dynamizu26.lnk")));
            // What the uninstaller's welcome page names as the installed version.
            Assert.Equal(I.Utility.VersionNumber, File.ReadLines(Path.Combine(prog, "versioninfo.txt")).First());

            // The installed uninstall.exe removes itself and the folder through cmd.exe once it has ended.
            RunInstaller("config \"1|ok\" exitonfinish", Path.Combine(prog, "uninstall.exe"));
            // Polls every 100 ms, for up to ten seconds, for the removal that runs after
            // uninstall.exe has exited.
            for (int i = 0; i < 100 && Directory.Exists(prog); i++)
                System.Threading.Thread.Sleep(100);
            Assert.False(Directory.Exists(prog));

            // Every path listed in data or local, taken from the part before the tab, must now be
            // gone, whether it was a file or a folder.
            Assert.All(data.Concat(local), l => Assert.False(File.Exists(l.Split('\t')[0]) || Directory.Exists(l.Split('\t')[0])));
            Assert.False(Directory.Exists(work));
            Assert.False(File.Exists(ini));
            Assert.Null(Registry(@"SOFTWARE\Zenlania\Calsatia26\PATHS", "INST"));
            Assert.Null(Registry(@"Software\Classes\.mizu", ""));
            Assert.False(Directory.Exists(Path.Combine(_root, "Zenlania")));
        }

        [Fact]
        public void PathPageRefusesNonAsciiFolder()
        {
            var info = new P.StateInfo(P.PathPage.Instance);
            // A folder name containing ü leaves NextState on the path page. An ASCII-only name
            // moves on to the installing page.
            P.PathPage.Instance.Init(null, info, Path.Combine(_root, "Zürich") + ";" + Path.Combine(_root, "work"));
            Assert.Same(P.PathPage.Instance, info.NextState);

            P.PathPage.Instance.Init(null, info, Path.Combine(_root, "prog") + ";" + Path.Combine(_root, "work"));
            Assert.Same(P.InstallingPage.Instance, info.NextState);
        }

        [Fact]
        public void LanguagePageIsSkippedWithOneLanguage()
        {
            // CommandConfig is static, so it is cleared before and after this test to keep state
            // from other tests out of this one, and to keep this one's state out of them.
            I.Utility.CommandConfig = null;
            using (var form = new I.Form1())
            {
                form.Show();
                var state = (P.StateInfo)typeof(I.Form1).GetField("_state", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Assert.Same(P.WelcomePage.Instance, state.State);
                form.Close();
            }
            I.Utility.CommandConfig = null;
        }
    }
}
