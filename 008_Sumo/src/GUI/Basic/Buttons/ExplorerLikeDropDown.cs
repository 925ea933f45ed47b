/*
 * A borderless, topmost form that lists text-and-image entries as stacked buttons in a scrolling
 * panel and reports which one was clicked. Callers call Clear, then Add for each entry, then
 * ShowDropDown at a point. A click stores the clicked entry's position in SelectedIndex and then
 * raises Selected, so handlers read SelectedIndex after the event. The width grows to fit the
 * widest entry, and the height is capped at MaxHeight.
 */
using Sumo.Support.DataManipulation;
using SumoGUITools.Support;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.Buttons
{
    internal partial class ExplorerLikeDropDown : Form
    {
        /// <summary>
        /// Holds the buttons in the order they were added; each button's Tag holds a DropDownInfo
        /// whose Index is its position in this list.
        /// </summary>
        private List<Button> _buttons = new List<Button>();

        public int SelectedIndex { get; set; }

        public Event Selected = new Event(true);

        public int ItemHeight { get; set; }

        public int MaxHeight { get; set; }

        public ExplorerLikeDropDown()
        {
            InitializeComponent();
            ItemHeight = 23;
            MaxHeight = 200;
            BackColor = SumoSettings.CommonColors.Col_Back;
        }

        public void Clear()
        {
            foreach (Button b in _buttons)
            {
                b.Dispose();
            }
            _buttons.Clear();
            // Resets to a small base width so the following Add calls widen the form only as far
            // as their own text needs.
            Width = 20;
        }

        public void Add(IImageWrapper image, string str)
        {
            Button bt = new ExplorerLikeButton();
            int expectedWidth = ExpectedButtonWidth(str);
            // Add only widens the form and never narrows it, so after several calls the width fits
            // the widest entry.
            if (expectedWidth > Width)
            {
                Width = expectedWidth;
            }
            pn.Controls.Add(bt);
            // Docking to Top stacks the buttons vertically inside the auto-scrolling panel, each
            // one ItemHeight tall.
            bt.Dock = DockStyle.Top;
            bt.BackColor = SystemColors.Control;
            bt.Height = ItemHeight;
            DropDownInfo i = new DropDownInfo();
            bt.Paint += b_Paint;
            bt.Click += b_Click;
            i.Image = image;
            i.Text = str;
            // The index is taken before the button is appended, so the first entry gets 0 and it
            // matches the position in _buttons.
            i.Index = _buttons.Count;
            bt.Tag = i;
            _buttons.Add(bt);
        }

        private void b_Click(object sender, EventArgs e)
        {
            // A sender that is not a button, or that has no DropDownInfo in its Tag, is ignored
            // and Selected is not raised.
            Button bt = sender as Button;
            if (bt == null)
            {
                return;
            }
            DropDownInfo i = bt.Tag as DropDownInfo;
            if (i == null)
            {
                return;
            }
            SelectedIndex = i.Index;
            Selected.Invoke(this, EventArgs.Empty);
        }

        private void b_Paint(object sender, PaintEventArgs e)
        {
            Button bt = sender as Button;
            if (bt == null)
            {
                return;
            }
            DropDownInfo i = bt.Tag as DropDownInfo;
            if (i == null)
            {
                return;
            }
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            SizeF sz = e.Graphics.MeasureString(i.Text, Font);
            if (i.Image != null)
            {
                // The image fills a square 90% of ItemHeight, 5 px from the left and 5% down; with
                // the default 23 this is about 20.7 px at y 1.15.
                i.Image.DrawImage(e.Graphics, 5, ItemHeight * 0.05F, ItemHeight * 0.9F, ItemHeight * 0.9F);
            }
            // Text starts at ItemHeight + 6 (29 px by default), clear of the image column, and is
            // centred vertically from the measured text height.
            e.Graphics.DrawString(i.Text, Font, SumoSettings.CommonColors.Br_Black, ItemHeight + 6, (bt.Height - sz.Height) / 2);
        }

        private int ExpectedButtonWidth(string text)
        {
            // Text width plus 10 px of padding plus ItemHeight for the square image column; for
            // example, 100 px of text gives 133 px.
            return TextRenderer.MeasureText(text, Font).Width + 10 + ItemHeight;
        }

        public void ShowDropDown(Point place)
        {
            Location = place;
            NativeGUIMethods.ShowInactiveTopmost(this);
            // For example, 12 entries at 23 px give 276 px, which is capped to 200; the panel's
            // AutoScroll then lets the remaining entries scroll.
            int height = _buttons.Count * ItemHeight;
            Height = Math.Min(height, MaxHeight);
        }
    }

    internal class DropDownInfo
    {
        public string Text { get; set; }

        public IImageWrapper Image { get; set; }

        public int Index { get; set; }
    }
}
