/*
 * Shows a modal dialog in which an embedded DataInputForm loads a table, and hands that table back
 * to the caller. ImportTable resets the form and disables OK before showing the dialog. The form's
 * NewInputData event re-enables OK, and pressing OK closes the dialog with OK so the form's
 * InputData is returned; any other close yields null.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sumo.GUI.Panels.InputConfiguration;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using SumoGUITools.Support;
using Sumo.Support.DataManipulation;
using AlriBex.Support;

namespace Sumo.GUI.Charts.Timecharts
{
    internal class ImportDataWindow : Form
    {
        private IContainer components;

        private DataInputForm dif_import;
        private Button bt_ok;

        public ImportDataWindow()
        {
            this.InitializeComponent();

            this.dif_import.NewInputData.RegisterPermanent(this.dif_import_NewInputData);
            this.Icon = ImageCache.Icon;
        }

        private void ImportDataWindow_Load(object sender, EventArgs e)
        {
            this.dif_import.HideExtra(true);
            LanguageSupport.Instance().AddControl(
                this.bt_ok,
                LanguageSupport.ControlText,
                "@TR_GUI_GENERALBUTTON_OK");
        }

        private void dif_import_NewInputData(object sender, EventArgs e)
        {
            this.bt_ok.Enabled = true;
        }

        private void bt_ok_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it, and the value becomes what
            // ShowDialog returns in ImportTable.
            this.DialogResult = DialogResult.OK;
        }

        public InputDataTable ImportTable(WorkingTable table)
        {
            this.dif_import.ValidateHeaders = false;
            this.bt_ok.Enabled = false;
            // OK starts disabled and the previous table is cleared, so a reused window can only
            // return data loaded while it is shown this time.
            this.dif_import.ClearTable();

            if (DialogResult.OK == this.ShowDialog())
            {
                return this.dif_import.InputData;
            }

            return null;
        }

        public void DPIChanged(object sender, DPIChangedEventArgs e)
        {
            this.dif_import.DPIChanged(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.dif_import = new DataInputForm();
            this.bt_ok = new Button();
            this.SuspendLayout();
            this.dif_import.Dock = DockStyle.Fill;
            this.dif_import.InputData = null;
            this.dif_import.Location = new Point(0, 0);
            this.dif_import.Margin = new Padding(4);
            this.dif_import.Name = "dif_import";
            this.dif_import.OwnerProcUnit = 0;
            this.dif_import.Size = new Size(592, 334);
            this.dif_import.TabIndex = 0;
            this.dif_import.ValidateHeaders = true;

            this.bt_ok.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            this.bt_ok.Location = new Point(505, 12);
            this.bt_ok.Name = "bt_ok";
            this.bt_ok.Size = new Size(75, 23);
            this.bt_ok.TabIndex = 1;
            this.bt_ok.Text = "ok";
            this.bt_ok.UseVisualStyleBackColor = true;
            this.bt_ok.Click += new EventHandler(this.bt_ok_Click);

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(592, 334);
            this.Controls.Add(this.bt_ok);
            this.Controls.Add(this.dif_import);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportDataWindow";
            this.Text = "ImportDataWindow";
            this.Load += new EventHandler(ImportDataWindow_Load);
            this.ResumeLayout(false);
        }
    }
}
