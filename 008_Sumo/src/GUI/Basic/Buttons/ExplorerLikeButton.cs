/*
 * Gives a flat button that takes the common background colour and switches to the standard system
 * look while the pointer is over it, then switches back when the pointer leaves.
 */
using Sumo.Support.DataManipulation;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.Buttons
{
    internal class ExplorerLikeButton : Button
    {
        public ExplorerLikeButton()
        {
            MouseEnter += bt_MouseEnter;
            MouseLeave += bt_MouseLeave;
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderColor = SumoSettings.CommonColors.Col_Back;
            FlatAppearance.BorderSize = 0;
            BackColor = SumoSettings.CommonColors.Col_Back;
        }

        /// <summary>
        /// Standard style with the visual-style back colour lets the system draw its usual hover
        /// look instead of the flat background.
        /// </summary>
        private void bt_MouseEnter(object sender, EventArgs e)
        {
            BackColor = SystemColors.Control;
            this.UseVisualStyleBackColor = true;
            FlatStyle = FlatStyle.Standard;
        }

        private void bt_MouseLeave(object sender, EventArgs e)
        {
            BackColor = SumoSettings.CommonColors.Col_Back;
            this.UseVisualStyleBackColor = false;
            FlatStyle = FlatStyle.Flat;
        }
    }
}
