using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Ionic.Zip;
using Sumo;
using Sumo.Engine;
using Sumo.GUI.Basic.Buttons;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Main;
using Sumo.GUI.Panels.WelcomeToSumo;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support.EventArguments;
using SumoGUITools.Controls;
using Xunit;

namespace Tests.Sumo
{
    /// <summary>
    /// M1 and M2: the welcome page and the project files (.mizu archives), through MainForm's own
    /// handlers, with the file dialogs and message boxes answered as a user would.
    /// </summary>
    public class ProjectTests
    {
        /// <summary>
        /// Recent projects (open, remove), new, open, examples, manuals (a manual that can't be
        /// opened leaves the program running) and the licence info.
        /// </summary>
        public class WelcomePage : UserJob
        {
            protected override bool DTT => true;

            private protected override void Use(MainForm form)
            {
                var welcome = User.Get<WelcomeScreen>(form, "_welcome");
                Func<string, IEnumerable<PictureButton>> box = name => User.Get<WelcomeClass>(welcome, name).BoxWidgets.Cast<PictureButton>();
                string example = Path.Combine(Install, "Examples", "Demo plant", "Demo plant.mizu");
                Result.Add("licence " + User.Get<Label>(welcome, "lb_license").Text.Contains("(DTT)"));
                Result.Add("manuals " + string.Join(",", box("_manuals").Select(b => b.ButtonText)));
                User.LeftClick(box("_manuals").Single());
                Result.Add("manual clicked, running " + !form.IsDisposed);
                Result.Add("recent " + string.Join(",", welcome.GetRecentProject().Select(r => r.Value == example)));

                User.LeftClick(User.Get<WelcomeClass>(welcome, "_start").BoxWidgets[0]);
                Result.Add("new " + MainForm.CurrentProject.Name + " " + MainForm.CurrentProject.Plant.RealUnitCount);

                Open(form, () => User.LeftClick(box("_examples").Single(b => b.ButtonText == "Demo plant")));
                Result.Add("example " + MainForm.CurrentProject.Name + " " + MainForm.CurrentProject.Plant.RealUnitCount);

                string copy = Path.Combine(Root, "Copy.mizu");
                File.Copy(example, copy);
                User.AnswerFile(copy);
                Open(form, () => User.LeftClick(User.Get<WelcomeClass>(welcome, "_start").BoxWidgets[1]));
                Result.Add("open " + MainForm.CurrentProject.SumoFilePath.EndsWith("Copy.mizu"));
                Result.Add("recent " + string.Join(",", welcome.GetRecentProject().Select(r => Path.GetFileName(r.Value))));

                User.Click(form, "mi_newProject_Click");
                Open(form, () => User.LeftClick(welcome.GetRecentProject().Last().Key));
                Result.Add("recent opened " + MainForm.CurrentProject.Name);

                // A recent project whose file is gone leaves the open one, and the next open works.
                File.Delete(copy);
                User.Answer(missing =>
                {
                    if (missing.Text != "Error")
                        return false;
                    Result.Add("box " + User.Message(missing));
                    missing.Close();
                    return true;
                });
                User.LeftClick(welcome.GetRecentProject().Last().Key);
                WaitFor(() => Result.Count == 10, 5);
                Result.Add("gone " + MainForm.CurrentProject?.Name + " " + MainForm.CurrentProject?.Plant.RealUnitCount);
                Open(form, () => User.LeftClick(welcome.GetRecentProject().First().Key));
                Result.Add("recent opened " + MainForm.CurrentProject.Name);

                var remove = welcome.GetRecentProject().First().Key.ContextMenuStrip.Items[1];
                remove.PerformClick();
                Result.Add("recent " + string.Join(",", welcome.GetRecentProject().Select(r => Path.GetFileName(r.Value))));
                Result.Add("recent file " + string.Join(",", File.ReadAllLines(GSE.Settings.INI.GetString("RecentProjects_Data")).Select(Path.GetFileName)));
            }
        }

        [Fact]
        public void WelcomePageOpensNewExampleAndRecentProjects()
        {
            Assert.Equal(new[] {
                "licence True", "manuals User manual", "manual clicked, running True", "recent True",
                "new Unnamed_plant 0",
                "example Demo plant 8",
                "open True", "recent Copy.mizu,Demo plant.mizu",
                "recent opened Demo plant",
                "box Error: File does not exists", "gone Demo plant 8", "recent opened Demo plant",
                "recent Copy.mizu", "recent file Copy.mizu" }, SumoJob.Start<WelcomePage>());
        }

