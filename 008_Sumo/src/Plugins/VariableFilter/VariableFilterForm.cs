/*
 * Lets the user build a list of variable filters. On load the target combo is filled from
 * _filters, and each target change refills the operator combo from that FilterType's Operators. An
 * operator change then enables the value box only when that operator needs a value. The combo
 * indexes match positions in _filters and Operators because the combos are filled in that order.
 * Add builds an IFilter from the selected target, the operator, the value text and the include
 * choice, and appends it to the list box, which shows its ToString.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Sumo.Engine;

namespace Sumo.Plugins.VariableFilter
{
    partial class VariableFilterForm : Form
    {
        public SumoCore Core { get; set; }

        private List<FilterType> _filters = new List<FilterType>();

        public VariableFilterForm()
        {
            InitializeComponent();
            _filters.Add(new SymbolFilterType());
        }

        private void VariableFilterForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When the user closes it, only hides and cancels the close, so the single form owned
            // by the plug-in stays usable for the next menu click.
            if (e.CloseReason != CloseReason.UserClosing)
                return;
            Hide();
            e.Cancel = true;
        }

        private void VariableFilterForm_Load(object sender, EventArgs e)
        {
            foreach (FilterType f in _filters)
                cb_filterTarget.Items.Add(f.Target);
            // Setting index 0 raises SelectedIndexChanged, which fills the operator combo, so this
            // needs at least one filter type in _filters.
            cb_filterTarget.SelectedIndex = 0;
            cb_include.SelectedIndex = 0;
        }

        private void cb_filterTarget_SelectedIndexChanged(object sender, EventArgs e)
        {
            cb_operator.Items.Clear();
            if (cb_filterTarget.SelectedIndex < 0)
                return;
            foreach (OperatorType op in _filters[cb_filterTarget.SelectedIndex].Operators)
                cb_operator.Items.Add(op.OperatorName);
            cb_operator.SelectedIndex = 0;
        }

        private void cb_operator_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cb_filterTarget.SelectedIndex < 0)
                return;
            if (cb_operator.SelectedIndex < 0)
                return;
            tb_value.Enabled = _filters[cb_filterTarget.SelectedIndex].Operators[cb_operator.SelectedIndex].NeedValue;
        }

        private void bt_add_Click(object sender, EventArgs e)
        {
            // Index 0 of cb_include is "Require", so it maps to include true and "Remove" maps to
            // false.
            lb_filters.Items.Add(_filters[cb_filterTarget.SelectedIndex].CreateFilter(_filters[cb_filterTarget.SelectedIndex].Operators[cb_operator.SelectedIndex], tb_value.Text, cb_include.SelectedIndex == 0));
        }
    }
}
