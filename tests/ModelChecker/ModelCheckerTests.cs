/*
 * Tests the model checker window on a fake install that the constructor builds. The install is a
 * temp folder holding the checker unit workbook and copies of sumocore.dll and slcompiler.exe.
 * Registry values INST and buildPath point at that folder, and a sumo.ini under a temp
 * XDG_CONFIG_HOME names a working folder and a custom process-code folder. Each test opens Form1,
 * drops a copy of Checked.xlsm on its SumoTool, then checks the InitPage's CheckState and the box
 * captions that CloseBoxes caught on Application.Idle. Rewrite edits workbook XML parts to build
 * the models that must be refused.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Ionic.Zip;
using Microsoft.Win32;
using ModelChecker;
using ModelChecker.Pages;
using SumoGUITools.Controls;
using Xunit;

namespace Tests.ModelChecker
{
    public class ModelCheckerTests : IDisposable
    {
        /// <summary>
        /// Relative to HKEY_CURRENT_USER; Dispose deletes the whole subtree under it.
        /// </summary>
        const string Key = @"Software\Zenlania\Calsatia26";
        readonly string _root = Path.Combine(Path.GetTempPath(), "modelchecker" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The previous XDG_CONFIG_HOME and working directory are captured here so Dispose can
        /// restore both after the test.
        /// </summary>
        readonly string _config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        readonly string _cwd = Environment.CurrentDirectory;
        /// <summary>
        /// Test data sits in a ModelChecker folder beside the test assembly. Its parent holds the
        /// checker unit and the two binaries copied below.
        /// </summary>
        readonly string _data = Path.Combine(Path.GetDirectoryName(typeof(ModelCheckerTests).Assembly.Location), "ModelChecker");
        readonly string _install, _custom;
        readonly List<string> _boxes = new List<string>();

        /// <summary>
        /// A registry install of the main program as the installer leaves it: INST and buildPath
        /// name a folder with the core and compiler stand-ins and the test unit as its
        /// "Model checker PU.xlsx"; sumo.ini (under a temp XDG_CONFIG_HOME) names the working
        /// folder and a custom process-code folder.
        /// </summary>
        public ModelCheckerTests()
        {
            _install = Path.Combine(_root, "install");
            _custom = Path.Combine(_root, "custom");
            Directory.CreateDirectory(Path.Combine(_install, "Process code", "Tools"));
            Directory.CreateDirectory(_custom);
            File.Copy(Path.Combine(_data, "..", "Process code", "Tools", "Model checker PU.xlsx"), Path.Combine(_install, "Process code", "Tools", "Model checker PU.xlsx"));
            foreach (string file in new[] { "sumocore.dll", "slcompiler.exe" })
                File.Copy(Path.Combine(_data, "..", file), Path.Combine(_install, file));
            string ini = Path.Combine(_root, "config", "Zenlania", "Calsatia26", "sumo.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(ini));
            // The working folder is where the first test finds .tmp/modelchecker.log. ProcessCode1
            // is the folder the refusal test fills with a model of the same name.
            File.WriteAllLines(ini, new[] { "WorkingDirectory = " + Path.Combine(_root, "work"), "ProcessCode1 = " + _custom });
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
            Registry.SetValue(@"HKEY_CURRENT_USER\" + Key + @"\PATHS", "INST", _install);
            Registry.SetValue(@"HKEY_CURRENT_USER\" + Key + @"\Core", "buildPath", _install);
            // Modal boxes that the pages raise are closed on an idle tick, so a box cannot block
            // the test waiting for a click.
            Application.Idle += CloseBoxes;
        }

        public void Dispose()
        {
            Application.Idle -= CloseBoxes;
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
            Environment.CurrentDirectory = _cwd;
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Closes the message boxes the pages raise and keeps their captions.
        /// </summary>
        void CloseBoxes(object sender, EventArgs e)
        {
            // ToList copies the forms first, because closing one changes Application.OpenForms
            // while it is being enumerated.
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                // Only the caption is kept; the tests compare the list with one or two "Error"
                // entries, or expect it to be empty.
                _boxes.Add(box.Text);
                box.Close();
            }
        }

        static SumoTool Start(out Form1 form)
        {
            form = new Form1();
            form.Show();
            Application.DoEvents();
            return form.Controls.OfType<SumoTool>().Single();
        }

        /// <summary>
        /// A file dropped on the tool, as Mono's X11 drag and drop hands it on.
        /// </summary>
        static void Drop(SumoTool tool, string file)
        {
            // The data object holds a string array under FileDrop. OnDragDrop is protected, hence
            // the reflection call made directly on the tool.
            var e = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move);
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tool, new object[] { e });
        }

        string Model(string folder)
        {
            Directory.CreateDirectory(folder);
            // Each call copies a fresh Checked.xlsm, so two folders can hold models with the same
            // file name.
            string model = Path.Combine(folder, "Checked.xlsm");
            File.Copy(Path.Combine(_data, "Checked.xlsm"), model);
            return model;
        }

        /// <summary>
        /// Edits one XML part of a workbook as text.
        /// </summary>
        static void Rewrite(string file, string part, Func<string, string> edit)
        {
            using (var zip = ZipFile.Read(file))
            {
                using (var ms = new MemoryStream())
                {
                    // Extract writes the entry into the stream. UpdateEntry with a string replaces
                    // the part's content, and Save writes the archive back to the same file.
                    zip[part].Extract(ms);
                    zip.UpdateEntry(part, edit(Encoding.UTF8.GetString(ms.ToArray())));
                }
                zip.Save();
            }
        }

        static DataGridView Grid(Control tool, string name) => tool.Controls.Find(name, true).OfType<DataGridView>().First();

        [Fact]
        public void DroppedModelIsTranslatedCompiledRunAndShownInTables()
        {
            SumoTool tool = Start(out Form1 form);
            var init = (InitPage)tool.State;

            Drop(tool, Model(Path.Combine(_root, "models")));
            Assert.Equal(InitPage.CheckState.Ok, init.StateCheck);
            Assert.True(File.Exists(Path.Combine(init.tmpLocalPath, "Checked.xlsm")));

            // The model has a pH sheet, so the page offers the pH/IS flag: pH on, IS off.
            tool.Controls.OfType<ComboBox>().Single().SelectedIndex = 1;
            // The asserts follow ButtonPressed directly, so the check has ended by the time the
            // call returns: no box was raised and the tool is on a TablePage.
            tool.State.ButtonPressed(tool, "CHECK");
            Assert.Empty(_boxes);
            Assert.IsType<TablePage>(tool.State);
            // The core stand-in refuses the licence; the page logs the answer and goes on.
            Assert.Contains("License valid:No", File.ReadAllText(Path.Combine(_root, "work", ".tmp", "modelchecker.log")));

            string[] calculated = File.ReadAllLines(Path.Combine(init.tmpLocalPath, "calculatedVariables.txt"));
            Assert.Contains("Sumo__Plant__processUnit__growth", calculated);
            Assert.Contains("Sumo__Plant__processUnit__S_H", calculated);
            Assert.Contains("Sumo__Plant__processUnit__balance_2_N", File.ReadAllLines(Path.Combine(init.tmpLocalPath, "outputVariables.txt")));

            DataGridView matrix = Grid(tool, "dataGridViewV");
            Assert.Equal(new[] { "j", "Symbol", "Name", "S_S", "X_B", "Rate" }, matrix.Columns.Cast<DataGridViewColumn>().Select(c => c.Name));
            // The matrix has one row per process and one column per component between Name and
            // Rate; decay's X_B coefficient reads "0".
            Assert.Equal(new[] { "growth", "decay" }, matrix.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Symbol"].Value));
            Assert.Equal("0", matrix.Rows[1].Cells["X_B"].Value);
            Assert.Equal(new[] { "COD", "N" }, Grid(tool, "dataGridViewEl").Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Name"].Value.ToString()));
            // The calculated variables tab; its grid has the balance grid's name.
            tool.Controls.OfType<DoubleBufferedTabControl>().Single().SelectedIndex = 1;
            // Find returns both grids that carry this name, and Last takes the one on the
            // calculated variables tab.
            var calculatedRows = tool.Controls.Find("dataGridViewBalance", true).OfType<DataGridView>().Last().Rows.Cast<DataGridViewRow>();
            Assert.Equal(new[] { "", "growth", "decay", "S_H" }, calculatedRows.Select(r => r.Cells["Symbol"].Value.ToString()));

            // A balance the core reports off zero is red, one at zero green.
            var env = (ToolEnvironment)typeof(TablePage).GetField("_env", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tool.State);
            // Only the COD balance in the core's results is replaced by -0.5. Setting the tool's
            // state to env.Table again shows the page from the edited data.
            env.XmlCompiler.DataFromSumo = env.XmlCompiler.DataFromSumo.Select(v => v.Item1 == "Sumo__Plant__processUnit__balance_1_COD" ? (v.Item1, -0.5) : v).ToList();
            tool.State = env.Table;
            DataGridView balances = Grid(tool, "dataGridViewBalance");
            Assert.Equal(new[] { "j", "COD", "N" }, balances.Columns.Cast<DataGridViewColumn>().Select(c => c.Name));
            // COD, set to -0.5 above, turns OrangeRed; N turns SpringGreen.
            Assert.Equal(Color.OrangeRed, balances.Rows[0].Cells["COD"].Style.BackColor);
            Assert.Equal(Color.SpringGreen, balances.Rows[0].Cells["N"].Style.BackColor);
            form.Dispose();
        }

        [Fact]
        public void ModelNamedLikeOneInTheProcessCodeFoldersIsRefused()
        {
            // With a model of the same name already in the custom process-code folder, the drop is
            // refused. There is one Error box, the state is Finished, nothing is copied, and the
            // tool stays on the same InitPage.
            Model(_custom);
            SumoTool tool = Start(out Form1 form);
            var init = (InitPage)tool.State;

            Drop(tool, Model(Path.Combine(_root, "models")));
            Application.DoEvents();

            Assert.Equal(InitPage.CheckState.Finished, init.StateCheck);
            Assert.Equal(new[] { "Error" }, _boxes);
            Assert.False(File.Exists(Path.Combine(init.tmpLocalPath, "Checked.xlsm")));
            Assert.Same(init, tool.State);
            form.Dispose();
        }

        [Fact]
        public void PHSheetAfterTheElementalSheetStillOffersTheFlag()
        {
            // The reader takes the sheets in the order of the workbook's relationships.
            string model = Model(Path.Combine(_root, "models"));
            // Moving the sheet4 relationship to the end of the list puts that sheet last in read
            // order. The page must still show its single pH/IS combo box.
            const string pH = "<Relationship Id=\"rId4\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet4.xml\"/>";
            Rewrite(model, "xl/_rels/workbook.xml.rels", rels => rels.Replace(pH, "").Replace("</Relationships>", pH + "</Relationships>"));
            SumoTool tool = Start(out Form1 form);

            Drop(tool, model);
            Assert.Equal(InitPage.CheckState.Ok, ((InitPage)tool.State).StateCheck);
            Assert.Single(tool.Controls.OfType<ComboBox>());
            form.Dispose();
        }

        [Fact]
        public void ModelWithoutElementalSheetOrElementalTableIsRefused()
        {
            string model = Model(Path.Combine(_root, "models"));
            // Removing the Elemental sheet and changing the table title text to "Elements" leaves
            // the model with neither, and two Error boxes follow.
            Rewrite(model, "xl/workbook.xml", book => book.Replace("<sheet name=\"Elemental\" sheetId=\"6\" r:id=\"rId6\"/>", ""));
            Rewrite(model, "xl/sharedStrings.xml", strings => strings.Replace(">Elemental composition<", ">Elements<"));
            SumoTool tool = Start(out Form1 form);
            var init = (InitPage)tool.State;

            Drop(tool, model);
            Application.DoEvents();
            Assert.Equal(InitPage.CheckState.Finished, init.StateCheck);
            Assert.Equal(new[] { "Error", "Error" }, _boxes);
            form.Dispose();
        }

        [Fact]
        public void ModelIsRefusedWhenTheInstallHasNoCheckerUnit()
        {
            // Without the checker unit in the install, the drop fails with one Error box.
            File.Delete(Path.Combine(_install, "Process code", "Tools", "Model checker PU.xlsx"));
            SumoTool tool = Start(out Form1 form);
            var init = (InitPage)tool.State;

            Drop(tool, Model(Path.Combine(_root, "models")));
            Application.DoEvents();
            Assert.Equal(InitPage.CheckState.Finished, init.StateCheck);
            Assert.Equal(new[] { "Error" }, _boxes);
            form.Dispose();
        }
    }
}
