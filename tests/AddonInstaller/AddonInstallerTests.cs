// Aliased: the add-on installer holds its own Sumo.Support.* copies, which would clash with the main program's.
extern alias AddonInstaller;

using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using AlriBex.Support;
using Ionic.Zip;
using Xunit;
using A = AddonInstaller::AddOnInstaller;

namespace Tests.AddonInstaller
{
    public class AddonInstallerTests : IDisposable
    {
        readonly string _root = Path.Combine(Path.GetTempPath(), "addon" + Guid.NewGuid().ToString("N"));
        readonly string _config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        readonly string _ini, _work;

        /// <summary>
        /// The user's sumo.ini, as the main program keeps it, under a temp XDG_CONFIG_HOME
        /// (Mono's ApplicationData); like the -noinstall one, it lists no ProcessCodeN.
        /// </summary>
        public AddonInstallerTests()
        {
            _ini = Path.Combine(_root, "config", "Zenlania", "Calsatia26", "sumo.ini");
            _work = Path.Combine(_root, "work");
            Directory.CreateDirectory(Path.GetDirectoryName(_ini));
            File.WriteAllLines(_ini, new[] { "WorkingDirectory = " + _work });
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Runs the add-on installer's Main on the package and closes its window once the install
        /// has ended; returns the window's message and whether it shows an error.
        /// </summary>
        static Tuple<string, bool> Run(string package)
        {
            Tuple<string, bool> result = null;
            EventHandler idle = (s, e) =>
            {
                foreach (A.Form1 form in Application.OpenForms.OfType<A.Form1>().Where(f => f.Message != null).ToList())
                {
                    result = Tuple.Create(form.Message, form.Failed);
                    form.Close();
                }
            };
            Application.Idle += idle;
            try { A.Program.Main(new[] { package }); }
            finally { Application.Idle -= idle; }
            return result;
        }

        [Fact]
        public void InstallsPackageAsNextProcessCodeFolder()
        {
            string package = Path.Combine(_root, "Demo Addon.dya");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("Units/demo.xlsx", new byte[] { 1, 2, 3 });
                zip.AddEntry("readme.txt", "demo");
                zip.Save(package);
            }

            Assert.False(Run(package).Item2);
            Assert.False(Run(package).Item2);

            string folder = Path.Combine(_work, "Demo Addon");
            string[] manifest = File.ReadAllLines(Path.Combine(folder, "addon"));
            using (var md5 = MD5.Create())
                foreach (string file in new[] { Path.Combine(folder, "Units", "demo.xlsx"), Path.Combine(folder, "readme.txt") })
                {
                    string hash = BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLowerInvariant();
                    Assert.Contains(file + "\t" + hash, manifest);
                }

            // The main program's settings keep the user's own folders (their defaults) and list it
            // once, in the next free slot.
            var settings = new MixedSettingsMgr { IniPathOverride = _ini };
            settings.LoadFromCommonSense("Calsatia26");
            string local = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenlania", "Calsatia26");
            Assert.Equal(Path.Combine(local, "Custom Process Code"), settings.INI.Values["ProcessCode1"]);
            Assert.Single(settings.ProcessCodes, p => p.Path == folder && p.Active && p.INIKey == "ProcessCode3");
        }

        [Fact]
        public void PackageThatIsNotAZipIsRefused()
        {
            string package = Path.Combine(_root, "Broken.dya");
            File.WriteAllText(package, "not a zip");
            string ini = File.ReadAllText(_ini);

            var result = Run(package);

            Assert.True(result.Item2);
            Assert.StartsWith("The add-on could not be installed:", result.Item1);
            Assert.False(Directory.Exists(Path.Combine(_work, "Broken")));
            Assert.Equal(ini, File.ReadAllText(_ini));
        }
    }
}
