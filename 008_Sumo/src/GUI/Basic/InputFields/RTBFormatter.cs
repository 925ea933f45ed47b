/*
 * A formatting toolbar that attaches to a RichTextBox and edits the alignment and font style of
 * its selection. Dropping files on the box copies them into the current project's Attachments
 * folder and appends a link to each one; clicking such a link resolves it against the project path
 * and opens it with explorer. The RichTextBox setter must run before the buttons can act, because
 * it wires the drag and link handlers. The file also holds input controls that copy their value
 * into a property on each change event, so the last value can be read without touching the
 * control.
 */
using Sumo.Support.DataManipulation;
using Sumo.GUI.Main;
using Sumo.GUI.Basic.Buttons;
using System;
using System.Windows.Forms;
using System.Drawing;
using static Sumo.GSE;
using System.IO;
using AlriBex.Support;
using System.Web;
using System.Diagnostics;

namespace Sumo.GUI.Basic.InputFields
{
    public class RTBFormatter : UserControl
    {
        private RichTextBox _rtb;
        /// <summary>
        /// The setter unhooks the previous box before hooking the new one, so the old box stops
        /// taking drops and no handler is attached twice. The value is used without a null check,
        /// so it must not be null.
        /// </summary>
        public RichTextBox RichTextBox
        {
            get { return _rtb; }
            set
            {
                if(_rtb != null)
                {
                    _rtb.LinkClicked -= RichTextBox_LinkClicked;
                    _rtb.DragEnter -= _rtb_DragEnter;
                    _rtb.DragDrop -= _rtb_DragDrop;
                    _rtb.AllowDrop = false;
                }
                _rtb = value;
                _rtb.LinkClicked += RichTextBox_LinkClicked;
                _rtb.DragEnter += _rtb_DragEnter;
                _rtb.DragDrop += _rtb_DragDrop;
                _rtb.AllowDrop = true;
            }
        }