        /// <summary>
        /// A file that is no project opened from File › Open leaves a new project (a second passes
        /// while the error box is up: the plant-wide checker ticks); units and pipes, save (the
        /// dialog answered), reopen by dropping the file on the board, a legacy unit mapped by
        /// PUConverter, and quit with the save prompt (cancelled, autosave keeps running).
        /// </summary>
        public class RoundTrip : UserJob
        {
            private protected override void Use(MainForm form)
            {
                string broken = Path.Combine(Root, "Broken.mizu");
                File.WriteAllText(broken, "no project");
                User.AnswerFile(broken);
                User.Answer(box =>
                {
                    if (box.Text != "Fatal Error")
                        return false;
                    Result.Add("box " + User.Message(box).Replace("\n", " "));
                    User.Click(form, "_plantwideChecker_Tick");
                    box.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                    return true;
                });
                Open(form, () => User.Get<ToolStripMenuItem>(form, "mi_openProject").PerformClick());
                var table = GSE.WorkingTable;
                ProcUnit[] units = new[] { "influent", "tank", "effluent" }.Select(c => table.AddUnit(UnitPalette.Instance().Units[c], true)).ToArray();
                table.Connect(units[0].Connectors[0], units[1].Connectors[0]);
                table.Connect(units[1].Connectors[2], units[2].Connectors[0]);
                Result.Add(Plant() + " modified " + MainForm.CurrentProject.IsProjectModified);

                string file = Path.Combine(Root, "Round trip.mizu");
                User.AnswerFile(file);
                User.Get<ToolStripMenuItem>(form, "mi_save").PerformClick();
                Result.Add(WaitFor(() => User.Get<SaveState>(form, "_savestate") == SaveState.None, 20) + " " + form.Text + " " + string.Join(",", User.Entries(file).Where(e => e.StartsWith("sumoproject"))));

                User.Click(form, "mi_newProject_Click");
                Open(form, () => User.DropFile(file, GSE.DrawingBoard));
                Result.Add(MainForm.CurrentProject.Name + " " + Plant());

                // New on a changed project: No closes it unsaved, Yes saves it first; the new project follows.
                string copy = Path.Combine(Root, "Copy.mizu");
                File.Copy(file, copy);
                foreach (string answer in new[] { "No", "Yes" })
                {
                    User.AnswerFile(copy);
                    Open(form, () => User.Click(form, "mi_openProject_Click"));
                    GSE.DrawingBoard.ChangeUnitName(GSE.WorkingTable.Units.Values.Single(u => u.Name == "Tank1"), "Reactor");
                    PanelJob.Reply(Result, answer);
                    User.Click(form, "mi_newProject_Click");
                    Result.Add(answer + ": " + MainForm.CurrentProject.Name + " " + GSE.WorkingTable.RealUnitCount + ", saved " + User.Text(copy, "sumoproject.plant").Contains("name=\"Reactor\"") + " " + User.Get<SaveState>(form, "_savestate"));
                }

                string legacy = Path.Combine(Root, "Legacy.mizu");
                User.Rewrite(file, legacy, "sumoproject.plant", plant => plant.Replace("class=\"Tank\"", "class=\"CSTR\""));
                User.AnswerFile(legacy);
                Open(form, () => User.Click(form, "mi_openProject_Click"));
                Result.Add(MainForm.CurrentProject.Name + " " + Plant());

                GSE.DrawingBoard.ChangeUnitName(GSE.WorkingTable.Units.Values.Single(u => u.Name == "Tank1"), "Reactor");
                PanelJob.Reply(Result, "Cancel");
                form.Close();
                Result.Add("cancelled " + form.IsDisposed + ", autosave " + User.Get<Timer>(form, "tm_autosave").Enabled);
                PanelJob.Reply(Result, "Yes");
                User.Click(form, "mi_quit_Click");
                Result.Add("quit " + form.IsDisposed + " " + User.Text(legacy, "sumoproject.plant").Contains("name=\"Reactor\""));
            }

            static string Plant() => string.Join(" ", GSE.WorkingTable.Units.Values.Where(u => u.Identifier > 0).Select(u => u.Name + ":" + u.Shared.CompName))
                + " | " + string.Join(" ", GSE.WorkingTable.Pipes.Values.Select(p => p.Output.Owner.Name + ">" + p.Input.Owner.Name));
        }

