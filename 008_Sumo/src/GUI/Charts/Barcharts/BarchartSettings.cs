/*
 * A Windows Forms dialog with general, columns and export tabs, where only the general tab holds a
 * control: a picture box docked to fill it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Charts.Barcharts;

class BarchartSettings : Form
{
    private IContainer components;
    private TabControl tc;
    private TabPage tp_general;
    private TabPage tp_columns;
    private PictureBox pb_chart;
    private TabPage tp_export;

    public BarchartSettings()
    {
        InitializeComponent();
        Icon = ImageCache.Icon;
    }

    /// <summary>
    /// Attached as the Load handler, but it does nothing.
    /// </summary>
    private void BarchartSettings_Load(object sender, EventArgs e)
    {

    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.tc = new TabControl();
        this.tp_general = new TabPage();
        this.tp_columns = new TabPage();
        this.pb_chart = new PictureBox();
        this.tp_export = new TabPage();
        this.tc.SuspendLayout();
        this.tp_general.SuspendLayout();
        ((ISupportInitialize)(this.pb_chart)).BeginInit();
        this.SuspendLayout();
        // 
        // tc
        // 
        this.tc.Controls.Add(this.tp_general);
        this.tc.Controls.Add(this.tp_columns);
        this.tc.Controls.Add(this.tp_export);
        this.tc.Dock = DockStyle.Fill;
        this.tc.Location = new Point(0, 0);
        this.tc.Name = "tc";
        this.tc.SelectedIndex = 0;
        this.tc.Size = new Size(504, 384);
        this.tc.TabIndex = 0;
        // 
        // tp_general
        // 
        this.tp_general.Controls.Add(this.pb_chart);
        this.tp_general.Location = new Point(4, 25);
        this.tp_general.Name = "tp_general";
        this.tp_general.Padding = new Padding(3);
        this.tp_general.Size = new Size(496, 355);
        this.tp_general.TabIndex = 0;
        this.tp_general.Text = "general";
        this.tp_general.UseVisualStyleBackColor = true;
        // 
        // tp_columns
        // 
        this.tp_columns.Location = new Point(4, 25);
        this.tp_columns.Name = "tp_columns";
        this.tp_columns.Padding = new Padding(3);
        this.tp_columns.Size = new Size(496, 355);
        this.tp_columns.TabIndex = 1;
        this.tp_columns.Text = "columns";
        this.tp_columns.UseVisualStyleBackColor = true;
        // 
        // pb_chart
        // 
        this.pb_chart.Dock = DockStyle.Fill;
        this.pb_chart.Location = new Point(3, 3);
        this.pb_chart.Name = "pb_chart";
        this.pb_chart.Size = new Size(490, 349);
        this.pb_chart.TabIndex = 0;
        this.pb_chart.TabStop = false;
        // 
        // tp_export
        // 
        this.tp_export.Location = new Point(4, 25);
        this.tp_export.Name = "tp_export";
        this.tp_export.Size = new Size(496, 355);
        this.tp_export.TabIndex = 2;
        this.tp_export.Text = "export";
        this.tp_export.UseVisualStyleBackColor = true;
        // 
        // BarchartSettings
        // 
        this.AutoScaleDimensions = new SizeF(8F, 16F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(504, 384);
        this.Controls.Add(this.tc);
        this.Name = "BarchartSettings";
        this.Text = "BarchartSettings";
        this.Load += new EventHandler(this.BarchartSettings_Load);
        this.tc.ResumeLayout(false);
        this.tp_general.ResumeLayout(false);
        ((ISupportInitialize)(this.pb_chart)).EndInit();
        this.ResumeLayout(false);
    }
}