        /// <summary>
        /// Move is offered as soon as the file-name data holds at least one path. With an empty
        /// array no effect is set, so the drop is not accepted.
        /// </summary>
        private void _rtb_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("FileNameW"))
            {
                var data = (string[])e.Data.GetData("FileNameW");

                for(int i = 0; i < data.Length; i++)
                {
                    var path = data[i];
                    e.Effect = DragDropEffects.Move;
                    return;
                }
            }
        }

        private void _rtb_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("FileNameW"))
            {
                var dropDir = Path.Combine(Sumo.GUI.Main.MainForm.CurrentProject.ProjectDataPath, "Attachments");
                var data = (string[])e.Data.GetData("FileNameW");

                for (int i = 0; i < data.Length; i++)
                {
                    var path = data[i];
                    var filename = Path.GetFileName(path);

                    // The link holds only the file name; RichTextBox_LinkClicked adds the project
                    // path back when it is clicked.
                    _rtb.AppendText("(file:///Attachments/" + HttpUtility.UrlEncode(filename) + ")\n");

                    if(!SumoFileHandler.DirectoryExists(dropDir))
                    {
                        Directory.CreateDirectory(dropDir);
                    }

                    SumoFileHandler.Copy(path, Path.Combine(dropDir, filename), true);
                }

                _rtb.Focus();
            }

        }

        private void RichTextBox_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            var link = e.LinkText;

            if(link.StartsWith("file:///Attachments/"))
            {
                link = link.Replace("file:///Attachments/", string.Format("file:///{0}/Attachments/", Sumo.GUI.Main.MainForm.CurrentProject.ProjectDataPath));
            }

            Process.Start("explorer.exe", HttpUtility.UrlDecode(link));
        }


        /// <summary>
        /// InitializeComponent leaves every Icon null, so the cached images are set afterwards.
        /// </summary>
        public RTBFormatter()
        {
            InitializeComponent();

            bt_alignLeft.Icon = ImageCache.AlignLeft;
            bt_alignCenter.Icon = ImageCache.AlignCenter;
            bt_alignRight.Icon = ImageCache.AlignRight;
            bt_font.Icon = ImageCache.SelectFont;
            bt_bold.Icon = ImageCache.BoldFont;
            bt_italic.Icon = ImageCache.ItalicFont;
            bt_underlined.Icon = ImageCache.UnderlinedFont;
        }

        /// <summary>
        /// Each child becomes a square whose side equals the control's height, and the children are
        /// packed left to right in Controls order, replacing the designer locations. At height 30,
        /// bold, italic, underlined, font, left, center and right get lefts 0, 30, 60 … 180.
        /// </summary>
        private void RTBFormatter_Resize(object sender, EventArgs e)
        {
            Logger.LogDebug("GUI_OPERATION", "RESIZE: RTB formatter");
            if (Width <= 0 && Height <= 0)
                return;

            int totWidth = 0;

            foreach (Control c in Controls)
            {
                c.Width = c.Height = Height;
                c.Top = 0;
                c.Left = totWidth;
                totWidth += Height;
            }
        }

        /// <summary>
        /// Runs the layout once on load, so the buttons are arranged before any resize event
        /// arrives.
        /// </summary>
        private void RTBFormatter_Load(object sender, EventArgs e)
        {
            RTBFormatter_Resize(sender, e);
        }

        /// <summary>
        /// Alignment applies to the paragraphs in the selection; Focus returns the caret to the box
        /// after the button click.
        /// </summary>
        private void bt_alignLeft_Click(object sender, EventArgs e)
        {
            if (RichTextBox == null)
                return;
            RichTextBox.SelectionAlignment = HorizontalAlignment.Left;
            RichTextBox.Focus();
        }

        private void bt_alignCenter_Click(object sender, EventArgs e)
        {
            if (RichTextBox == null)
                return;
            RichTextBox.SelectionAlignment = HorizontalAlignment.Center;
            RichTextBox.Focus();
        }

        private void bt_alignRight_Click(object sender, EventArgs e)
        {
            if (RichTextBox == null)
                return;
            RichTextBox.SelectionAlignment = HorizontalAlignment.Right;
            RichTextBox.Focus();
        }

        /// <summary>
        /// The dialog opens with the current selection font. If the dialog is cancelled, the text
        /// is left unchanged.
        /// </summary>
        private void bt_font_MouseClick(object sender, MouseEventArgs e)
        {
            FontDialog fd = new FontDialog();
            fd.Font = RichTextBox.SelectionFont;
            if (fd.ShowDialog() == DialogResult.OK)
            {
                RichTextBox.SelectionFont = fd.Font;
            }
            RichTextBox.Focus();
        }

        /// <summary>
        /// SelectionFont is null when the selection mixes fonts, so nothing is done then. XOR flips
        /// only the bold bit and keeps italic and underline; the new Font keeps the family and
        /// size.
        /// </summary>
        private void bt_bold_Click(object sender, EventArgs e)
        {
            if (RichTextBox.SelectionFont == null)
                return;
            FontStyle style = RichTextBox.SelectionFont.Style ^ FontStyle.Bold;
            RichTextBox.SelectionFont = new Font(RichTextBox.SelectionFont, style);
            RichTextBox.Focus();
        }

        /// <summary>
        /// Toggles italic the same way bold is toggled.
        /// </summary>
        private void bt_italic_Click(object sender, EventArgs e)
        {
            if (RichTextBox.SelectionFont == null)
                return;
            FontStyle style = RichTextBox.SelectionFont.Style ^ FontStyle.Italic;
            RichTextBox.SelectionFont = new Font(RichTextBox.SelectionFont, style);
            RichTextBox.Focus();
        }

        /// <summary>
        /// Toggles underline the same way bold is toggled.
        /// </summary>
        private void bt_underlined_Click(object sender, EventArgs e)
        {
            if (RichTextBox.SelectionFont == null)
                return;
            FontStyle style = RichTextBox.SelectionFont.Style ^ FontStyle.Underline;
            RichTextBox.SelectionFont = new Font(RichTextBox.SelectionFont, style);
            RichTextBox.Focus();
        }

        #region Unimportance

        #region Disposal of garaphic components

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            
            base.Dispose(disposing);
        }

        #endregion

        #region Auto-generated code

        private System.ComponentModel.IContainer components;
        private IconButton bt_alignLeft;
        private IconButton bt_alignCenter;
        private IconButton bt_alignRight;
        private IconButton bt_font;
        private IconButton bt_bold;
        private IconButton bt_italic;
        private IconButton bt_underlined;

        /// <summary>
        /// The locations set here are replaced by RTBFormatter_Resize on load and on every resize.
        /// </summary>
        private void InitializeComponent()
        {
            bt_alignLeft = new IconButton();
            bt_alignCenter = new IconButton();
            bt_alignRight = new IconButton();
            bt_font = new IconButton();
            bt_bold = new IconButton();
            bt_italic = new IconButton();
            bt_underlined = new IconButton();
            SuspendLayout();
            // 
            // bt_alignLeft
            // 
            bt_alignLeft.Icon = null;
            bt_alignLeft.Location = new Point(0, 0);
            bt_alignLeft.Name = "bt_alignLeft";
            bt_alignLeft.Size = new Size(30, 30);
            bt_alignLeft.TabIndex = 0;
            bt_alignLeft.TabStop = false;
            bt_alignLeft.Tooltip = null;
            bt_alignLeft.Click += bt_alignLeft_Click;
            // 
            // bt_alignCenter
            // 
            bt_alignCenter.Icon = null;
            bt_alignCenter.Location = new Point(30, 0);
            bt_alignCenter.Name = "bt_alignCenter";
            bt_alignCenter.Size = new Size(30, 30);
            bt_alignCenter.TabIndex = 1;
            bt_alignCenter.TabStop = false;
            bt_alignCenter.Tooltip = null;
            bt_alignCenter.Click += bt_alignCenter_Click;
            // 
            // bt_alignRight
            // 
            bt_alignRight.Icon = null;
            bt_alignRight.Location = new Point(0, 0);
            bt_alignRight.Name = "bt_alignRight";
            bt_alignRight.Size = new Size(30, 30);
            bt_alignRight.TabIndex = 2;
            bt_alignRight.TabStop = false;
            bt_alignRight.Tooltip = null;
            bt_alignRight.Click += bt_alignRight_Click;
            // 
            // bt_font
            // 
            bt_font.Icon = null;
            bt_font.Location = new Point(174, 0);
            bt_font.Name = "bt_font";
            bt_font.Size = new Size(30, 30);
            bt_font.TabIndex = 3;
            bt_font.TabStop = false;
            bt_font.Tooltip = null;
            bt_font.MouseClick += bt_font_MouseClick;
            // 
            // bt_bold
            // 
            bt_bold.Icon = null;
            bt_bold.Location = new Point(0, 0);
            bt_bold.Name = "bt_bold";
            bt_bold.Size = new Size(30, 30);
            bt_bold.TabIndex = 4;
            bt_bold.TabStop = false;
            bt_bold.Tooltip = null;
            bt_bold.Click += bt_bold_Click;
            // 
            // bt_italic
            // 
            bt_italic.Icon = null;
            bt_italic.Location = new Point(190, 16);
            bt_italic.Name = "bt_italic";
            bt_italic.Size = new Size(30, 30);
            bt_italic.TabIndex = 5;
            bt_italic.TabStop = false;
            bt_italic.Tooltip = null;
            bt_italic.Click += bt_italic_Click;
            // 
            // bt_underlined
            // 
            bt_underlined.Icon = null;
            bt_underlined.Location = new Point(0, 0);
            bt_underlined.Name = "bt_underlined";
            bt_underlined.Size = new Size(30, 30);
            bt_underlined.TabIndex = 6;
            bt_underlined.TabStop = false;
            bt_underlined.Tooltip = null;
            bt_underlined.Click += bt_underlined_Click;
            // 
            // RTBFormatter
            // 
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SumoSettings.CommonColors.Col_Back;
            Controls.Add(bt_bold);
            Controls.Add(bt_italic);
            Controls.Add(bt_underlined);
            Controls.Add(bt_font);
            Controls.Add(bt_alignLeft);
            Controls.Add(bt_alignCenter);
            Controls.Add(bt_alignRight);
            Name = "RTBFormatter";
            Size = new Size(378, 30);
            Load += RTBFormatter_Load;
            Resize += RTBFormatter_Resize;
            ResumeLayout(false);
        }
        #endregion
        #endregion
    }


    /// <summary>
    /// Keeps a copy of Text that is refreshed on each TextChanged. The call in the constructor
    /// fills the copy before the first edit.
    /// </summary>
    internal class ThreadSafeTextBox : TextBox
    {
        public ThreadSafeTextBox()
        {
            TextChanged += ThreadSafeTextBox_TextChanged;
            ThreadSafeTextBox_TextChanged(this, null);
        }

        private void ThreadSafeTextBox_TextChanged(object sender, EventArgs e)
        {
            ThreadSafeText = Text;
        }

        public string ThreadSafeText { get; private set; }
    }


    /// <summary>
    /// Keeps a copy of SelectedIndex from each SelectedIndexChanged. Before items exist, the
    /// constructor call stores -1.
    /// </summary>
    internal class ThreadSafeComboBox : ComboBox
    {
        public ThreadSafeComboBox()
        {
            SelectedIndexChanged += ThreadSafeComboBox_SelectedIndexChanged;
            ThreadSafeComboBox_SelectedIndexChanged(this, null);
        }

        private void ThreadSafeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ThreadSafeSelectedIndex = SelectedIndex;
        }

        public int ThreadSafeSelectedIndex { get; private set; }
    }


    /// <summary>
    /// Keeps a copy of Checked, refreshed whenever CheckedChanged fires.
    /// </summary>
    internal class ThreadSafeRadioButton : RadioButton
    {
        public ThreadSafeRadioButton()
        {
            CheckedChanged += ThreadSafeRadioButton_CheckedChanged;
            ThreadSafeRadioButton_CheckedChanged(this, null);
        }

        private void ThreadSafeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            ThreadSafeChecked = Checked;
        }

        public bool ThreadSafeChecked { get; private set; }
    }


    internal class ThreadSafeDateTimePicker : DateTimePicker
    {
        public ThreadSafeDateTimePicker()
        {
            ValueChanged += ThreadSafeDateTimePicker_ValueChanged;
            ThreadSafeDateTimePicker_ValueChanged(this, null);
        }

        /// <summary>
        /// Removes the seconds and sub-second ticks by subtracting the remainder of the ticks
        /// modulo one minute. For example, 10:15:42.5 becomes 10:15:00.
        /// </summary>
        private void ThreadSafeDateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            var value = Value;
            ThreadSafeTrimmedDateTime = value.AddTicks(-(Value.Ticks % TimeSpan.TicksPerMinute));
        }

        public DateTime ThreadSafeTrimmedDateTime { get; private set; }
    }
}
