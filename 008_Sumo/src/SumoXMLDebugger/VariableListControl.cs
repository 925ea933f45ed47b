using System;
using System.Linq;
using System.Windows.Forms;

namespace SumoXMLDebugger
{
    /// <summary>
    /// A variable list with a search box: typing lists the loaded model's variables whose full name
    /// contains the text; the owner may also fill VariableList itself.
    /// </summary>
    class VariableListControl : UserControl
    {
        private readonly TextBox tb_search = new TextBox { Dock = DockStyle.Top };

        public ListBox VariableList { get; } = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };

        public SumoXML SumoXML { get; set; }

        public VariableListControl()
        {
            Controls.Add(VariableList);
            Controls.Add(tb_search);
            tb_search.TextChanged += tb_search_TextChanged;
        }

        private void tb_search_TextChanged(object sender, EventArgs e)
        {
            if (SumoXML == null || tb_search.Text == "")
                return;
            VariableList.BeginUpdate();
            VariableList.Items.Clear();
            foreach (var v in SumoXML.Variables.Values.Where(v => v.FullName.IndexOf(tb_search.Text, StringComparison.OrdinalIgnoreCase) >= 0))
                VariableList.Items.Add(v);
            VariableList.EndUpdate();
        }
    }
}
