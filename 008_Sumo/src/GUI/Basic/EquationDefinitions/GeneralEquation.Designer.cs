using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;

namespace Sumo.GUI.Basic.EquationDefinitions
{
    internal partial class GeneralEquation
    {
        internal class GUIChoiceEntry : System.IDisposable
        {
            public VariableChoices Choices { get; set; }
            public System.Windows.Forms.Label Label { get; set; }
            public System.Windows.Forms.ComboBox ComboBox { get; set; }
            public System.Windows.Forms.ComboBox ComboBox2 { get; set; }
            public System.Windows.Forms.TextBox TextBox { get; set; }
            public bool TextChanged { get; set; }

            public GUIChoiceEntry(VariableChoices choices, System.Windows.Forms.Label label, System.Windows.Forms.ComboBox combobox, System.Windows.Forms.ComboBox combobox2, System.Windows.Forms.TextBox textbox, bool textchanged)
            {
                Choices = choices;
                Label = label;
                ComboBox = combobox;
                ComboBox2 = combobox2;
                TextBox = textbox;
                TextChanged = textchanged;
            }

            public void Dispose()
            {
                TextBox.Dispose();
                ComboBox.Dispose();
                ComboBox2.Dispose();
                Label.Dispose();
            }
        }
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ContextMenuStrip cm;
        private System.Windows.Forms.ToolStripMenuItem mi_delete;
        private Sumo.GUI.Basic.ScrollBars.DyScrollBar hscroll;


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            UndoManager.Instance.Undone.Unregister(Instance_Executed);
            UndoManager.Instance.Redone.Unregister(Instance_Executed);
            UndoManager.Instance.Executed.Unregister(Instance_Executed);

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cm = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_delete = new System.Windows.Forms.ToolStripMenuItem();
            this.hscroll = new Sumo.GUI.Basic.ScrollBars.DyScrollBar();
            this.cm.SuspendLayout();
            this.SuspendLayout();
            // 
            // cm
            // 
            this.cm.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_delete});
            this.cm.Name = "cm";
            this.cm.Size = new System.Drawing.Size(127, 30);
            // 
            // mi_delete
            // 
            this.mi_delete.Name = "mi_delete";
            this.mi_delete.Size = new System.Drawing.Size(126, 26);
            this.mi_delete.Text = "delete";
            this.mi_delete.Click += new System.EventHandler(this.mi_delete_Click);
            // 
            // hscroll
            // 
            this.hscroll.AttachedToControl = null;
            this.hscroll.Bounded = true;
            this.hscroll.ButtonArea = 20F;
            this.hscroll.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hscroll.LargeViewProportion = 0.5F;
            this.hscroll.Location = new System.Drawing.Point(0, 324);
            this.hscroll.Name = "hscroll";
            this.hscroll.PreferredMaximum = 100F;
            this.hscroll.PreferredMinimum = 0F;
            this.hscroll.Size = new System.Drawing.Size(361, 20);
            this.hscroll.SmallChange = 10F;
            this.hscroll.TabIndex = 1;
            this.hscroll.Value = 0F;
            this.hscroll.Vertical = false;
            this.hscroll.ViewArea = 20F;
            this.hscroll.WheelShift = true;
            this.hscroll.WheelViewProportion = 0.000833F;
            // 
            // GeneralEquation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = Sumo.Support.DataManipulation.SumoSettings.CommonColors.Col_Back;
            this.Controls.Add(this.hscroll);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "GeneralEquation";
            this.Size = new System.Drawing.Size(361, 344);
            this.Load += new System.EventHandler(this.GeneralEquation_Load);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.GeneralEquation_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.GeneralEquation_DragEnter);
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.GeneralEquation_DragOver);
            this.DragLeave += new System.EventHandler(this.GeneralEquation_DragLeave);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.GeneralEquation_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.GeneralEquation_MouseClick);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.GeneralEquation_MouseMove);
            this.Resize += new System.EventHandler(this.GeneralEquation_Resize);
            this.cm.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
