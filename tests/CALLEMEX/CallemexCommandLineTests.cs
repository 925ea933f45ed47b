/*
 * Runs CALLEMEX.exe and slcompiler.exe under mono as separate processes and checks the model XML
 * that CALLEMEX writes for the plant workbook. Run quotes each argument and returns the exit code
 * with both output streams. Code pulls one block section's code out of the XML, and Assigned lists
 * the variable each code line assigns. The first test checks variables, aliases and the order of
 * the integrated code, then passes the XML to slcompiler. Other tests cover the Process code
 * folder layout, -addpath and -nosort, text before Codelocation, and usage and file errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Tests.CALLEMEX
{
    /// <summary>
    /// CALLEMEX.exe run under mono on the plant instance plant.xlsx: units R2 and R1 of
    /// reactor.xlsx over model.xlsm, with a pipe from R1..out to R2..in.
    /// </summary>
    public class CallemexCommandLineTests : IDisposable
    {
        /// <summary>
        /// The executables and the CALLEMEX data folder sit next to the test assembly. This folder
        /// is also every run's working directory, so relative paths like CALLEMEX/plant.xlsx
        /// resolve from it.
        /// </summary>
        private static readonly string Bin = Path.GetDirectoryName(typeof(CallemexCommandLineTests).Assembly.Location);
        private static readonly string Data = Path.Combine(Bin, "CALLEMEX");
        /// <summary>
        /// Group 1 captures the assigned variable, and an optional index such as [i-1] is skipped.
        /// Lines like "for (..." or "}" do not match, because the name must be followed directly by
        /// an optional index and then " = ".
        /// </summary>
        private static readonly Regex Assignment = new Regex(@"^(\w+)(\[[^\]]*\])? = ");
        private readonly string temp = Path.Combine(Path.GetTempPath(), "callemex-" + Guid.NewGuid().ToString("N"));

        public CallemexCommandLineTests() => Directory.CreateDirectory(temp);

        public void Dispose() => Directory.Delete(temp, true);

        private static (int Code, string Out, string Error) Run(string exe, params string[] args)
        {
            // Every argument, the executable path included, is wrapped in double quotes so that
            // paths containing spaces, such as "Process code", stay as one argument.
            var arguments = string.Join(" ", new[] { Path.Combine(Bin, exe) }.Concat(args).Select(a => "\"" + a + "\""));
            var info = new ProcessStartInfo("mono", arguments) { WorkingDirectory = Bin, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                // Stdout is read asynchronously while stderr is read to the end. A child that
                // fills either pipe therefore cannot stall waiting on the other, and WaitForExit
                // comes only after both reads.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output.Result, error);
            }
        }

        /// <summary>
        /// Single throws unless exactly one block has the given name and exactly one of its block
        /// sections has the given id.
        /// </summary>
        private static string Code(XDocument xml, string block, string section)
        {
            return xml.Descendants("block").Single(b => (string)b.Attribute("name") == block)
                .Elements("blocksection").Single(s => (string)s.Attribute("id") == section).Element("code").Value;
        }

        /// <summary>
        /// Lines whose group is empty assign nothing and are dropped. Repeats are kept, so Mode
        /// appears twice, once from the if branch and once from the else branch.
        /// </summary>
        private static string[] Assigned(string code) => code.Split('\n').Select(l => Assignment.Match(l).Groups[1].Value).Where(n => n != "").ToArray();

        [Fact]
        public void TranslatesPlantInstance()
        {
            string xmlFile = Path.Combine(temp, "plant.xml");
            // With -trace 2 the standard output is expected to include the unit count and the line
            // count for each unit, as checked below.
            var (code, output, error) = Run("CALLEMEX.exe", "CALLEMEX/plant.xlsx", xmlFile, "-trace", "2");
            // The assertion message is the tool's stderr, so a failed run shows why CALLEMEX
            // failed.
            Assert.True(code == 0, error);
            Assert.Contains("units 3/3", output);
            Assert.Contains("R1 Code: 12 lines", output);

            var xml = XDocument.Load(xmlFile);
            var variables = xml.Descendants("variable").ToDictionary(v => (string)v.Attribute("cname"));
            string Attribute(string cname, string name) => (string)variables[cname].Attribute(name);
            Assert.Equal("100", Attribute("Sumo__Plant__param__Q", "value"));
            Assert.Equal("6", Attribute("Sumo__Plant__param__model__mu", "value"));
            // N is declared INT and is used as the loop bound in the integrated code checked
            // further down.
            Assert.Equal("INT", Attribute("Sumo__Plant__R1__param__N", "datatype"));
            // Component G_D and parameter KLa need attribute Aeration, which R1 sets False.
            Assert.Equal(new[] { "Sumo__Plant__R1__S_A", "Sumo__Plant__R1__S_B", "Sumo__Plant__R1__X_C" },
                variables.Keys.Where(v => v.StartsWith("Sumo__Plant__R1__") && Attribute(v, "role") == "StateVariable"));
            Assert.False(variables.ContainsKey("Sumo__Plant__R1__param__KLa"));
            // Each state variable names its derivative through dependsOn, and that derivative
            // carries the role Derivative.
            Assert.Equal("Sumo__Plant__R1__dt__S_A", Attribute("Sumo__Plant__R1__S_A", "dependsOn"));
            Assert.Equal("Derivative", Attribute("Sumo__Plant__R1__dt__S_A", "role"));
            // C is declared as a REALARRAY with dimension 3.
            Assert.Equal(("REALARRAY", "3"), (Attribute("Sumo__Plant__R1__C", "datatype"), Attribute("Sumo__Plant__R1__C", "dimension")));
            // R2 reads through its inlet what R1 writes to its outlet, which the pipe P1 names too;
            // no pipe feeds R1's inlet.
            var aliases = xml.Descendants("alias").ToDictionary(a => (string)a.Attribute("cname"), a => (string)a.Parent.Attribute("cname"));
            // The map goes from each alias cname to the cname of the variable that holds it. The
            // whole dictionary must match, so these two aliases are the only ones.
            Assert.Equal(new Dictionary<string, string> { ["Sumo__Plant__R2__in__Q"] = "Sumo__Plant__R1__out__Q", ["Sumo__Plant__P1__Q"] = "Sumo__Plant__R1__out__Q" }, aliases);
            // R1's inlet has no feeding pipe, so it stays a variable of its own with value 0.
            Assert.Equal("0", Attribute("Sumo__Plant__R1__in__Q", "value"));

            var integrated = Code(xml, "Integrated", "1");
            // Each line comes after the lines that assign what it reads; R2 after R1 through the pipe.
            var lines = integrated.Split('\n');
            // Records the index of the first line that assigns each variable. Later reassignments,
            // such as Mode in the else branch, do not move it.
            var writers = new Dictionary<string, int>();
            for (int i = 0; i < lines.Length; i++)
            {
                var assigned = Assignment.Match(lines[i]).Groups[1].Value;
                if (assigned != "" && !writers.ContainsKey(assigned))
                    writers[assigned] = i;
            }
            for (int i = 0; i < lines.Length; i++)
            {
                // The text after the assignment prefix is scanned for identifiers, and each alias
                // is mapped to its variable. R2 reading Sumo__Plant__R2__in__Q therefore counts as
                // reading R1's out__Q. Identifiers that no line assigns, such as parameters or the
                // word int, always pass.
                foreach (Match read in Regex.Matches(lines[i].Substring(Assignment.Match(lines[i]).Length), @"[A-Za-z_]\w*"))
                {
                    var name = aliases.TryGetValue(read.Value, out var variable) ? variable : read.Value;
                    // A read on the very line of the first assignment passes, so a line that reads
                    // its own target is not flagged.
                    Assert.True(!writers.TryGetValue(name, out int writer) || writer <= i, $"'{lines[i]}' reads {name} before it is assigned");
                }
            }
            // The loop over 1 to N is written with the zero-based index i-1.
            Assert.Contains("for (int i = 1; i <= Sumo__Plant__R1__param__N; i += 1) {\nSumo__Plant__R1__C[i-1] = Sumo__Plant__R1__HRT*i;\n}\n", integrated);
            Assert.Contains("// if block start\nif(Sumo__Plant__R1__Total>1){\nSumo__Plant__R1__Mode = 1;\n}\nelse{\nSumo__Plant__R1__Mode = 0;\n}\n// if block end\n", integrated);

            // The generated XML must also be accepted by slcompiler, which writes plant.dll and
            // variables.var into temp.
            Assert.Equal(0, Run("slcompiler.exe", xmlFile, "-o", Path.Combine(temp, "plant.dll"), "-srcdir", temp).Code);
        }

        [Fact]
        public void PlantInstancesFolderAddPathAndNoSort()
        {
            // The instance lies under "Process code/Plant instances", and only plant.xlsx is
            // copied there. The workbooks it refers to are missing until -addpath names the data
            // folder.
            string processCode = Path.Combine(temp, "Process code");
            string instance = Path.Combine(Directory.CreateDirectory(Path.Combine(processCode, "Plant instances")).FullName, "plant.xlsx");
            File.Copy(Path.Combine(Data, "plant.xlsx"), instance);

            // Without -addpath the model workbook is not found, so the run exits with code 1 and
            // the error names the model file.
            var missing = Run("CALLEMEX.exe", instance);
            Assert.Equal(1, missing.Code);
            Assert.StartsWith("File missing: model.", missing.Error);

            var (code, output, error) = Run("CALLEMEX.exe", instance, "-nosort", "-addpath", Data);
            Assert.True(code == 0, error);
            string xmlFile = Path.Combine(processCode, "plant.xml");
            // With no output argument, plant.xml is written to the process code root, and its path
            // is the only thing printed.
            Assert.Equal(xmlFile, output.Trim());
            // Lists each unit's assignments in this order: the derivatives, the outlet flow, Rate,
            // HRT, Total, C, and Mode twice for the if and else branches. With -nosort, R2 comes
            // before R1.
            var written = new[] { "dt__S_A", "dt__S_B", "dt__X_C", "out__Q", "Rate", "HRT", "Total", "C", "Mode", "Mode" };
            Assert.Equal(written.Select(n => "Sumo__Plant__R2__" + n).Concat(written.Select(n => "Sumo__Plant__R1__" + n)),
                Assigned(Code(XDocument.Load(xmlFile), "Integrated", "1")));
        }

        [Fact]
        public void TextBeforeTheCodeLocationListIsSkipped()
        {
            string processCode = Path.Combine(temp, "Process code");
            string instance = Path.Combine(Directory.CreateDirectory(Path.Combine(processCode, "Plant instances")).FullName, "plant.xlsx");
            File.Copy(Path.Combine(Data, "plant.xlsx"), instance);
            File.Copy(Path.Combine(Data, "model.xlsm"), Path.Combine(processCode, "model.xlsm"));
            using (var zip = Ionic.Zip.ZipFile.Read(Path.Combine(Data, "reactor.xlsx")))
            {
                string strings;
                using (var reader = new StreamReader(zip["xl/sharedStrings.xml"].OpenReader()))
                {
                    strings = reader.ReadToEnd();
                }
                // Only the shared-strings part of the copied reactor.xlsx is changed, so that text
                // comes before Codelocation(Integrated) in the same cell. The Rate lines of both
                // units must still land in the Integrated block.
                zip.UpdateEntry("xl/sharedStrings.xml", strings.Replace("Codelocation(Integrated)", "Rates, per day; Codelocation(Integrated)"));
                zip.Save(Path.Combine(processCode, "reactor.xlsx"));
            }

            // No -addpath is given, because every workbook now sits in the process code folder.
            var (code, _, error) = Run("CALLEMEX.exe", instance);
            Assert.True(code == 0, error);
            var assigned = Assigned(Code(XDocument.Load(Path.Combine(processCode, "plant.xml")), "Integrated", "1"));
            Assert.Contains("Sumo__Plant__R1__Rate", assigned);
            Assert.Contains("Sumo__Plant__R2__Rate", assigned);
        }

        [Theory]
        [InlineData(new string[0], "Usage:")]
        [InlineData(new[] { "-nosort", "CALLEMEX/plant.xlsx" }, "Usage:")]
        [InlineData(new[] { "missing.xlsx" }, "File missing: missing.xlsx.")]
        [InlineData(new[] { "{data}/plant.xlsx" }, "The process code path cannot be determined from: {data}/plant.xlsx.")]
        public void UsageAndFileErrors(string[] args, string message)
        {
            // "{data}" is replaced by the data folder in both the arguments and the expected
            // message, because InlineData accepts only constants. Every case must exit with code 1
            // and start stderr with the given text.
            var (code, _, error) = Run("CALLEMEX.exe", args.Select(a => a.Replace("{data}", Data)).ToArray());
            Assert.Equal(1, code);
            Assert.StartsWith(message.Replace("{data}", Data), error);
        }
    }
}
