/*
 * Hosts a WinForms control that browses a model's output setup as a hierarchy of display nodes and
 * lets the user drag variables out of it. The same hierarchy is shown four ways: a
 * breadcrumb-plus-list "full view" and three SumoTreeViews (names, symbols, raw), only one of
 * which is visible at a time. FillInfo must be called first; it stores the display trees and
 * builds the tree views, recording two-way maps between display nodes and tree nodes. Typing in
 * the search box or changing the combo box then switches views and hides tree nodes through the
 * filter methods. Mouse-down or mouse-move on a selected item starts a drag carrying VariableItems
 * built from the display nodes.
 */
using Sumo.Engine;
using Sumo.GUI.Basic.Buttons;
using Sumo.GUI.Basic.Dialogs;
using Sumo.Logic.Plants;
using Sumo.Support;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using SumoGUITools.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.VariableTrees
{
    /// <summary>
    /// Displays the output setup tree(s), displaying the parameters
    /// grouped by the hierarchical structure of the model. The setups
    /// obtained from the Engine
    /// </summary>
    internal class OutputSetupTree : UserControl
    {
        #region Internal Constants

        /// <summary>
        /// These indices address _trees, _DTNtoTN and _views alike, so each view has its own
        /// display tree and node map at the same slot.
        /// </summary>
        private const int _FullView = 0;
        private const int _SearchNames = 1;
        private const int _SearchSymbols = 2;
        private const int _RawTree = 3;
        private const int _NumTrees = 4;

        #endregion Internal Constants

        #region Private Readonly Fields

        /// <summary>
        /// Filled by FillInfo; the full, names and symbols slots all hold the same display tree,
        /// and only the raw slot holds a separate one.
        /// </summary>
        private readonly DisplayParameterTree[] _trees = new DisplayParameterTree[_NumTrees];

        /// <summary>
        /// One map per view index from display node to the tree node built for it. FillInfo fills
        /// only the raw, symbols and names maps, so the full-view map stays empty.
        /// </summary>
        private Dictionary<DisplayTreeNode, SumoTreeNode>[] _DTNtoTN = new Dictionary<DisplayTreeNode, SumoTreeNode>[_NumTrees];
        /// <summary>
        /// Reverse lookup shared by all tree views, used to find the display node behind a selected
        /// or filtered tree node.
        /// </summary>
        private Dictionary<SumoTreeNode, DisplayTreeNode> _TNtoDTN = new Dictionary<SumoTreeNode, DisplayTreeNode>();
        /// <summary>
        /// Control shown for each view index; SwitchToView hides the current entry and shows the
        /// new one.
        /// </summary>
        private readonly Control[] _views = new Control[_NumTrees];

        #endregion Private Readonly Fields

        #region Private Fields

        private Font _boldfonttv;

        private WorkingTable _table;

        private static SolidBrush _br = new SolidBrush(Color.Black);

        /// <summary>
        /// Starts at 0, which is _FullView, so the full-view panel is the one shown after
        /// construction.
        /// </summary>
        private int _currentView;
        /// <summary>
        /// Node whose children are listed in lb_entries; the list's item indices are taken to match
        /// this node's child indices.
        /// </summary>
        private DisplayTreeNode _fullselected;
        private SumoTreeView tv_raw;
        private SumoTreeView tv_names;
        private SumoTreeView tv_symbols;

        #endregion Private Fields

        #region Designer Code

        private IContainer components;
        private TextBox tb_search;
        private ProgressBar pb;
        private Panel pn_full;
        private ListBox lb_entries;
        private ExplorerLikeTreePosition pn_buttons;
        private Button bt_symbol;
        private TableLayoutPanel pn_top;
        public ComboBox cb_search;

        /// <summary>
        /// Disposes of the resources (other than memory) used by the
        /// <see cref="T:System.Windows.Forms.UserControl" />.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to
        /// release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The bold font is created in the constructor and owned here, so it is disposed
            // regardless of the disposing flag.
            _boldfonttv.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tb_search = new System.Windows.Forms.TextBox();
            this.bt_symbol = new System.Windows.Forms.Button();
            this.cb_search = new System.Windows.Forms.ComboBox();
            this.pb = new System.Windows.Forms.ProgressBar();
            this.pn_full = new System.Windows.Forms.Panel();
            this.lb_entries = new System.Windows.Forms.ListBox();
            this.pn_buttons = new Sumo.GUI.Basic.Buttons.ExplorerLikeTreePosition();
            this.pn_top = new System.Windows.Forms.TableLayoutPanel();
            this.pn_full.SuspendLayout();
            this.pn_top.SuspendLayout();
            this.SuspendLayout();
            // 
            // tb_search
            // 
            this.tb_search.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tb_search.Location = new System.Drawing.Point(3, 3);
            this.tb_search.Name = "tb_search";
            this.tb_search.Size = new System.Drawing.Size(216, 20);
            this.tb_search.TabIndex = 0;
            this.tb_search.TextChanged += new System.EventHandler(this.tb_search_TextChanged);
            // 
            // bt_symbol
            // 
            this.bt_symbol.Dock = System.Windows.Forms.DockStyle.Top;
            this.bt_symbol.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.bt_symbol.Location = new System.Drawing.Point(225, 2);
            this.bt_symbol.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.bt_symbol.Name = "bt_symbol";
            this.bt_symbol.Size = new System.Drawing.Size(51, 24);
            this.bt_symbol.TabIndex = 2;
            this.bt_symbol.Text = "Ω";
            this.bt_symbol.UseVisualStyleBackColor = true;
            this.bt_symbol.Click += new System.EventHandler(this.bt_symbol_Click);
            // 
            // cb_search
            // 
            this.cb_search.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cb_search.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_search.FormattingEnabled = true;
            this.cb_search.Items.AddRange(new object[] {
            "Process Units",
            "Variables",
            "Symbols"});
            this.cb_search.Location = new System.Drawing.Point(282, 3);
            this.cb_search.Name = "cb_search";
            this.cb_search.Size = new System.Drawing.Size(129, 21);
            this.cb_search.TabIndex = 1;
            this.cb_search.SelectedIndexChanged += new System.EventHandler(this.cb_search_SelectedIndexChanged);
            // 
            // pb
            // 
            this.pb.Location = new System.Drawing.Point(185, 56);
            this.pb.Name = "pb";
            this.pb.Size = new System.Drawing.Size(100, 23);
            this.pb.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.pb.TabIndex = 6;
            // 
            // pn_full
            // 
            this.pn_full.Controls.Add(this.lb_entries);
            this.pn_full.Controls.Add(this.pn_buttons);
            this.pn_full.Location = new System.Drawing.Point(214, 208);
            this.pn_full.Name = "pn_full";
            this.pn_full.Size = new System.Drawing.Size(200, 100);
            this.pn_full.TabIndex = 7;
            // 
            // lb_entries
            // 
            this.lb_entries.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lb_entries.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lb_entries.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.lb_entries.FormattingEnabled = true;
            this.lb_entries.ItemHeight = 20;
            this.lb_entries.Location = new System.Drawing.Point(0, 30);
            this.lb_entries.Name = "lb_entries";
            this.lb_entries.Size = new System.Drawing.Size(200, 70);
            this.lb_entries.TabIndex = 1;
            this.lb_entries.DragDrop += new System.Windows.Forms.DragEventHandler(this.lb_entries_DragDrop);
            this.lb_entries.DragEnter += new System.Windows.Forms.DragEventHandler(this.lb_entries_DragEnter);
            this.lb_entries.DragLeave += new System.EventHandler(this.lb_entries_DragLeave);
            this.lb_entries.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.lb_entries_DrawItem);
            this.lb_entries.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lb_entries_MouseDown);
            this.lb_entries.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lb_entries_MouseUp);
            // 
            // pn_buttons
            // 
            this.pn_buttons.Dock = System.Windows.Forms.DockStyle.Top;
            this.pn_buttons.Location = new System.Drawing.Point(0, 0);
            this.pn_buttons.Margin = new System.Windows.Forms.Padding(4);
            this.pn_buttons.Name = "pn_buttons";
            this.pn_buttons.Size = new System.Drawing.Size(200, 30);
            this.pn_buttons.TabIndex = 2;
            // 
            // pn_top
            // 
            this.pn_top.ColumnCount = 3;
            this.pn_top.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 53.76344F));
            this.pn_top.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 13.97849F));
            this.pn_top.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 32.25806F));
            this.pn_top.Controls.Add(this.cb_search, 2, 0);
            this.pn_top.Controls.Add(this.tb_search, 0, 0);
            this.pn_top.Controls.Add(this.bt_symbol, 1, 0);
            this.pn_top.Dock = System.Windows.Forms.DockStyle.Top;
            this.pn_top.Location = new System.Drawing.Point(0, 0);
            this.pn_top.Margin = new System.Windows.Forms.Padding(2);
            this.pn_top.Name = "pn_top";
            this.pn_top.RowCount = 1;
            this.pn_top.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pn_top.Size = new System.Drawing.Size(414, 28);
            this.pn_top.TabIndex = 8;
            // 
            // OutputSetupTree
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pn_full);
            this.Controls.Add(this.pb);
            this.Controls.Add(this.pn_top);
            this.Name = "OutputSetupTree";
            this.Size = new System.Drawing.Size(414, 400);
            this.Load += new System.EventHandler(this.OutputSetupTree_Load);
            this.pn_full.ResumeLayout(false);
            this.pn_top.ResumeLayout(false);
            this.pn_top.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion Designer Code

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputSetupTree"/> class.
        /// </summary>
        public OutputSetupTree()
        {
            // Builds the designer controls first; the three tree views are then created in code
            // and added on top of them.
            InitializeComponent();

            tv_raw = new SumoTreeView();
            tv_names = new SumoTreeView();
            tv_symbols = new SumoTreeView();

            tv_raw.ItemSpacing = 1.5f;
            tv_names.ItemSpacing = 1.5f;
            tv_symbols.ItemSpacing = 1.5f;

            tv_raw.BorderStyle = BorderStyle.None;
            tv_names.BorderStyle = BorderStyle.None;
            tv_symbols.BorderStyle = BorderStyle.None;

            tv_raw.NodeSelectionType = NodeSelectionType.Multiple;
            tv_names.NodeSelectionType = NodeSelectionType.Multiple;
            tv_symbols.NodeSelectionType = NodeSelectionType.Multiple;



            // All three trees share one handler, which casts the sender back to SumoTreeView to
            // read its selection.
            tv_raw.MouseMove += tv_MouseMove;
            tv_names.MouseMove += tv_MouseMove;
            tv_symbols.MouseMove += tv_MouseMove;

            Controls.Add(tv_raw);
            Controls.Add(tv_names);
            Controls.Add(tv_symbols);

            // Sends the search bar to the back of the z-order so that it docks first and the
            // fill-docked views take the remaining space below it.
            pn_top.SendToBack();

            pn_buttons.NodeSelected.RegisterPermanent(this.pn_buttons_NodeSelected);

            _boldfonttv = new Font(Font, FontStyle.Bold);
            LanguageSupport.Instance().LanguageChanged.RegisterPermanent(this.OutputSetupTree_LanguageChanged);

            // Index 1 of the combo box, which matches the TreeSearch value used by
            // tb_search_TextChanged when the search box text changes.
            cb_search.SelectedIndex = _SearchNames;

            

            _views[_FullView] = pn_full;
            _views[_SearchNames] = tv_names;
            _views[_SearchSymbols] = tv_symbols;
            _views[_RawTree] = tv_raw;

            // Every view fills the control and starts hidden; the shown one is then re-shown, and
            // each view index gets an empty node map.
            for (int i = 0; i < _NumTrees; i++)
            {
                _views[i].Dock = DockStyle.Fill;
                _views[i].Hide();
                _DTNtoTN[i] = new Dictionary<DisplayTreeNode, SumoTreeNode>();

                HoverFocusHelper.RegisterControl(_views[i]);
            }
            _views[_currentView].Show();

            pb.Dock = DockStyle.Fill;
            pb.Hide();

            lb_entries.AllowDrop = true;

            HoverFocusHelper.RegisterBreaker(tb_search);

            // Centers the text box vertically against the combo box row. For example, a combo
            // height of 21 with 3 px top and bottom margins gives 27, and a 20 px text box gets
            // (27 - 20) / 2 = 3 px of margin above and below.
            var c_height = cb_search.Height + cb_search.Margin.Top + cb_search.Margin.Bottom;

            tb_search.Margin = new Padding(tb_search.Margin.Left,
                (c_height - tb_search.Height) / 2,
                tb_search.Margin.Right,
                (c_height - tb_search.Height) / 2);

            pn_top.Height = c_height + pn_top.Padding.Top + pn_top.Padding.Bottom;
            bt_symbol.Height = cb_search.Height + 1;


        }
        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Rebuilds the combo box labels in the current language and restores the previous
        /// selection index, so the active search mode survives a language switch.
        /// </summary>
        private void OutputSetupTree_LanguageChanged(Object sender, EventArgs e)
        {

            var prev_index = cb_search.SelectedIndex;
            cb_search.Items.Clear();
            int name_width = 20;
            // Adds one translated label per TreeSearch value, starting at ProcUnit and stopping
            // once the integer value reaches _NumTrees; the translation key is built from the enum
            // name in upper case.
            for (TreeSearch ts = TreeSearch.ProcUnit; (int)ts < _NumTrees; ts++)
            {
                var btr = LanguageSupport.Instance().Translate("@TR_OUTPUTSETUPTREE_SEARCH_" + ts.ToString().ToUpperInvariant());
                cb_search.Items.Add(btr);

                var width = TextRenderer.MeasureText(btr, cb_search.Font).Width;
                if (width > name_width) name_width = width;
            }
            cb_search.SelectedIndex = prev_index;
        }

        /// <summary>
        /// Changing between views only toggles visibility; the trees keep their filter state and
        /// open nodes.
        /// </summary>
        private void SwitchToView(int newView)
        {
            // Re-entering the full view repaints it, so owner-drawn list items pick up a changed
            // search mode, since DrawNode shows symbols in symbol mode.
            if (_currentView == _FullView && newView == _FullView)
            {
                Refresh();
                return;
            }
            // Repeated or out-of-range requests leave the current view unchanged.
            if (newView == _currentView || newView < 0 || newView >= _NumTrees) return;
            _views[_currentView].Hide();

            _currentView = newView;
            _views[_currentView].Show();

        }

        /// <summary>
        /// Creates one tree node for the given display node under the given parent, then recurses
        /// into the display node's children, so the tree view mirrors the display hierarchy
        /// one-to-one.
        /// </summary>
        private void FillInfoRec(SumoTreeNode tn, DisplayTreeNode node, TreeSearch ts, int tree)
        {
            SumoTreeNode n = new SumoTreeNode();
            FillTreeNodeWithDisplay(n, node, ts, tree);
            tn.AddChildren(n);

            foreach (DisplayTreeNode ctn in node.Children)
                FillInfoRec(n, ctn, ts, tree);
        }

        /// <summary>
        /// Sets color and text for one tree node and registers the node pair in both maps. Process
        /// units, ports and pipes are red, variables and array elements black, and everything else
        /// blue.
        /// </summary>
        private void FillTreeNodeWithDisplay(SumoTreeNode tn, DisplayTreeNode node, TreeSearch ts, int tree)
        {
            switch (node.Category)
            {
                case DisplayNodeType.ProcUnit:
                case DisplayNodeType.Port:
                case DisplayNodeType.Pipe:
                    tn.Color = Color.Red;
                    break;
                case DisplayNodeType.Variable:
                case DisplayNodeType.ArrayElement:
                    tn.Color = Color.Black;
                    break;
                default:
                    tn.Color = Color.Blue;
                    break;
            }
            // In symbol mode only variables show their symbol; containers keep their name, so the
            // hierarchy stays readable.
            if (ts == TreeSearch.Symbol && node.Category == DisplayNodeType.Variable)
                tn.Text = node.Symbol;
            else
                tn.Text = String.IsNullOrWhiteSpace(node.FormattedName) ? node.FullName : node.FormattedName;

            _DTNtoTN[tree][node] = tn;
            _TNtoDTN[tn] = node;

            tn.ToolTipText = node.FullName;
        }

        /// <summary>
        /// Rebuilds everything from the stored display trees after array sizes change; it does
        /// nothing unless FillInfo has stored both the full and raw trees.
        /// </summary>
        public void OnArrayResized()
        {
            var raw = _trees[_RawTree];
            var tree = _trees[_FullView];
            if (raw == null || tree == null) return;

            Clear();
            raw.UpdateArraysRaw();
            tree.UpdateArraysRaw();
            this.FillInfo(GSE.WorkingTable, tree, raw);
        }

        /// <summary>
        /// Attaches icons recursively: process units get a small unit image, tables a table image,
        /// variables and array elements none, and all other nodes a directory image.
        /// </summary>
        public void CreateImageRec(DisplayTreeNode node)
        {
            switch (node.Category)
            {
                case DisplayNodeType.ProcUnit:
                    node.Image = new ProcUnitSmallImageWrapper(node.Tag as ProcUnit);
                    break;
                case DisplayNodeType.Table:
                    node.Image = new ImageWrapper(ImageCache.OSetupTable);
                    break;
                case DisplayNodeType.Variable:
                case DisplayNodeType.ArrayElement:
                    break;
                default:
                    node.Image = new ImageWrapper(ImageCache.OSetupDirectory);
                    break;
            }

            foreach (var ch in node.Children)
            {
                CreateImageRec(ch);
            }
        }

        /// <summary>
        /// Marshals to the UI thread when called from another thread, then stores the table and
        /// trees and rebuilds all three tree views from scratch.
        /// </summary>
        public void FillInfo(WorkingTable table, DisplayParameterTree tree, DisplayParameterTree raw)
        {
            if (pn_full.InvokeRequired)
            {
                pn_full.Invoke((MethodInvoker)(() => this.FillInfo(table, tree, raw)));
                return;
            }

            _table = table;
            _trees[_SearchSymbols] = tree;
            _trees[_SearchNames] = tree;
            _trees[_RawTree] = raw;
            _trees[_FullView] = tree;

            // Icons are attached before any view is drawn, since DrawNode reads node.Image.
            CreateImageRec(tree.Root);

            // Existing tree nodes and selections are dropped before refilling, so stale nodes do
            // not stay selectable.
            tv_raw.Root.ClearChildren();
            tv_symbols.Root.ClearChildren();
            tv_names.Root.ClearChildren();
            tv_raw.SelectedNodes.Clear();
            tv_symbols.SelectedNodes.Clear();
            tv_names.SelectedNodes.Clear();

            FillInfoRec(tv_raw.Root, raw.Root, TreeSearch.Raw, _RawTree);
            FillInfoRec(tv_symbols.Root, tree.Root, TreeSearch.Symbol, _SearchSymbols);
            FillInfoRec(tv_names.Root, tree.Root, TreeSearch.Variable, _SearchNames);
            // Ends in the full view with the root selected, without taking keyboard focus.
            SwitchToView(_FullView);
            SelectItem(tree.Root, false);
        }

        /// <summary>
        /// Empties all tree views, the breadcrumb, the list and both node maps, and drops the table
        /// reference. It marshals to the UI thread like FillInfo.
        /// </summary>
        public void Clear()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => this.Clear()));
                return;
            }
            tv_names.Root.ClearChildren();
            tv_raw.Root.ClearChildren();
            tv_symbols.Root.ClearChildren();
            pn_buttons.ApplyTreePosition(null);
            lb_entries.Items.Clear();

            for (int i = 0; i < _NumTrees; i++)
            {
                _DTNtoTN[i].Clear();
            }
            _TNtoDTN.Clear();

            if (_table != null)
            {
                _table = null;
            }
        }

        /// <summary>
        /// In the full view this moves the breadcrumb to the node and lists its children; in a tree
        /// view it expands the matching tree node and scrolls it into view, and does nothing if the
        /// node has no tree node in that view.
        /// </summary>
        private void SelectItem(DisplayTreeNode sel, bool focus = true)
        {
            if (_views[_currentView].InvokeRequired)
            {
                _views[_currentView].Invoke((MethodInvoker)(() => SelectItem(sel)));
                return;
            }
            if (_currentView == _FullView)
            {
                _fullselected = sel;

                pn_buttons.ApplyTreePosition(_fullselected);

                lb_entries.Items.Clear();
                foreach (var ch in sel.Children)
                {
                    lb_entries.Items.Add(ch);
                }
            }
            else if (_DTNtoTN[_currentView].ContainsKey(sel))
            {
                var tn = _DTNtoTN[_currentView][sel];
                var v = _views[_currentView] as SumoTreeView;
                tn.IsOpen = true;

                v.EnsureVisible(tn, true, true);
            }
            if (focus) Focus();
        }

        /// <summary>
        /// Moves the browser to the node registered under the given quick-jump key, ignoring calls
        /// before the model is at least initialized. Search views fall back to the full view first,
        /// because they share its display tree.
        /// </summary>
        public void OnQuickJump(string jumper)
        {
            if (GSE.Engine.Core.ModelLoaded < ModelLoadedStatus.Initialized)
                return;

            if (_currentView == _SearchNames || _currentView == _SearchSymbols)
            {
                SwitchToView(_FullView);
            }
            else if (_currentView == _RawTree)
            {
                SwitchToView(_RawTree);
            }

            // The raw tree may have no quick-jump table; in that case only the search filter is
            // re-applied, below.
            if (_trees == null || _trees[_currentView] == null || _trees[_currentView].QuickJump == null)
                return;

            if (_trees[_currentView].QuickJump.ContainsKey(jumper))
            {
                var sel = _trees[_currentView].QuickJump[jumper];

                // When a table is currently shown in the full view, the jump tries to land on the
                // same-named table under the new node. For example, looking at a table named
                // "Results" on unit A and jumping to unit B selects B's "Results" child if B has
                // one, or otherwise B itself.
                if (_currentView == _FullView && _fullselected != null && _fullselected.Category == DisplayNodeType.Table)
                {
                    foreach (var ch in sel.Children)
                    {
                        if (ch.Category == DisplayNodeType.Table && ch.FormattedName == _fullselected.FormattedName)
                        {
                            sel = ch;
                            break;
                        }
                    }
                }

                SelectItem(sel, false);
            }
            // Re-runs the search so the filter roots follow the plant selection that triggered the
            // jump.
            tb_search_TextChanged(this, EventArgs.Empty);
        }

        #region TreeView Drag & Drop

        /// <summary>
        /// Starts a drag when the left button moves over a tree with selected nodes; only variable
        /// and array-element nodes produce VariableItems, and no drag starts if none were created.
        /// </summary>
        private void tv_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            var tv = ((SumoTreeView)sender);
            if (tv.SelectedNodes.Count > 0)
            {
                var vl = new List<VariableItem>();
                foreach (var sn in tv.SelectedNodes)
                {
                    var node = _TNtoDTN[sn];
                    if (node.Category == DisplayNodeType.ArrayElement)
                    {
                        var varsys = VariableItem.Create(GSE.Engine, _table, node.FullName, node.Decimals);
                        if (varsys != null)
                        {
                            // An array element's original name is parsed as its integer index,
                            // e.g. "3" becomes ArrayIndex 3.
                            varsys.ArrayIndex = Convert.ToInt32(node.OriginalName);
                            vl.Add(varsys);
                        }
                    }
                    else if (node.Category == DisplayNodeType.Variable)
                    {
                        var varsys = VariableItem.Create(GSE.Engine, _table, node.FullName, node.Decimals);
                        if (varsys != null)
                            vl.Add(varsys);
                    }
                }

                if (vl.Count > 0)
                    DoDragDrop(new VariableItemsArgs(vl), DragDropEffects.All);
            }
        }

        #endregion TreeView Drag & Drop

        #region Search Filtering

        /// <summary>
        /// Filters a tree bottom-up. Leaves and variables are visible when the slash-wrapped
        /// lower-case text contains the filter, and a container is visible when any child
        /// qualifies. A match counts toward its parents only below one of filterRoots; crossedRoot
        /// turns true when the walk enters such a root.
        /// </summary>
        private bool FilterLeaves(SumoTreeNode node, string filter_text, bool openEverything, HashSet<DisplayTreeNode> filterRoots, bool crossedRoot)
        {
            DisplayTreeNode d_node = null;
            if (_TNtoDTN.ContainsKey(node))
            {
                d_node = _TNtoDTN[node];
                if (filterRoots.Contains(d_node)) crossedRoot = true;
            }

            if (node.Children.Count == 0 || (d_node != null && d_node.Category == DisplayNodeType.Variable))
            {
                // The slashes let "/" in the filter anchor the start or end of a name. For
                // example, the text "Flow" becomes "/flow/", which matches "/flow" and "low/" but
                // not "/low". An empty filter matches every node.
                node.Visible = ("/" + node.Text.ToLowerInvariant() + "/").Contains(filter_text);
                return node.Visible && crossedRoot;
            }

            bool c = false;
            foreach (var ch in node.Children)
                c |= FilterLeaves(ch, filter_text, openEverything, filterRoots, crossedRoot);

            node.Visible = c;
            // Opening is only ever added, never removed, so nodes the user expanded stay open.
            node.IsOpen |= openEverything;
            return c;
        }

        /// <summary>
        /// Makes a whole subtree visible, optionally opening every node; it is used once a unit
        /// name matches, so all its contents show.
        /// </summary>
        private bool FilterAny(SumoTreeNode node, bool openEverything)
        {
            node.Visible = true;
            node.IsOpen |= openEverything;
            foreach (var ch in node.Children)
                FilterAny(ch, openEverything);

            return true;
        }

        /// <summary>
        /// Finds process units, ports and pipes whose slash-wrapped text contains the filter and
        /// reveals their entire subtree. Other nodes are visible only if a descendant unit matches.
        /// Unlike FilterLeaves, the text is not lower-cased here, so this match is case-sensitive.
        /// </summary>
        private bool FilterUnits(SumoTreeNode node, string filter_text, bool openEverything = true)
        {
            DisplayTreeNode d_node;
            if (_TNtoDTN.TryGetValue(node, out d_node))
            {
                if (d_node.Category == DisplayNodeType.ProcUnit ||
                    d_node.Category == DisplayNodeType.Port ||
                    d_node.Category == DisplayNodeType.Pipe)
                {
                    node.Visible = ("/" + node.Text + "/").Contains(filter_text);
                    if (node.Visible) FilterAny(node, openEverything);
                    return node.Visible;
                }
            }

            bool c = false;
            foreach (var ch in node.Children)
                c |= FilterUnits(ch, filter_text, openEverything);
            node.Visible = c;
            return c;
        }

        #endregion Search Filtering

        #region TextBox Search
        /// <summary>
        /// Applies the search box and combo box: an empty search returns to the full view except in
        /// raw mode, otherwise it picks the view for the mode and filters it. It does nothing
        /// before FillInfo has stored a tree.
        /// </summary>
        private void tb_search_TextChanged(object sender, EventArgs e)
        {
            if (_trees[_SearchNames] == null) return;

            // The combo index is cast straight to TreeSearch, so the item order must match the
            // enum order.
            var treesearch = (TreeSearch)cb_search.SelectedIndex; // = {Process Units, Variables, Symbols}

            if (tb_search.Text == "" && treesearch != TreeSearch.Raw)
            {
                SwitchToView(_FullView);
                return;
            }

            switch (treesearch)
            {
                case TreeSearch.Raw: SwitchToView(_RawTree); break;
                case TreeSearch.ProcUnit:
                case TreeSearch.Variable: SwitchToView(_SearchNames); break;
                case TreeSearch.Symbol: SwitchToView(_SearchSymbols); break;
            }
            // Process-unit mode filters the names tree by unit names; the other modes filter
            // leaves under the chosen roots.
            if (treesearch == TreeSearch.ProcUnit)
            {
                FilterUnits((_views[_currentView] as SumoTreeView).Root, tb_search.Text, true);
            }
            else
            {
                // Restricts leaf matches to the units and pipes selected on the drawing board.
                // Each selected id is looked up as a quick-jump key, and for a pipe both port
                // nodes, keyed "ownerIdentifier/originalName", are added as roots.
                var roots = new HashSet<DisplayTreeNode>();


                var quickjump = _trees[_currentView];
                if (quickjump.QuickJump != null)
                {
                    foreach (var id in GSE.DrawingBoard.PlantView.SelectedIds)
                    {
                        if (quickjump.QuickJump.ContainsKey(id.ToString()))
                            roots.Add(quickjump.QuickJump[id.ToString()]);

                        //filter out the connected pipes.

                        if (GSE.WorkingTable.Pipes.ContainsKey(id))
                        {
                            Pipe pipeopt = GSE.WorkingTable.Pipes[id];

                            var value = string.Format("{0}/{1}", pipeopt.Input.Owner.Identifier, pipeopt.Input.OriginalName);
                            if (quickjump.QuickJump.ContainsKey(value))
                                roots.Add(quickjump.QuickJump[value]);

                            value = string.Format("{0}/{1}", pipeopt.Output.Owner.Identifier, pipeopt.Output.OriginalName);
                            if (quickjump.QuickJump.ContainsKey(value))
                                roots.Add(quickjump.QuickJump[value]);
                        }
                    }
                }
                // With nothing selected the whole tree is the root, so every match counts. Nodes
                // are opened only when the search text is non-empty.
                if (roots.Count == 0) roots.Add(quickjump.Root);
                FilterLeaves((_views[_currentView] as SumoTreeView).Root, tb_search.Text.ToLowerInvariant(),
                     tb_search.Text != "", roots, false);
            }

            _views[_currentView].Refresh();
        }

        #endregion TextBox Search

        #region ComboBox Search

        /// <summary>
        /// Re-applies the filter in the newly chosen mode, then focuses the visible view if it
        /// exists.
        /// </summary>
        private void cb_search_SelectedIndexChanged(object sender, EventArgs e)
        {
            tb_search_TextChanged(sender, e);
            if (_views != null && _currentView >= 0 && _currentView < _views.Length && _views[_currentView] != null)
                _views[_currentView].Focus();
        }

        #endregion ComboBox Search

        /// <summary>
        /// Re-applies the current full-view selection, which refreshes the breadcrumb and list. Any
        /// failure is logged and reported to the user instead of propagating.
        /// </summary>
        private void pn_buttons_Resize(object sender, EventArgs e)
        {
            try
            {
                GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: output setup tree");

                if (_fullselected != null)
                {
                    SelectItem(_fullselected);
                }
            }
            catch (Exception ee)
            {
                GSE.Logger.LogError("GUI_OPERATION", "Resize Error");
                GSE.Logger.LogException(ee);
                SumoMessageBox.Show("Resize error occured. Please send the log to support@vendor.example (logs are found at View->Directories->Logs)");
            }
        }

        /// <summary>
        /// On load, the selection is reapplied and the combo box receives its translated labels
        /// before first use.
        /// </summary>
        private void OutputSetupTree_Load(object sender, EventArgs e)
        {
            pn_buttons_Resize(sender, e);
            OutputSetupTree_LanguageChanged(this, EventArgs.Empty);
        }

        //Buttons -- easily replaceable with ExplorerLikeTreePosition
        private void bt_parent_Click(object sender, EventArgs e)
        {
            if (_fullselected != null && _fullselected.Parent != null)
                SelectItem(_fullselected.Parent);
        }

        /// <summary>
        /// Navigates into the clicked list entry, but only if that entry has children; leaves stay
        /// in place so they can be dragged.
        /// </summary>
        private void lb_entries_MouseUp(object sender, MouseEventArgs e)
        {
            if (_fullselected != null
                && lb_entries.SelectedIndex >= 0
                && lb_entries.SelectedIndex < _fullselected.Children.Count
                && _fullselected.Children[lb_entries.SelectedIndex].Children.Count > 0)
            {
                SelectItem(_fullselected.Children[lb_entries.SelectedIndex]);
            }
        }

        /// <summary>
        /// Owner-draw handler; it skips indices outside the shown node's children, which can happen
        /// when the list and _fullselected disagree.
        /// </summary>
        private void lb_entries_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (_fullselected == null || e.Index < 0 || e.Index >= _fullselected.Children.Count)
                return;
            DisplayTreeNode d = _fullselected.Children[e.Index];
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;

            e.DrawBackground();

            DrawNode(e.Graphics, d, e.Bounds);
        }

        /// <summary>
        /// Draws one entry: in symbol mode variables show their symbol, and every other case uses
        /// the node's own text.
        /// </summary>
        private void DrawNode(Graphics gr, DisplayTreeNode node, Rectangle bounds)
        {
            string text = "";
            if ((TreeSearch)cb_search.SelectedIndex == TreeSearch.Symbol)
            {
                if (node.Category == DisplayNodeType.Variable)
                {
                    text = node.Symbol;
                }
                else
                {
                    text = node.GetText();
                }
            }
            else
            {
                text = node.GetText();
            }

            SizeF s = gr.MeasureString(text, Font);
            if (node.Image != null)
            {
                // The icon is a square of 90% of the row height, inset 5% from the top. For
                // example, a 20 px row gets an 18 x 18 icon 1 px down, and the text height stands
                // in for the icon width when offsetting the text.
                node.Image.DrawImage(gr, bounds.Left, bounds.Top + bounds.Height * 0.05f,
                    bounds.Height * 0.9f, bounds.Height * 0.9f);
                gr.DrawString(text, Font, _br,
                    bounds.Left + s.Height + 5 * Constants.DPI.DPIScale, bounds.Top + bounds.Height / 2 - s.Height / 2);
            }
            else
            {
                gr.DrawString(text, Font, _br,
                    bounds.Left + 5 * Constants.DPI.DPIScale, bounds.Top + bounds.Height / 2 - s.Height / 2);
            }
        }

        /// <summary>
        /// Only variables, array elements and tables can be dragged from the list; other containers
        /// are only navigated.
        /// </summary>
        private bool DraggableNode(DisplayTreeNode node)
        {
            switch (node.Category)
            {
                case DisplayNodeType.ArrayElement:
                case DisplayNodeType.Variable:
                case DisplayNodeType.Table:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Collects VariableItems for a node: variables and array elements yield one item each,
        /// with their rule copied, and any other node recurses into its children. A table therefore
        /// drags all the variables beneath it.
        /// </summary>
        private void CreateVariables_Rec(DisplayTreeNode node, List<VariableItem> lst)
        {
            if (node.Category == DisplayNodeType.Variable)
            {
                var vi = VariableItem.Create(GSE.Engine, _table, node.FullName, node.Decimals);
                if (vi != null)
                {
                    vi.Rule = node.Rule;
                    lst.Add(vi);
                }
            }
            else if (node.Category == DisplayNodeType.ArrayElement)
            {
                var vi = VariableItem.Create(GSE.Engine, _table, node.FullName, node.Decimals);
                if (vi != null)
                {
                    vi.ArrayIndex = Convert.ToInt32(node.OriginalName);
                    vi.Rule = node.Rule;
                    lst.Add(vi);
                }
            }
            else
            {
                foreach (var ch in node.Children)
                    CreateVariables_Rec(ch, lst);
            }
        }

        /// <summary>
        /// Starts a drag from the selected list entry, passing the entry's formatted name along
        /// when it is not a single variable. Afterwards a variable entry is deselected, while a
        /// container entry keeps its selection so a drop back onto it can be detected.
        /// </summary>
        private void lb_entries_MouseDown(object sender, MouseEventArgs e)
        {
            if (lb_entries.SelectedIndex < 0 || _fullselected == null || _fullselected.Children.Count <= lb_entries.SelectedIndex)
                return;

            var node = _fullselected.Children[lb_entries.SelectedIndex];
            if (!DraggableNode(node))
                return;

            var vl = new List<VariableItem>();

            CreateVariables_Rec(node, vl);
            if (vl.Count > 0)
                DoDragDrop(new VariableItemsArgs(vl, node.Category != DisplayNodeType.Variable ? node.FormattedName : null),
                    DragDropEffects.All);

            if (lb_entries.SelectedIndex != -1 && _fullselected.Children[lb_entries.SelectedIndex].Category == DisplayNodeType.Variable)
            {
                lb_entries.SelectedIndex = -1;
            }
        }

        private void pn_buttons_NodeSelected(object sender, TreePosEventArgs e)
        {
            var node = e.TreePosition as DisplayTreeNode;
            if (node == null)
                return;

            SelectItem(node);
        }

        /// <summary>
        /// A drop onto the still-selected entry acts like a click on it, opening that entry; a drop
        /// anywhere else clears the selection.
        /// </summary>
        private void lb_entries_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs)))
            {
                var itemRect = lb_entries.GetItemRectangle(lb_entries.SelectedIndex);
                Point cp = lb_entries.PointToClient(new Point(e.X, e.Y));
                if (itemRect.Top <= cp.Y && itemRect.Bottom >= cp.Y)
                {
                    lb_entries_MouseUp(sender, new MouseEventArgs(MouseButtons.Left, 1, e.X, e.Y, 0));
                }
                else
                    lb_entries.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Drops are accepted only while a list entry is selected and the data carries
        /// VariableItemsArgs.
        /// </summary>
        private void lb_entries_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = (lb_entries.SelectedIndex >= 0 && e.Data.GetDataPresent(typeof(VariableItemsArgs)))
                ? DragDropEffects.All : DragDropEffects.None;
        }

        private void lb_entries_DragLeave(object sender, EventArgs e)
        {
            lb_entries.SelectedIndex = -1;
        }

        #endregion Private Methods

        #region Symbols
        /// <summary>
        /// Opens the symbol picker modally; the handler is registered only for the dialog's
        /// lifetime and unregistered before disposal.
        /// </summary>
        private void bt_symbol_Click(object sender, EventArgs e)
        {
            using (var isf = new InsertSymbolForm())
            {
                isf.InsertSymbol.RegisterProject(this.isf_InsertSymbol);
                isf.ShowDialog();
                isf.InsertSymbol.Unregister(this.isf_InsertSymbol);
            }
        }

        /// <summary>
        /// Appends the chosen symbol to the search box, which raises TextChanged and re-runs the
        /// filter.
        /// </summary>
        private void isf_InsertSymbol(object sender, StringEventArgs e)
        {
            tb_search.Text += e.Message;
        }

        public void DPIChanged(object sender, SumoGUITools.Support.DPIChangedEventArgs e)
        {
            // Scales the list row height from a 16 px base; for example, a DPI scale of 1.5 gives
            // 24 px rows.
            lb_entries.ItemHeight = (int)(16*Constants.DPI.DPIScale);
        }

        #endregion
    }
}
