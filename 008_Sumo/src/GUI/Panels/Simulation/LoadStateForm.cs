/*
 * Borderless form that is hidden, not destroyed, when the user closes it, presses Escape or moves
 * focus away. The same instance can therefore be shown again. InitializeComponent wires those
 * three handlers to the form's events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Logic.Projects;
using Sumo.Support.EventArguments;
using AlriBex.Support;

namespace Sumo.GUI.Panels.Simulation
{
    class LoadStateForm : Form
    {
        private IContainer components = null;

        public Event<StringEventArgs> FileSelected = new Event<StringEventArgs>(true);

        public LoadStateForm()
        {
            InitializeComponent();
        }

        private void LoadStateForm_Leave(object sender, EventArgs e)
        {
            Hide();
        }

        private void LoadStateForm_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                Hide();
        }

        /// <summary>
        /// A user close is cancelled and the form is only hidden, so the same instance can be shown
        /// again. Escape and losing focus also just hide it.
        /// </summary>
        private void LoadStateForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes for other reasons, such as the application exiting, are left alone so the
            // form can really close.
            if (e.CloseReason != CloseReason.UserClosing)
                return;
            e.Cancel = true;
            Hide();
        }

        protected override void Dispose(bool disposing)
        {
            // components is only disposed when disposing is true and it was created; base disposal
            // always follows.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // LoadStateForm
            // 
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(282, 253);
            FormBorderStyle = FormBorderStyle.None;
            Name = "LoadStateForm";
            Text = "LoadStateForm";
            FormClosing += new FormClosingEventHandler(LoadStateForm_FormClosing);
            KeyUp += new KeyEventHandler(LoadStateForm_KeyUp);
            Leave += new EventHandler(LoadStateForm_Leave);
            ResumeLayout(false);
        }
    }
}
