/*
 * Walks the variable dependencies of a loaded model. Picking a variable in the search list, or
 * double-clicking an entry, makes it current. Walk then fills the upper list from the variable's
 * Dependent entries and the lower list from its DependsOnMe entries. Selecting an entry sends that
 * dependency's equation, paired with the current variable, to the debugger form set in MainForm.
 * Init rebinds the search list to another model and empties the view.
 */
using System;
using System.Windows.Forms;

namespace SumoXMLDebugger
{
    /// <summary>
    /// Walks the dependencies of a variable: what it is computed from and what reads it. Double-click
    /// walks to the variable of a dependency; selecting one shows its equation in the XML debugger.
    /// </summary>
    class DependencyWalkerForm : Form
    {
        private readonly VariableListControl vlc = new VariableListControl { Dock = DockStyle.Left, Width = 260 };
        private readonly Label lb_current = new Label { Dock = DockStyle.Top, Height = 24 };
        private readonly ListBox lb_dependsOn = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, FormattingEnabled = true };
        private readonly ListBox lb_usedBy = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, FormattingEnabled = true };
        /// <summary>
        /// ShowEquation pairs each selected equation with this variable, the one both lists were
        /// last filled for.
        /// </summary>
        private SumoVariable _current;

        public XmlDebuggerForm MainForm { get; set; }

        public DependencyWalkerForm()
        {
            Text = "Dependency Walker";
            Width = 900;
            Height = 500;
            var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            split.Panel1.Controls.Add(lb_dependsOn);
            split.Panel1.Controls.Add(new Label { Text = "Depends on", Dock = DockStyle.Top });
            split.Panel2.Controls.Add(lb_usedBy);
            split.Panel2.Controls.Add(new Label { Text = "Used by", Dock = DockStyle.Top });
            Controls.Add(split);
            Controls.Add(lb_current);
            Controls.Add(vlc);

            vlc.VariableList.SelectedValueChanged += (s, e) => Walk(vlc.VariableList.SelectedItem as SumoVariable);
            // The lists hold the SumoDependency objects themselves and Format only picks the name
            // shown, so the selection handlers can cast the items back to dependencies.
            lb_dependsOn.Format += (s, e) => e.Value = ((SumoDependency)e.ListItem).DependsOn.FullName;
            lb_usedBy.Format += (s, e) => e.Value = ((SumoDependency)e.ListItem).Dependent.FullName;
            lb_dependsOn.SelectedIndexChanged += (s, e) => ShowEquation(lb_dependsOn.SelectedItem as SumoDependency);
            lb_usedBy.SelectedIndexChanged += (s, e) => ShowEquation(lb_usedBy.SelectedItem as SumoDependency);
            // With nothing selected the dependency is null, so the walk clears the view.
            lb_dependsOn.DoubleClick += (s, e) => Walk((lb_dependsOn.SelectedItem as SumoDependency)?.DependsOn);
            lb_usedBy.DoubleClick += (s, e) => Walk((lb_usedBy.SelectedItem as SumoDependency)?.Dependent);
        }

        /// <summary>
        /// Binds the walker to a loaded model; null detaches it while another model loads.
        /// </summary>
        public void Init(SumoXML sumoxml)
        {
            vlc.SumoXML = sumoxml;
            // The old model's variables are removed here because the search box refills the list
            // only after text is typed.
            vlc.VariableList.Items.Clear();
            Walk(null);
        }

        private void Walk(SumoVariable v)
        {
            _current = v;
            lb_current.Text = v == null ? "" : v.FullName + " (" + v.Role + ")";
            lb_dependsOn.Items.Clear();
            lb_usedBy.Items.Clear();
            if (v == null)
                return;
            foreach (var dep in v.Dependent)
                lb_dependsOn.Items.Add(dep);
            foreach (var dep in v.DependsOnMe)
                lb_usedBy.Items.Add(dep);
        }

        private void ShowEquation(SumoDependency dep)
        {
            if (dep == null || MainForm == null)
                return;
            // Clearing first means the debugger shows just this one equation, and the history
            // records that view.
            MainForm.ClearShownEquations();
            MainForm.AddShownEquation(dep.Equation, _current, false);
            MainForm.AddCurrentToHistory();
            MainForm.Refresh();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only hidden, so the walker keeps its model until the debugger loads another.
            e.Cancel = true;
            Hide();
            // The base call still raises FormClosing to any handlers, and they see Cancel already
            // set.
            base.OnFormClosing(e);
        }
    }
}