        /// <summary>What the close of a modified project asks.</summary>
        internal const string QuitBox = "Save the changes to this project before closing it? No closes it without saving; Cancel keeps it open.";

        [Fact]
        public void ProjectWithUnitsAndPipesIsSavedReopenedAndSavedOnQuit()
        {
            string plant = "Influent1:Influent Tank1:Tank Effluent1:Effluent Pipe1:PipeFake Pipe2:PipeFake | Influent1>Tank1 Tank1>Effluent1";
            Assert.Equal(new[] {
                "box Fatal Error: Unable to open project:  Extraction failed",
                plant + " modified True",
                "True Normal: Round trip sumoproject.plant,sumoproject.proj",
                "Round trip " + plant,
                "box Quit: " + QuitBox, "No: Unnamed_plant 0, saved False None",
                "box Quit: " + QuitBox, "Yes: Unnamed_plant 0, saved True None",
                "Legacy " + plant,
                "box Quit: " + QuitBox, "cancelled False, autosave True",
                "box Quit: " + QuitBox, "quit True True" }, SumoJob.Start<RoundTrip>());
        }

        /// <summary>
        /// Quit while a run goes on, answered Yes (save): the run is paused first, then the project
        /// is saved and the program ends, also where the pause reaches the Simulate panel only
        /// after the window has closed.
        /// </summary>
        public class QuitWhileRunning : UserJob
        {
            private protected override void Use(MainForm form)
            {
                string file = Path.Combine(Root, "Running.mizu");
                User.AnswerFile(file);
                User.Click(form, "mi_saveAs_Click");
                WaitFor(() => User.Get<SaveState>(form, "_savestate") == SaveState.None && File.Exists(file), 20);
                DateTime saved = File.GetLastWriteTimeUtc(file);
                PanelJob.Enter(form, DyTabNames.Simulate);
                WaitFor(() => GSE.Engine.IsModelLoaded && GSE.Engine.Initialized);
                bool closing = false, answered = false;
                User.Answer(quit =>
                {
                    if (!(quit is ForceQuitForm))
                        return false;
                    // The pause reaches the Simulate panel once the window has closed, as it does
                    // where the save ends before the core's message thread gets there.
                    GSE.Engine.AddResponse("530003", () =>
                    {
                        for (var end = DateTime.Now.AddSeconds(30); !form.IsDisposed && DateTime.Now < end;)
                            System.Threading.Thread.Sleep(20);
                    });
                    User.Click(quit, "bt_yes_Click");
                    Result.Add("yes waits for the pause " + (quit.DialogResult == DialogResult.None));
                    answered = true;
                    return true;
                });
                // The quit comes during the run, which goes on once the user has answered.
                GSE.Simulate.CallbackProcessed.RegisterPermanent((s, e) =>
                {
                    if (closing || e.Time < 6 * 3600000.0)
                        return;
                    closing = true;
                    form.BeginInvoke((MethodInvoker)form.Close);
                    for (var end = DateTime.Now.AddSeconds(30); !answered && DateTime.Now < end;)
                        System.Threading.Thread.Sleep(20);
                });
                PanelJob.Start(1);
                Result.Add("quit " + WaitFor(() => form.IsDisposed) + ", paused at " + GSE.Engine.GetCurrentSimTimeInMs() + ", saved " + (File.GetLastWriteTimeUtc(file) > saved));
                // The program's exit ends the core's thread, which a domain's unload can't; the
                // core's last message may still wait on the window's thread, which goes on pumping.
                var quitCore = new System.Threading.Thread(GSE.Engine.Core.ForceQuit);
                quitCore.Start();
                WaitFor(() => !quitCore.IsAlive);
            }
        }

        [Fact]
        public void QuitDuringARunPausesItBeforeSaving()
        {
            Assert.Equal(new[] { "yes waits for the pause True", "quit True, paused at 21600000, saved True" }, SumoJob.Start<QuitWhileRunning>());
        }

        /// <summary>
        /// Save as for e-mail and for support, then a plain save of the e-mail project, each with
        /// the example's plant-wide file.
        /// </summary>
        public class SaveAsKinds : UserJob
        {
            private protected override void Use(MainForm form)
            {
                foreach (var save in new[] { ("mi_saveasemail_Click", "Kinds.mmizu"), ("mi_save_Click", "Kinds.mizu"), ("mi_saveForSupport_Click", "Kinds.ccmizu") })
                {
                    string file = Path.Combine(Root, save.Item2);
                    if (save.Item1 != "mi_save_Click")
                        User.AnswerFile(file);
                    User.Click(form, save.Item1);
                    WaitFor(() => User.Get<SaveState>(form, "_savestate") == SaveState.None && File.Exists(file), 20);
                    Result.Add(MainForm.CurrentProject.Name + " " + string.Join(",", User.Entries(file)));
                }
            }
        }

