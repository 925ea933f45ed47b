/*
 * Dialog that reads a tab-separated table from the clipboard, shows it in a read-only grid and
 * exposes it through the public arrays. The header row must start with "symbol" and end with
 * "unit", and the columns between them become Headers. Each later line gives a symbol, one number
 * per header and a unit. The OK button starts disabled and bt_paste_Click enables it only after a
 * parse that got past every check. A caller that gets DialogResult.OK can therefore read Headers,
 * Cells, Symbols and Units.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SumoGUITools.Support;
using Sumo.Support.Logging;
using Sumo.Support.Conversion;
using AlriBex.Support;

namespace Sumo.GUI.Charts.Tables
{

    internal class ImportDataTableForm : Form
    {
        public ImportDataTableForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set only by bt_paste_Click. Headers holds the header columns between Symbol and Unit.
        /// </summary>
        public string[] Headers;
        /// <summary>
        /// Indexed [header column, data row]. Data line n of the clipboard goes to row n - 1.
        /// </summary>
        public double[,] Cells;
        public string[] Symbols;
        public string[] Units;

        private System.ComponentModel.IContainer components = null;
        private Panel pn_buttons;
        private Button bt_paste;
        private DataGridView dgv_data;
        private Button bt_ok;
        private Button bt_cancel;

        /// <summary>
        /// Translates the message key together with args and shows it in an information box that
        /// has a translated title.
        /// </summary>
        private void MessageError(string msg, params string[] args)
        {
            SumoMessageBox.Show(LanguageSupport.Instance().Translate(msg, args), LanguageSupport.Instance().Translate("@TR_DATAINPUT_INFORMATIONTITLE"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void bt_paste_Click(object sender, EventArgs e)
        {
          
            if (!ClipboardWrapper.ContainsText())
            {
                MessageError("@ERROR_DATAINPUT_NODATAONCLIPBOARD");
                return;
            }

            // Carriage returns are stripped so that text with CRLF or LF line endings both split
            // on '\n'.
            string strdata = ClipboardWrapper.GetText().Replace("\r", "");
            if (strdata == "")
            {
                MessageError("@ERROR_DATAINPUT_NODATAONCLIPBOARD");
                return;
            }

            string[] datastr = strdata.Split('\n');
            // A header row and at least one more line are required.
            if ((datastr == null) || (datastr.Length < 2) || (datastr[0] == ""))
            {
                MessageError("@ERROR_DATAINPUT_NODATAONCLIPBOARD");
                return;
            }

            string[] longstr = datastr[0].Split('\t');
            if ((longstr == null) | (longstr.Length < 2))
            {
                MessageError("@ERROR_DATAINPUT_NODATAONCLIPBOARD");
                return;
            }
            // The first and last header cells are compared without regard to case.
            if (longstr[0].ToLowerInvariant() != "symbol")
            {
                MessageError("@ERROR_DATAINPUT_FIRSTROWNOSYMBOL");
                return;
            }
            if (longstr[longstr.Length - 1].ToLowerInvariant() != "unit")
            {
                MessageError("@ERROR_DATAINPUT_FIRSTROWNOUNIT");
                return;
            }

            dgv_data.Columns.Clear();
            dgv_data.Rows.Clear();

            // Example: the header "Symbol\tA\tB\tUnit" gives xax 2 and Headers {"A", "B"}.
            int xax = longstr.Length - 2; // unit is last column, symbol first
            Headers = new string[xax];
            for (int i = 1; i < longstr.Length - 1; i++)
            {
                Headers[i - 1] = longstr[i];
            }

            // Trailing blank lines are dropped. Row 0 is the header, so eof is both the index of
            // the last non-blank line and the number of data rows. The header check stops the loop
            // at 0 at the latest.
            int eof = datastr.Length - 1;
            while (String.IsNullOrWhiteSpace(datastr[eof]))
            {
                eof--;
            }

            Cells = new double[xax, eof];
            Symbols = new string[eof];
            Units = new string[eof];
            for (int i = 1; i <= eof; i++)
            {
                datastr[i] = datastr[i].Trim();
                // A blank line inside the data keeps its row, with a null symbol and unit and zero
                // cells.
                if (datastr[i] == "")
                {
                    continue;
                }
                // Short rows fill only the columns they have, and cells past xax are ignored.
                longstr = datastr[i].Split('\t');
                //1st is Symbol
                Symbols[i - 1] = longstr[0];
                //last is unit
                for (int j = 1; (j <= xax) && (j < longstr.Length); j++)
                {
                    Cells[j - 1, i - 1] = SumoConverter.ToDouble(longstr[j]);
                }
                // Example: with xax 2, the row "x\t1\t2\tm" has 4 parts, which is more than 3, so
                // Units gets "m".
                if (longstr.Length > xax + 1)
                {
                    Units[i - 1] = longstr[xax + 1];
                }
            }

            //prepare for update datawindow
            dgv_data.Columns.Clear();
            var dgvtextSym = new DataGridViewTextBoxColumn();
            dgvtextSym.SortMode = DataGridViewColumnSortMode.NotSortable;
            dgvtextSym.HeaderText = "Symbol";
            dgv_data.Columns.Add(dgvtextSym);
            foreach (string head in Headers)
            {
                var dgvtext = new DataGridViewTextBoxColumn();
                dgvtext.HeaderText = head;
                dgvtext.SortMode = DataGridViewColumnSortMode.NotSortable;
                dgv_data.Columns.Add(dgvtext);
            }
            var dgvtextUnit = new DataGridViewTextBoxColumn();
            dgvtextUnit.HeaderText = "Unit";
            dgvtextUnit.SortMode = DataGridViewColumnSortMode.NotSortable;
            dgv_data.Columns.Add(dgvtextUnit);

            // One grid row is added for each entry in Symbols, blank-line rows included.
            for (int i = 0; i < Symbols.Length; i++)
            {
                dgv_data.Rows.Add();
                DataGridViewRow row = dgv_data.Rows[dgv_data.Rows.Count - 1];

                row.Cells[0].Value = Symbols[i];
                // The unit column comes after the symbol column and every header column.
                row.Cells[Headers.Length + 1].Value = Units[i];
                for (int j = 0; j < Headers.Length; j++)
                {
                    row.Cells[j + 1].Value = Cells[j, i];
                }
            }
            // This enabling is the only way to reach the OK result with filled arrays.
            bt_ok.Enabled = true;
           
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// bt_ok and bt_cancel carry DialogResult values, so clicking either one closes the dialog
        /// with that result when it is shown with ShowDialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.pn_buttons = new Panel();
            this.bt_paste = new Button();
            this.dgv_data = new DataGridView();
            this.bt_ok = new Button();
            this.bt_cancel = new Button();
            this.pn_buttons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_data)).BeginInit();
            this.SuspendLayout();
            // 
            // pn_buttons
            // 
            this.pn_buttons.Controls.Add(this.bt_cancel);
            this.pn_buttons.Controls.Add(this.bt_ok);
            this.pn_buttons.Controls.Add(this.bt_paste);
            this.pn_buttons.Dock = DockStyle.Top;
            this.pn_buttons.Location = new Point(0, 0);
            this.pn_buttons.Name = "pn_buttons";
            this.pn_buttons.Size = new Size(492, 50);
            this.pn_buttons.TabIndex = 0;
            // 
            // bt_paste
            // 
            this.bt_paste.Location = new Point(13, 13);
            this.bt_paste.Name = "bt_paste";
            this.bt_paste.Size = new Size(75, 23);
            this.bt_paste.TabIndex = 0;
            this.bt_paste.Text = "paste";
            this.bt_paste.UseVisualStyleBackColor = true;
            this.bt_paste.Click += new EventHandler(this.bt_paste_Click);
            // 
            // dgv_data
            // 
            this.dgv_data.AllowUserToAddRows = false;
            this.dgv_data.AllowUserToDeleteRows = false;
            this.dgv_data.BackgroundColor = Color.White;
            this.dgv_data.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_data.Dock = DockStyle.Fill;
            this.dgv_data.Location = new Point(0, 50);
            this.dgv_data.Name = "dgv_data";
            this.dgv_data.ReadOnly = true;
            this.dgv_data.RowHeadersVisible = false;
            this.dgv_data.RowTemplate.Height = 24;
            this.dgv_data.Size = new Size(492, 203);
            this.dgv_data.TabIndex = 1;
            // 
            // bt_ok
            // 
            this.bt_ok.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.bt_ok.DialogResult = DialogResult.OK;
            this.bt_ok.Enabled = false;
            this.bt_ok.Location = new Point(273, 12);
            this.bt_ok.Name = "bt_ok";
            this.bt_ok.Size = new Size(126, 23);
            this.bt_ok.TabIndex = 1;
            this.bt_ok.Text = "add to table";
            this.bt_ok.UseVisualStyleBackColor = true;
            // 
            // bt_cancel
            // 
            this.bt_cancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.bt_cancel.DialogResult = DialogResult.Cancel;
            this.bt_cancel.Location = new Point(405, 12);
            this.bt_cancel.Name = "bt_cancel";
            this.bt_cancel.Size = new Size(75, 23);
            this.bt_cancel.TabIndex = 2;
            this.bt_cancel.Text = "cancel";
            this.bt_cancel.UseVisualStyleBackColor = true;
            // 
            // ImportDataTableForm
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(492, 253);
            this.Controls.Add(this.dgv_data);
            this.Controls.Add(this.pn_buttons);
            this.Name = "ImportDataTableForm";
            this.Text = "ImportDataTableForm";
            this.pn_buttons.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_data)).EndInit();
            this.ResumeLayout(false);
        }

    }
}
