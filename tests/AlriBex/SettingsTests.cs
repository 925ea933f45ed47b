/*
 * Checks three AlriBex.Support settings helpers against files written to a fresh temp folder,
 * which Dispose deletes. The first test covers INIManager's load and save round trip. The second
 * covers SumoConverter's lenient parsing of numbers, units, dates and booleans. The third covers
 * MixedSettingsMgr reading process-code folders through an INI path override. xUnit builds a new
 * instance for each test, so every test gets its own folder.
 */
using System;
using System.IO;
using System.Linq;
using AlriBex.Support;
using Xunit;

namespace Tests.AlriBex
{
    public class SettingsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "alribex-" + Guid.NewGuid().ToString("N"));

        public SettingsTests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }

        [Fact]
        public void IniReadsValuesAndCommentsKeepsDefaultsAndSavesForReload()
        {
            var ini = new INIManager();
            // These defaults are registered before loading. Kept is absent from the file, so it
            // keeps both its value and its comment. Over is in the file, so its value and comment
            // are both replaced.
            ini.AddCommentedValue("Kept", "1", "default comment");
            ini.AddCommentedValue("Over", "old", "old comment");
            string file = Path.Combine(_dir, "sub", "a.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Each line tests one parsing rule. The first has a value followed by a '#' comment,
            // the second has no spaces around '=', and the third has two '=' signs and is
            // rejected, as the Broken assertion shows. The last line has no '=' at all and must
            // not stop the load.
            File.WriteAllLines(file, new[] { "Over = 5 # new comment", "Plain=x", "Broken = a = b", "no equals" });

            ini.LoadINI(file);
            Assert.Equal("1", ini.Values["Kept"]);
            Assert.Equal("5", ini.Values["Over"]);
            Assert.Equal("new comment", ini.Comments["Over"]);
            Assert.Equal("x", ini.GetString("Plain"));
            Assert.False(ini.Values.ContainsKey("Broken"));
            // Plain holds "x", which is not an integer, so the supplied default of 7 comes back.
            Assert.Equal(7, ini.GetInteger("Plain", 7));
            Assert.Equal("dflt", ini.GetString("Missing", "dflt"));

            string saved = Path.Combine(_dir, "out", "b.ini");
            // The out folder does not exist yet, so SaveINI must create it. The reload must
            // reproduce every value, along with the default comment on Kept.
            ini.SaveINI(saved);
            var again = new INIManager();
            again.LoadINI(saved);
            Assert.Equal(ini.Values, again.Values);
            Assert.Equal("default comment", again.Comments["Kept"]);
        }

        [Fact]
        public void ConverterReadsNumbersUnitsCoreDatesAndBooleans()
        {
            // A comma is accepted as the decimal separator. Text that is not a number gives NaN,
            // while an empty string gives the supplied default.
            Assert.Equal(1.5, SumoConverter.ToDouble("1,5"));
            Assert.True(double.IsNaN(SumoConverter.ToDouble("abc")));
            Assert.Equal(2.0, SumoConverter.ToDouble("", 2.0));
            // "nan" does not parse as a number, even though ToString(NaN) produces "nan".
            Assert.False(SumoConverter.DoubleTryParse("nan", out _));
            Assert.Equal("nan", SumoConverter.ToString(double.NaN));
            Assert.Equal(3, SumoConverter.ToInt("x", 3));

            // The number and the unit after the space are split apart, giving 12.5 and "kg/d".
            SumoConverter.ToDoubleWithUnits("12.5 kg/d", 0, out double value, out string unit);
            Assert.Equal(12.5, value);
            Assert.Equal("kg/d", unit);

            // Core dates use slashes. An impossible month or day gives DateTime.MinValue instead
            // of throwing.
            Assert.Equal(new DateTime(2022, 3, 15), SumoConverter.FromCoreDate("2022/03/15"));
            Assert.Equal(DateTime.MinValue, SumoConverter.FromCoreDate("2022-13-40"));

            Assert.True(SumoConverter.ToBool("True"));
            Assert.True(SumoConverter.ToBool("1"));
            Assert.False(SumoConverter.ToBool("0"));
            // Only "True" and "1" count as true here; "yes" does not.
            Assert.False(SumoConverter.ToBool("yes"));
        }

        [Fact]
        public void CommonSenseSettingsReadProcessCodeFoldersFromTheIniOverride()
        {
            // This folder holds a file named addon, and that marks it as an add-on in the Source
            // assertion below.
            string addon = Path.Combine(_dir, "Addon");
            Directory.CreateDirectory(addon);
            File.WriteAllText(Path.Combine(addon, "addon"), "");
            string ini = Path.Combine(_dir, "sumo.ini");
            // There is no ProcessCode3, so ProcessCode4 after the gap is expected to be ignored.
            File.WriteAllLines(ini, new[]
            {
                "WorkingDirectory = " + _dir,
                "ProcessCode1 = " + Path.Combine(_dir, "Custom"),
                "ProcessCode2 = " + addon,
                "ProcessCode2_Active = false",
                "ProcessCode4 = " + Path.Combine(_dir, "AfterGap"),
            });

            var settings = new MixedSettingsMgr { IniPathOverride = ini };
            settings.LoadFromCommonSense("Tests");

            // BuildPath equals InstallPath, and the log folder is Logs under the WorkingDirectory
            // given in the INI.
            Assert.Equal(settings.InstallPath, settings.BuildPath);
            Assert.Equal(Path.Combine(_dir, "Logs"), settings.LogDirectory);
            // The first entry has an empty INIKey and is the built-in Process code folder under
            // BuildPath. After it come the INI entries in key order, up to the gap.
            Assert.Equal(new[] { "", "ProcessCode1", "ProcessCode2" }, settings.ProcessCodes.Select(p => p.INIKey));
            Assert.Equal(Path.Combine(settings.BuildPath, "Process code"), settings.ProcessCodes[0].Path);
            Assert.Equal(ProcessCodeSource.Custom, settings.ProcessCodes[1].Source);
            Assert.Equal(ProcessCodeSource.AddOn, settings.ProcessCodes[2].Source);
            // The setting ProcessCode2_Active = false is carried over as Active being false.
            Assert.False(settings.ProcessCodes[2].Active);
        }
    }
}