        [Fact]
        public void SaveAsEmailAndForSupportLeaveOutTheModelFiles()
        {
            string files = "notes.rtf,parameters.txt,plant.png,plantwide.xlsx,sumoproject.plant,sumoproject.proj,userscript.txt";
            Assert.Equal(new[] {
                "Kinds " + files,
                "Kinds Plugin_Database.xml," + files,
                "Kinds " + files }, SumoJob.Start<SaveAsKinds>());
        }

        /// <summary>
        /// Save for support attaches the custom process code of a unit (the selection answered
        /// OK); opened where that code is missing, the attachment is offered, copied into the
        /// third process-code folder, and the program restarts with the attachments ignored.
        /// </summary>
        public class CustomCode : UserJob
        {
            readonly string _unit;

            public CustomCode()
            {
                // Before the start: the driver's sumo.ini lists a custom folder holding a unit, then the target folder.
                string root = Path.GetDirectoryName(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"));
                _unit = Path.Combine(root, "code", "Process units", "MyTank.xlsx");
                Directory.CreateDirectory(Path.GetDirectoryName(_unit));
                string basic = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "Process code", "Process units", "Basic");
                File.Copy(Path.Combine(basic, "Tank.xlsx"), _unit);
                File.Copy(Path.Combine(basic, "Tank.png"), Path.Combine(Path.GetDirectoryName(_unit), "Tank.png"));
                File.AppendAllLines(Path.Combine(root, "sumo.ini"), new[] { "ProcessCode1 = " + Path.Combine(root, "code"), "ProcessCode2 = " + Path.Combine(root, "mine") });
            }

            bool Select(Form form)
            {
                if (!(form is CustomCodeSelectionForm))
                    return false;
                Result.Add(form.Text + ": " + string.Join(",", User.Get<SumoTreeView>(form, "stv").Root.Children.Select(n => n.Text + " " + n.Checked).OrderBy(n => n, StringComparer.Ordinal)));
                form.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).Single(b => b.Text == "OK").PerformClick();
                return true;
            }

            private protected override void Use(MainForm form)
            {
                GSE.WorkingTable.AddUnit(UnitPalette.Instance().Units["MyTank"], true);
                string file = Path.Combine(Root, "Custom.ccmizu");
                User.Answer(Select);
                User.AnswerFile(file);
                User.Click(form, "mi_saveForSupport_Click");
                WaitFor(() => User.Get<SaveState>(form, "_savestate") == SaveState.None && File.Exists(file), 20);
                Result.Add("saved " + string.Join(",", User.Entries(file).Where(e => e.StartsWith("Attachments/") && !e.EndsWith("/"))));

                File.Delete(_unit);
                var started = new Dictionary<int, string>();
                // The relaunch starts the xunit console here (Application.ExecutablePath), which ends within milliseconds.
                var watch = new System.Threading.Thread(() =>
                {
                    for (var end = DateTime.Now.AddSeconds(40); started.Count == 0 && DateTime.Now < end;)
                        foreach (string dir in Directory.GetDirectories("/proc"))
                            try
                            {
                                string line = File.ReadAllText(dir + "/cmdline").Replace('\0', ' ');
                                if (line.Contains(file))
                                    started[int.Parse(Path.GetFileName(dir))] = line;
                            }
                            catch (IOException)
                            {
                            }
                });
                watch.Start();
                User.AnswerFile(file);
                User.Answer(Select);
                User.Click(form, "mi_openProject_Click");
                Result.Add("closed " + WaitFor(() => form.IsDisposed, 30) + " copied " + File.Exists(Path.Combine(GSE.Settings.ProcessCodes[2].Path, "Process units", "MyTank.xlsx")));
                watch.Join();
                foreach (var process in System.Diagnostics.Process.GetProcesses().Where(p => started.ContainsKey(p.Id)))
                    try
                    {
                        process.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                        // It has ended on its own.
                    }
                Result.AddRange(started.Values.Select(a => a.Contains("-ignorecustomattachments" + GSE.CommandLineArguments.NoInstallArguments.Replace("\"", "")) ? "restarted" : a));
            }
        }

