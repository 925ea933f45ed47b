/*
 * Loads a model XML into one shared SumoXML instance, shows its namespaces and its blocks and
 * sections as two trees, and draws a chosen set of equations on the custom-painted pn_code panel.
 * The XML can come from a picked file, from the current project, or from a fresh sorted or
 * non-sorted translation of the project. Picking a variable or a section refills _equationsToShow
 * and saves a copy into _history for the back and forward buttons. pn_code_Paint refills
 * _sumoxml.Regs with the hit regions that the mouse handlers search, so hover and click only match
 * what the last paint drew. Init must run before the project-based menu items, since they read
 * _project.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using static Sumo.GSE;
using Sumo.Translation;
using system = Sumo.Logic.Projects.V1;
using Sumo.Support.DataManipulation;
using System.Drawing.Drawing2D;
using System.Linq;
namespace SumoXMLDebugger
{
    partial class XmlDebuggerForm : Form
    {
        /// <summary>
        /// Stays null until Init is called; the load-current and build handlers read its paths.
        /// </summary>
        private system.BasicProject _project = null;
        /// <summary>
        /// One instance is reused for every load; vlc and the dependency walker hold this same
        /// reference.
        /// </summary>
        SumoXML _sumoxml = new SumoXML();
        DependencyWalkerForm _dwf = new DependencyWalkerForm();
        private TranslatorWrapper _translator = new TranslatorWrapper();

        /// <summary>
        /// Each pair is an equation and the variable to highlight in it; the variable is null when
        /// a section is shown.
        /// </summary>
        private List<KeyValuePair<SumoEquation, SumoVariable>> _equationsToShow = new List<KeyValuePair<SumoEquation, SumoVariable>>();

        /// <summary>
        /// Each entry is a separate list made by AddCurrentToHistory, so later Clear calls on
        /// _equationsToShow leave saved entries unchanged.
        /// </summary>
        private StackWithHole<List<KeyValuePair<SumoEquation, SumoVariable>>> _history = new StackWithHole<List<KeyValuePair<SumoEquation, SumoVariable>>>(20);

        public XmlDebuggerForm()
        {
            InitializeComponent();
            // Status messages from SumoXML go to the status label.
            _sumoxml.UpdateStatus.RegisterPermanent(sumoxml_UpdateStatus);
            // Both grids sit in the same panel, filling it; SelectVariable and ShowSection show
            // one and hide the other.
            dgv_section.Dock = DockStyle.Fill;
            dgv_varattr.Dock = DockStyle.Fill;
            vlc.SumoXML = _sumoxml;
            vlc.VariableList.SelectedValueChanged += lb_var_SelectedValueChanged;

            _dwf.Init(_sumoxml);
            _dwf.MainForm = this;
            Icon = ImageCache.Icon;
        }

        void sumoxml_UpdateStatus(object sender, StringEventArgs e)
        {
            lb_status.Text = e.Message;
        }

        private void loadXMLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A cancelled dialog leaves the title and the loaded XML unchanged.
            if (ofd_xml.ShowDialog() != DialogResult.OK)
                return;
            Text = "XML Debugger - " + ofd_xml.FileName;
            LoadXML(ofd_xml.FileName);
        }

        public void Init(system.BasicProject project)
        {
            _project = project;
            ofd_xml.InitialDirectory = _project.ProjectDataPath;
        }

        public void LoadXML(string filename)
        {
            // History, trees and the dependency walker are reset before loading, so a failed load
            // keeps nothing from the previous file; the catch clears the trees again because the
            // Show methods may have filled them partway.
            _history.Clear();
            tv_ns.Nodes.Clear();
            tv_blocks.Nodes.Clear();
            _dwf.Init(null);
            try
            {
                _sumoxml.Load(filename);
                ShowNamespaceTree();
                ShowBlockSectionTree();
                _dwf.Init(_sumoxml);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                tv_ns.Nodes.Clear();
                tv_blocks.Nodes.Clear();
                _dwf.Init(null);
                Sumo.Support.Logging.SumoMessageBox.Show("Can't load " + filename);
            }
        }

        /// <summary>
        /// Depth-first recursion; each node's Tag keeps its namespace for tv_ns_NodeMouseClick.
        /// </summary>
        private void ExtendNamespace(SumoNamespace nspace, TreeNode node)
        {
            foreach (SumoNamespace n in nspace.Children)
            {
                TreeNode nextNode = new TreeNode(n.Name);
                nextNode.Tag = n;
                node.Nodes.Add(nextNode);
                ExtendNamespace(n, nextNode);
            }
        }

        private void ShowNamespaceTree()
        {
            tv_ns.Nodes.Clear();
            // Only the root's children become top-level nodes; the root itself gets no node.
            foreach (var nspace in _sumoxml.Root.Children)
            {
                TreeNode nextNode = new TreeNode(nspace.Name);
                nextNode.Tag = nspace;
                tv_ns.Nodes.Add(nextNode);
                ExtendNamespace(nspace, nextNode);
            }
        }

        private void ExtendSection(SumoSection section, TreeNode node)
        {
            foreach (SumoSection inside in section.InnerSections)
            {
                TreeNode nextNode = new TreeNode(inside.Name);
                nextNode.Tag = inside;
                node.Nodes.Add(nextNode);
                ExtendSection(inside, nextNode);
            }
        }

        /// <summary>
        /// Blocks and their sections are added directly, and deeper sections come from
        /// ExtendSection; block nodes carry a SumoBlock tag, which tv_blocks_NodeMouseClick
        /// ignores.
        /// </summary>
        private void ShowBlockSectionTree()
        {
            tv_blocks.Nodes.Clear();
            foreach (var block in _sumoxml.Blocks)
            {
                TreeNode nextNode = new TreeNode(block.Name);
                nextNode.Tag = block;
                tv_blocks.Nodes.Add(nextNode);
                foreach (var section in block.Sections)
                {
                    TreeNode secondNext = new TreeNode(section.Name);
                    secondNext.Tag = section;
                    nextNode.Nodes.Add(secondNext);
                    ExtendSection(section, secondNext);
                }
            }
        }

        private void tv_ns_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            vlc.VariableList.Items.Clear();
            // Every tv_ns node is built with a SumoNamespace tag, so this cast holds for any
            // clicked node.
            foreach (var item in ((SumoNamespace)e.Node.Tag).Variables)
            {
                vlc.VariableList.Items.Add(item);
            }
        }

        private void lb_var_SelectedValueChanged(object sender, EventArgs e)
        {
            // SelectedItem is null once the list is cleared or emptied, so there is nothing to
            // select.
            if (vlc.VariableList.SelectedItem == null)
                return;
            SelectVariable((SumoVariable)vlc.VariableList.SelectedItem);
        }

        public void ClearShownEquations()
        {
            _equationsToShow.Clear();
        }

        /// <summary>
        /// With recursive set, equations are added depth-first with the same selection: for A whose
        /// inner section holds B then C, where B has inner D, the order is A, B, D, C.
        /// </summary>
        public void AddShownEquation(SumoEquation se, SumoVariable selection, bool recursive)
        {
            _equationsToShow.Add(new KeyValuePair<SumoEquation, SumoVariable>(se, selection));
            if (se.InnerSection != null && recursive)
            {
                foreach (var x in se.InnerSection.Equations)
                    AddShownEquation(x, selection, recursive);
            }
        }

        /// <summary>
        /// An aliased variable shows the target's default and aliases and the target's equations,
        /// while sv itself stays the highlighted variable; the current value is filled only when an
        /// engine model is loaded.
        /// </summary>
        private void SelectVariable(SumoVariable sv)
        {
            dgv_varattr.Show();
            dgv_section.Hide();
            dgv_varattr.Rows.Clear();
            dgv_varattr.Rows.Add();
            var row = dgv_varattr.Rows[0];
            row.Cells[0].Value = string.Format("{0} (#{1})", sv.FullName, sv.XmlPos);
            row.Cells[1].Value = string.Format("{0} (#{1})", sv.Role, sv.RolePos);
            row.Cells[2].Value = string.Format("{0} (#{1})", sv.DataType, sv.TypePos);
            row.Cells[3].Value = sv.AliasedTo == null ? sv.DefaultValue : sv.AliasedTo.DefaultValue;
            row.Cells[4].Value = sv.AliasedTo == null ? "none" : sv.AliasedTo.FullName;
            row.Cells[5].Value = sv.AliasedTo == null ? sv.Aliases : sv.AliasedTo.Aliases;
            if (Engine.IsModelLoaded)
                row.Cells[6].Value = Engine.Core.CSumo_Var_Get(sv.FullName);

            SumoVariable target = sv.AliasedTo == null ? sv : sv.AliasedTo;
            _equationsToShow.Clear();
            // Left-side equations come first, then right-side ones, none expanded into inner
            // sections.
            foreach (var equation in target.OnLeftSide)
            {
                AddShownEquation(equation, sv, false);
            }
            foreach (var equation in target.OnRightSide)
            {
                AddShownEquation(equation, sv, false);
            }
            AddCurrentToHistory();
            pn_code.Refresh();
        }

        private void tv_blocks_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Only section nodes respond; block nodes do nothing.
            if (e.Node.Tag is SumoSection)
            {
                ShowSection((SumoSection)e.Node.Tag);
            }
        }

        /// <summary>
        /// Shows one row for the section: no caller is shown as "Core", and each known section adds
        /// " Block/Section" to the list.
        /// </summary>
        private void ShowSection(SumoSection sect)
        {
            dgv_section.Show();
            dgv_varattr.Hide();
            dgv_section.Rows.Clear();
            dgv_section.Rows.Add();

            var row = dgv_section.Rows[0];
            row.Cells[0].Value = sect.Block.Name;
            row.Cells[1].Value = sect.Name;
            if (sect.Caller == null)
            {
                row.Cells[2].Value = "Core";
            }
            else
            {
                row.Cells[2].Value = sect.Caller.Section.Block.Name + "/" + sect.Caller.Section.Name
                    + " line " + sect.Caller.LineInSection;
            }
            string conn = "";
            foreach (var x in sect.KnownSections)
            {
                conn += " " + x.Block.Name + "/" + x.Name;
            }
            row.Cells[3].Value = conn;

            // Row order is the section's errors, then the calling equation, then its own equations
            // expanded into inner sections; no variable is highlighted.
            _equationsToShow.Clear();
            foreach (var errors in sect.Errors)
            {
                AddShownEquation(errors, null, false);
            }
            if (sect.Caller != null)
            {
                AddShownEquation(sect.Caller, null, false);
            }
            foreach (var equation in sect.Equations)
            {
                AddShownEquation(equation, null, true);
            }
            AddCurrentToHistory();
            pn_code.Refresh();
        }

        private void dependencyWalkerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _dwf.Show();
            _dwf.Focus();
        }

        private void Form1_Load(object sender, EventArgs e)
        {

        }

        private void mi_loadcurrent_Click(object sender, EventArgs e)
        {
            // Uses _project.ModelXmlPath, so Init must have run first.
            Text = "XML Debugger - " + Project.Name;
            LoadXML(_project.ModelXmlPath);
        }

        /// <summary>
        /// Gathers plant-wide code from every page into one PlantwideInfo and points the translator
        /// at the output file and the project's plant-wide code file.
        /// </summary>
        private PlantwideInfo PrepareBuild(string outputfile)
        {
            PlantwideInfo pInfo = new PlantwideInfo();

            var plants = PlantWide.GetPages();
            foreach (var pw in plants)
            {
                pw.CreatePlantWideCode(pInfo);
            }

            _translator.SetOutputFilePath(outputfile);
            _translator.SetPlantWideCodeFilePath(_project.GetPlantWideCodeFilePathInvariant());
            return pInfo;
        }

        /// <summary>
        /// Replaces the view with one synthetic equation carrying the message and stack trace; the
        /// made-up section and block give pn_code_Paint non-null names for the gutter.
        /// </summary>
        private void AddException(Exception ex)
        {
            tv_ns.Nodes.Clear();
            tv_blocks.Nodes.Clear();
            _dwf.Init(null);
            _equationsToShow.Clear();
            SumoEquation se = new SumoEquation();
            if (ex is Utl.GUIFriendlyException)
            {
                Utl.GUIFriendlyException gfe = ex as Utl.GUIFriendlyException;
                se.Entries.Add(new SumoTextEntry(ex.Message + "\n" + gfe.DataToString() + "\n" + ex.StackTrace, null));
            }
            else
                se.Entries.Add(new SumoTextEntry(ex.Message + "\n" + ex.StackTrace, null));
            se.Section = new SumoSection();
            se.Section.Name = "EXCEPTION";
            se.Section.Block = new SumoBlock();
            se.Section.Block.Name = "CALLEMEX";
            AddShownEquation(se, null, false);
        }

        private void mi_buildsorted_Click(object sender, EventArgs e)
        {
            string filename = System.IO.Path.Combine(_project.ProjectDataPath, "debug_sorted.xml");
            PlantwideInfo pInfo = PrepareBuild(filename);
            // The saved setting is put back on both the success and the failure path, so the
            // temporary option string does not outlive this build.
            string backup = Settings.INI.GetString("TranslationOptions", "");
            Settings.INI.Values["TranslationOptions"] = "sa-";
            try
            {
                _translator.Translate(_project.Plant, pInfo);
                // Restored before LoadXML; LoadXML handles its own load errors.
                Settings.INI.Values["TranslationOptions"] = backup;
                Text = "XML Debugger - " + Project.Name + " (sorted)";
                LoadXML(filename);
            }
            catch (Exception ex)
            {
                AddException(ex);
                Settings.INI.Values["TranslationOptions"] = backup;
            }
        }

        private void mi_buildnonsorted_Click(object sender, EventArgs e)
        {
            string filename = System.IO.Path.Combine(_project.ProjectDataPath, "debug_nonsorted.xml");
            PlantwideInfo pInfo = PrepareBuild(filename);
            string backup = Settings.INI.GetString("TranslationOptions", "");
            Settings.INI.Values["TranslationOptions"] = "-";
            try
            {
                _translator.Translate(_project.Plant, pInfo);
                Settings.INI.Values["TranslationOptions"] = backup;
                Text = "XML Debugger - " + Project.Name + " (not sorted)";
                LoadXML(filename);
            }
            catch (Exception ex)
            {
                AddException(ex);
                Settings.INI.Values["TranslationOptions"] = backup;
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing only hides the form, so the same instance and its loaded state can be shown
            // again.
            e.Cancel = true;
            Hide();
        }

        private void pn_code_Paint(object sender, PaintEventArgs e)
        {
            Graphics gr = e.Graphics;
            gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            gr.SmoothingMode = SmoothingMode.HighQuality;
            // entry.Paint adds hit regions as it draws, so the old ones are dropped first.
            _sumoxml.Regs.Clear();

            float w = 5;
            // Width starts at the visible panel width, so pn_code never shrinks below it; it only
            // grows when a row reaches further right.
            int maxsize = sc_right.Panel2.Width;
            // The visible vertical band (vs to vsb) is passed to each entry.
            int vs = sc_right.Panel2.VerticalScroll.Value;
            int vsb = vs + sc_right.Panel2.Height;
            float h = 5;
            float scale = Sumo.Support.DataManipulation.Constants.DPI.DPIScale;
            using (SolidBrush sb = new SolidBrush(Color.Black))
            using (Font bold = new Font(SumoGUITools.GUIUtility.DefaultFont, FontStyle.Bold))
            using (Pen linep = new Pen(Color.Black, 2))
            {
                // Separates the 200-pixel (scaled) gutter of block, section and line number from
                // the equation text drawn to its right.
                gr.DrawLine(linep, 195 * scale, 0, 195 * scale, pn_code.Height);
                StringFormat sfright = new StringFormat();
                sfright.Alignment = StringAlignment.Far;
                foreach (var EqVarPair in _equationsToShow)
                {
                    var esection = EqVarPair.Key.Section;
                    var sv = EqVarPair.Value;
                    w = 200 * scale;
                    float maxheight = 0;
                    foreach (var entry in EqVarPair.Key.Entries)
                    {
                        // Values are read from the engine per entry only when a model is loaded
                        // and the entry has a variable.
                        string val = entry.Variable == null || !Engine.IsModelLoaded ? "" : Engine.Core.CSumo_Var_Get(entry.Variable.FullName);
                        w = entry.Paint(gr, bold, sb, w, h, _sumoxml, sv, vs, vsb, val);
                        maxheight = Math.Max(maxheight, entry.Size.Height);
                    }
                    // Black is set again on the shared brush after entries have drawn with it.
                    sb.Color = Color.Black;

                    gr.DrawString(esection.Block.Name, bold, sb, new RectangleF(5 * scale, h, 100 * scale, maxheight * 1.5f));
                    gr.DrawString(esection.Name, bold, sb, new RectangleF(90 * scale, h, 60 * scale, maxheight * 1.5f));
                    gr.DrawString(EqVarPair.Key.LineInSection.ToString(), bold, sb, new RectangleF(150 * scale, h, 40 * scale, maxheight * 1.5f), sfright);
                    if (w > maxsize)
                        maxsize = (int)w;
                    // Rows are 1.5 times the tallest entry; Bottom marks 1.25 of that for click
                    // tests. With scale 1 and maxheight 20, the first row starts at 5, Bottom is
                    // 30 and the next row starts at 35.
                    EqVarPair.Key.Bottom = h + maxheight * 1.25f;
                    h += maxheight * 1.5f;
                }
            }
            // The panel grows to the widest row and the total height so its scrolling parent can
            // scroll.
            if (maxsize != pn_code.Width)
                pn_code.Width = maxsize;
            int hint = (int)h;
            if (hint != pn_code.Height)
                pn_code.Height = hint;
        }

        private void pn_code_MouseMove(object sender, MouseEventArgs e)
        {
            // The first region holding the pointer wins, and the handler returns after one
            // tooltip.
            foreach (var kv in _sumoxml.Regs)
            {
                if (kv.Key.Contains(e.Location))
                {
                    string s = "N/A";
                    // "N/A" stays when no model is loaded or the engine does not know the
                    // variable.
                    if (Engine.IsModelLoaded && Engine.Variables.ContainsKey(kv.Value.FullName))
                    {
                        s = Engine.Core.CSumo_Var_Get(kv.Value.FullName);
                        // A value like "1;2" becomes "#0: 1" and "#1: 2" on separate lines;
                        // Substring(1) drops the leading newline.
                        if (s.Contains(";"))
                        {
                            string[] x = s.Split(';');
                            StringBuilder vb = new StringBuilder();
                            for (int i = 0; i < x.Length; i++)
                            {
                                vb.Append(string.Format("\n#{0}: {1}", i, x[i]));
                            }
                            s = vb.ToString().Substring(1);
                        }
                    }
                    Sumo.GUI.Basic.ToolTips.ToolTipWindow.ShowToolTip(kv.Value.FullName, s, (int)kv.Key.Left, (int)kv.Key.Top, (int)kv.Key.Right, (int)kv.Key.Bottom, e.Location.X, e.Location.Y);
                    return;
                }
            }
        }

        private void pn_code_MouseClick(object sender, MouseEventArgs e)
        {
            // A gutter click opens the section of the first row whose Bottom lies below the click;
            // clicks below every row do nothing.
            if (e.X < 200 * Sumo.Support.DataManipulation.Constants.DPI.DPIScale)
            {
                foreach (var EqVarPair in _equationsToShow)
                {
                    var esection = EqVarPair.Key.Section;
                    if (EqVarPair.Key.Bottom > e.Y)
                    {
                        ShowSection(esection);
                        break;
                    }
                }
                return;
            }

            // Outside the gutter, a left click selects the variable under the pointer and any
            // other button copies its full name to the clipboard.
            foreach (var kv in _sumoxml.Regs)
            {
                if (kv.Key.Contains(e.Location))
                {
                    if (e.Button == MouseButtons.Left)
                        SelectVariable(kv.Value);
                    else
                        SumoGUITools.Support.ClipboardWrapper.SetText(kv.Value.FullName);
                    break;
                }
            }
        }

        /// <summary>
        /// ToList stores a copy, not the live list.
        /// </summary>
        public void AddCurrentToHistory()
        {
            _history.Add(_equationsToShow.ToList());
        }

        /// <summary>
        /// Only the equation list is restored; the grids keep their last content and no new history
        /// entry is added.
        /// </summary>
        private void mi_back_Click(object sender, EventArgs e)
        {
            if (!_history.CanBack())
                return;
            _equationsToShow.Clear();
            _equationsToShow.AddRange(_history.Back());
            Refresh();
        }

        private void mi_forward_Click(object sender, EventArgs e)
        {
            if (!_history.CanForward())
                return;
            _equationsToShow.Clear();
            _equationsToShow.AddRange(_history.Forward());
            Refresh();
        }
    }
}