        [Fact]
        public void SaveForSupportAttachesCustomCodeThatOpeningInstalls()
        {
            // Mono's GDI+ can't paint the form's metafile images; the painting loop reports it.
            Assert.Equal(new[] {
                "Save custom code: code/Process units/MyTank.xlsx True,code/Process units/Tank.png True",
                "saved Attachments/Process Code/Process units/MyTank.xlsx,Attachments/Process Code/Process units/Tank.png",
                "Open custom code: Process units/MyTank.xlsx True,Process units/Tank.png True",
                "closed True copied True", "restarted" }, SumoJob.Start<CustomCode>());
        }

        /// <summary>
        /// The custom-code selection filled by its text-based add method: OK returns the checked
        /// entries, named by their text.
        /// </summary>
        [Fact]
        public void TheTextFilledCodeSelectionReturnsTheCheckedEntries()
        {
            using (var form = new CustomCodeSelectionForm())
            {
                form.AddInfoToSTV(new List<(string, bool)> { ("Process units/MyTank.xlsx", true), ("Process units/Tank.png", false), ("Models/Mine.xlsm", true) });
                form.Show();
                // OK is the panel's first button.
                form.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).First().PerformClick();
                Assert.Equal(new[] { "Process units/MyTank.xlsx", "Models/Mine.xlsm" }, form.SelectedCode.Select(c => c?.File));
            }
        }

        /// <summary>
        /// An autosave of the changed project, offered when the project is opened again and taken,
        /// after which File › Save updates the opened file; and the save made when the program
        /// crashes, into an autosave folder that doesn't exist yet.
        /// </summary>
        public class AutosaveAndCrash : UserJob
        {
            private protected override void Use(MainForm form)
            {
                string autosave = Path.Combine(Root, "autosave"), project = Path.Combine(Root, "Demo plant.mizu");
                GSE.Settings.INI.Values["AutoSave_Directory"] = autosave;
                File.Copy(Path.Combine(Install, "Examples", "Demo plant", "Demo plant.mizu"), project);
                User.AnswerFile(project);
                Open(form, () => User.Click(form, "mi_openProject_Click"));
                GSE.DrawingBoard.ChangeUnitName(GSE.WorkingTable.Units.Values.Single(u => u.Name == "Tank1"), "Reactor");
                User.Click(form, "tm_autosave_Tick");
                WaitFor(() => User.Get<SaveState>(form, "_savestate") == SaveState.None, 20);
                string[] files = Directory.GetFiles(autosave);
                Result.Add("autosave " + string.Join(",", files.Select(f => Path.GetExtension(f) + " " + User.Text(f, "sumoproject.plant").Contains("Reactor"))));

                User.AnswerFile(project);
                PanelJob.Reply(Result, "No");
                PanelJob.Reply(Result, "Yes");
                Open(form, () => User.Click(form, "mi_openProject_Click"), 2);
                Result[Result.Count - 1] = Result.Last().Replace(files[0], "AUTOSAVE");
                Result.Add("reopened " + MainForm.CurrentProject.Name + " " + (MainForm.CurrentProject.SumoFilePath == project) + " " + GSE.WorkingTable.Units.Values.Any(u => u.Name == "Reactor"));
                User.Get<ToolStripMenuItem>(form, "mi_save").PerformClick();
                WaitFor(() => User.Get<SaveState>(form, "_savestate") == SaveState.None, 20);
                Result.Add("saved " + User.Text(project, "sumoproject.plant").Contains("Reactor") + " " + string.Join(",", Directory.GetFiles(autosave).Select(Path.GetFileName).Select(f => f == Path.GetFileName(files[0]))));

                string fresh = Path.Combine(Root, "fresh", "AutoSave");
                GSE.Settings.INI.Values["AutoSave_Directory"] = fresh;
                User.Answer(box =>
                {
                    Result.Add("box " + User.Message(box).Replace(string.Join(",", Directory.GetFiles(fresh)), "SAVED").Replace(GSE.Logger.FilePath, "LOG"));
                    box.Close();
                    return true;
                });
                form.ForceSaveAndCrash(new Exception("crash"));
                Result.Add("crash " + form.IsDisposed + " " + (Directory.Exists(fresh) ? Directory.GetFiles(fresh).Length : 0));
            }
        }

        [Fact]
        public void AutosaveIsOfferedOnOpenAndCrashSaves()
        {
            Assert.Equal(new[] { "autosave .mmizu True", "box Quit: " + QuitBox,
                "box Info: An autosave newer than this project was found: AUTOSAVE. Open the autosave instead?",
                "reopened Demo plant True True", "saved True True", "box Error: Unhandled exception: SAVED, LOG", "crash True 1" }, SumoJob.Start<AutosaveAndCrash>());
        }

        /// <summary>
        /// ./start.sh sumo -new PROJECT: the project named on the command line opens after the start.
        /// </summary>
        public class CommandLine : UserJob
        {
            protected override bool OpenExample => false;
            protected override string[] Switches => new[] { "-new", Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "Examples", "Demo plant", "Demo plant.mizu") };

            private protected override void Use(MainForm form)
            {
                WaitFor(() => User.Get<int>(form, "_lcount") > 0, 20);
                Result.Add(MainForm.CurrentProject.Name + " " + MainForm.CurrentProject.Plant.RealUnitCount);
            }
        }

        [Fact]
        public void ProjectOnTheCommandLineOpens()
        {
            Assert.Equal(new[] { "Demo plant 8" }, SumoJob.Start<CommandLine>());
        }

        /// <summary>
        /// Projects of another program version: a build-number difference passes, another
        /// version, no version and an older plant format are reported on open.
        /// </summary>
        public class Versions : UserJob
        {
            private protected override void Use(MainForm form)
            {
                string example = Path.Combine(Install, "Examples", "Demo plant", "Demo plant.mizu");
                var variants = new[] {
                    ("build", "sumoproject.proj", "SumoVersion=\"26.1.9\""),
                    ("other", "sumoproject.proj", "SumoVersion=\"25.3.0\""),
                    ("none", "sumoproject.proj", ""),
                    ("plant", "sumoproject.plant", "version=\"4.2\"") };
                foreach (var v in variants)
                {
                    string file = User.Rewrite(example, Path.Combine(Root, v.Item1 + ".mizu"), v.Item2,
                        text => text.Replace(v.Item2.EndsWith("proj") ? "SumoVersion=\"26.1.1\"" : "version=\"4.3\"", v.Item3));
                    User.AnswerFile(file);
                    Open(form, () => User.Click(form, "mi_openProject_Click"));
                    var project = MainForm.CurrentProject;
                    Result.Add(project.Name + ": " + string.Join(",", project.ErrorManager.ErrorsList.Where(e => e.ErrorType == global::Sumo.Logic.Projects.BasicErrorTypes.Main).Select(e => e.ErrorMessage))
                        + " " + project.Plant.IncompatibleLoad);
                }
            }
        }

        [Fact]
        public void ProjectVersionsAreChecked()
        {
            Assert.Equal(new[] {
                "build:  False",
                "other: Sumo version other: 25.3.0 False",
                "none: Sumo version none False",
                "plant: Plant version sumo 16 True" }, SumoJob.Start<Versions>());
        }

        /// <summary>
        /// Viewer: the editing tabs are off, the project opens on Simulate without a build, and
        /// its notes are shown.
        /// </summary>
        public class Viewer : UserJob
        {
            private protected override LicenseTypeResult Licence => LicenseTypeResult.Viewer;

            private protected override void Use(MainForm form)
            {
                Result.Add("tabs " + string.Join(" ", new[] { "tp_drawingboard", "tp_modelsetup", "tp_plantwide" }.Select(t => User.Get<Control>(form, t).Enabled)));
                PanelJob.Enter(form, DyTabNames.Simulate);
                Result.Add("simulate " + GSE.Simulate.PanelSelected + " needs build " + MainForm.CurrentProject.IsPlantModified);
                Result.Add("notes " + User.Get<Form>(form, "form_notes").Visible);
            }
        }

        /// <summary>
        /// Demo: no save command, no report, no autosave, and a changed project closes without
        /// the save prompt.
        /// </summary>
        public class Demo : UserJob
        {
            private protected override LicenseTypeResult Licence => LicenseTypeResult.Demo;
            private protected override DateTime LicenceEnd => DateTime.Today.AddDays(30);

            private protected override void Use(MainForm form)
            {
                string autosave = Path.Combine(Root, "autosave");
                GSE.Settings.INI.Values["AutoSave_Directory"] = Directory.CreateDirectory(autosave).FullName;
                Result.Add("save " + string.Join(" ", new[] { "mi_save", "mi_saveAs", "mi_saveasemail", "mi_saveForSupport" }.Select(m => User.Get<ToolStripItem>(form, m).Enabled))
                    + " report " + GSE.Simulate.bt_report.Enabled + " " + User.Get<Label>(User.Get<WelcomeScreen>(form, "_welcome"), "lb_license").Text);
                GSE.DrawingBoard.ChangeUnitName(GSE.WorkingTable.Units.Values.Single(u => u.Name == "Tank1"), "Reactor");
                User.Click(form, "tm_autosave_Tick");
                Result.Add("autosave " + Directory.GetFiles(autosave).Length + " " + MainForm.CurrentProject.IsProjectModified);
                User.AnswerFile(Path.Combine(Install, "Examples", "Demo plant", "Demo plant.mizu"));
                Open(form, () => User.Click(form, "mi_openProject_Click"));
                Result.Add("reopened " + GSE.WorkingTable.Units.Values.Any(u => u.Name == "Tank1"));
            }
        }

        [Fact]
        public void ViewerLicenceGatesEditing()
        {
            Assert.Equal(new[] { "tabs False False False", "simulate True needs build True", "notes True" }, SumoJob.Start<Viewer>());
        }

        [Fact]
        public void DemoLicenceGatesSaving()
        {
            // Demo users are told when the licence ends; the box is closed, which goes on with the demo.
            Assert.Equal(new[] { "box Error: This is a demo license, valid until " + DateTime.Today.AddDays(30).ToShortDateString() + ". Do you want to enter a license now?",
                "save False False False False report False Valid demo", "autosave 0 True", "reopened True" }, SumoJob.Start<Demo>());
        }
    }

    /// <summary>
    /// A job that waits, after each open, for the load's last steps, which the loader sends to the
    /// window's message loop after the loading window has closed.
    /// </summary>
    public abstract class UserJob : SumoJob
    {
        /// <summary>
        /// Does what opens a project and waits until so many loads have ended (the loader's last
        /// steps reach the window's message loop after the loading window has closed).
        /// </summary>
        private protected static void Open(MainForm form, Action open, int loads = 1)
        {
            int count = User.Get<int>(form, "_lcount");
            open();
            WaitFor(() => User.Get<int>(form, "_lcount") >= count + loads && !User.Get<bool>(form, "_loadingFile"), 30);
        }

        /// <summary>
        /// The user keeps projects in the one window (the default opens another program).
        /// </summary>
        private protected override void Job(MainForm form)
        {
            GSE.Settings.INI.Values["OpenProjectInNewWindow"] = "false";
            WaitFor(() => User.Get<int>(form, "_lcount") > 0 || !OpenExample);
            Use(form);
        }

        private protected abstract void Use(MainForm form);
    }

    /// <summary>
    /// What a user does in the program's windows: private controls are reached by reflection and
    /// clicked through their own events, and the next modal dialog is answered ahead of the
    /// driver's Idle handler, which records every other dialog's text and closes it.
    /// </summary>
    static class User
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        public static T Get<T>(object owner, string field) => (T)owner.GetType().GetField(field, Any).GetValue(owner);

        public static object Call(object owner, string method, params object[] args)
        {
            try
            {
                return owner.GetType().GetMethod(method, Any).Invoke(owner, args);
            }
            catch (TargetInvocationException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Clicks the control that the handler is named after (the handler's name less its event),
        /// through the control's own event, as the user's click reaches it; a timer ticks.
        /// </summary>
        public static void Click(object owner, string handler)
        {
            string name = handler.Substring(0, handler.LastIndexOf('_'));
            object control = owner.GetType().GetField(name, Any | BindingFlags.IgnoreCase)?.GetValue(owner)
                ?? owner.GetType().GetProperty(name, Any | BindingFlags.IgnoreCase)?.GetValue(owner);
            if (control is ToolStripItem item)
            {
                Assert.True(item.Enabled, name + " is enabled");
                item.PerformClick();
            }
            else if (control is Control || control is Timer)
                control.GetType().GetMethod(control is Timer ? "OnTick" : "OnClick", Any).Invoke(control, new object[] { EventArgs.Empty });
            else
                throw new ArgumentException("no control " + name + " on " + owner.GetType().Name);
        }

        public static void LeftClick(Control control) =>
            typeof(Control).GetMethod("OnMouseClick", Any).Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) });

        /// <summary>
        /// Moves the display's mouse to a point of a control and clicks there (button 1 left, 3
        /// right), as a user does: the window gets what lies at that point. The pause keeps two
        /// clicks from making a double click.
        /// </summary>
        public static void Mouse(Control control, Point point, int button = 1)
        {
            Point screen = control.PointToScreen(point);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", "mousemove " + screen.X + " " + screen.Y + " sleep 0.6 click " + button) { UseShellExecute = false }).WaitForExit();
        }

        static readonly List<Func<Form, bool>> _answers = new List<Func<Form, bool>>();

        /// <summary>Whether an answer waits for its box (which the session then leaves to it).</summary>
        internal static bool Answering => _answers.Count > 0;

        /// <summary>
        /// Queues an answer: the oldest queued answer is shown each visible modal form until it
        /// returns true. It runs at idle times, and on a timer for the dialogs that a worker's
        /// call opens inside Application.DoEvents, where Mono raises no Idle.
        /// </summary>
        public static void Answer(Func<Form, bool> answer)
        {
            _answers.Add(answer);
            if (_timer != null)
                return;
            EventHandler handler = (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                {
                    var next = _answers.FirstOrDefault();
                    if (next != null && _answers.Remove(next) && !next(form))
                        _answers.Insert(0, next);
                }
            };
            object driver = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetField("driver", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            FieldInfo idle = driver.GetType().GetField("Idle", Any);
            idle.SetValue(driver, Delegate.Combine(handler, (Delegate)idle.GetValue(driver)));
            _timer = new Timer { Interval = 100 };
            _timer.Tick += handler;
            _timer.Start();
        }

        static Timer _timer;

        /// <summary>
        /// A copy of a project archive with one entry's text changed.
        /// </summary>
        public static string Rewrite(string archive, string copy, string entry, Func<string, string> change)
        {
            File.Copy(archive, copy, true);
            using (var zip = ZipFile.Read(copy))
            {
                string text;
                using (var reader = new StreamReader(zip[entry].OpenReader()))
                    text = reader.ReadToEnd();
                zip.UpdateEntry(entry, change(text));
                zip.Save();
            }
            return copy;
        }

        public static string[] Entries(string archive)
        {
            using (var zip = ZipFile.Read(archive))
                return zip.EntryFileNames.OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        public static string Text(string archive, string entry)
        {
            using (var zip = ZipFile.Read(archive))
            using (var reader = new StreamReader(zip[entry].OpenReader()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// A message box's title and text (Mono's message box draws its text itself).
        /// </summary>
        public static string Message(Form box) => box.Text + ": " + box.GetType().GetField("msgbox_text", Any)?.GetValue(box);

        /// <summary>
        /// Picks the file in the next open or save dialog.
        /// </summary>
        public static void AnswerFile(string path) => Answer(form =>
        {
            var dialog = form.GetType().GetField("owner", Any)?.GetValue(form) as FileDialog;
            if (dialog == null)
                return false;
            object view = typeof(FileDialog).GetField("mwfFileView", Any).GetValue(dialog);
            view.GetType().GetMethod("ChangeDirectory", new[] { typeof(object), typeof(string) }).Invoke(view, new object[] { null, Path.GetDirectoryName(path) });
            ((Control)typeof(FileDialog).GetField("fileNameComboBox", Any).GetValue(dialog)).Text = Path.GetFileName(path);
            ((Button)typeof(FileDialog).GetField("openSaveButton", Any).GetValue(dialog)).PerformClick();
            return true;
        });

        /// <summary>
        /// Drags the file from a window of its own (a file manager's place, closed with the
        /// control's form; it offers a copy, as file managers do) onto the control and drops it
        /// there, the pointer moved by xdotool, so that the drop comes through Mono's X11 drag and
        /// drop as a user's does.
        /// </summary>
        public static void DropFile(string path, Control target)
        {
            var files = new Form { Text = "Files", StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 0, 200, 120), Owner = target.FindForm() };
            files.MouseDown += (s, e) => files.DoDragDrop(new DataObject(DataFormats.FileDrop, new[] { path }), DragDropEffects.Copy);
            files.Show();
            Application.DoEvents();
            Point from = files.PointToScreen(new Point(100, 60)), to = target.PointToScreen(new Point(target.Width / 2, target.Height / 2));
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", $"mousemove {from.X} {from.Y} sleep 0.3 mousedown 1 sleep 0.3 mousemove {to.X} {to.Y} sleep 0.3 mousemove {to.X + 5} {to.Y + 5} sleep 0.3 mouseup 1") { UseShellExecute = false });
        }
    }
}
