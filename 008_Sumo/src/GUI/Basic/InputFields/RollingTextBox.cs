/*
 * Edits one string from a caller-supplied array at a time, using two TextBoxes that swap roles on
 * each ShowTexts call. The new text is loaded into the hidden box, the roles flip, and the
 * now-current box is stretched to full width while the other is parked past the right edge.
 * Strings beginning with GrayedTextPrefix are shown without the prefix in gray as placeholders,
 * and the first click or key press clears them. Typing in the current box writes back into the
 * array at index Current.
 */
#region Using Declarations
using System;
using System.ComponentModel;
using System.Windows.Forms;


using System.Drawing;
using Sumo.Support.DataManipulation;

#endregion

namespace Sumo.GUI.Basic.InputFields
{
    internal class RollingTextBox : UserControl
    {
        private System.ComponentModel.IContainer components;
        private TextBox tb1;
        private TextBox tb2;

        private const int _speed = 20;

        private int _curr;
        private string[] _texts;
        /// <summary>
        /// Marks placeholder entries; GetText reports them as empty and SetOTBText strips the
        /// marker before display.
        /// </summary>
        public const string GrayedTextPrefix = "%¨!";

        /// <summary>
        /// Setting this only changes which array slot tb_TextChanged writes into; nothing is
        /// redisplayed.
        /// </summary>
        public int Current
        {
            get
            { return _curr; }
            set
            { _curr = value; }
        }

        /// <summary>
        /// The same array passed to ShowTexts, so edits reach a caller that passed its own array.
        /// </summary>
        public string[] Texts
        {
            get
            { return _texts; }
        }

        /// <summary>
        /// An entry keeps the prefix until the user edits it, since tb_TextChanged then replaces
        /// the slot with the typed text; the entry must not be null.
        /// </summary>
        public string GetText( int i )
        {
            if( Texts[ i ].StartsWith( GrayedTextPrefix ) )
            {
                return "";
            }
            return Texts[ i ];
        }

        private ContextMenu _context = new ContextMenu();
        /// <summary>
        /// Flipped on each ShowTexts call; CurrTextBox and OtherTextBox are derived from it.
        /// </summary>
        private bool _switched = false;

        private TextBox CurrTextBox
        {
            get
            {
                return _switched ? tb2 : tb1;
            }
        }
        private TextBox OtherTextBox
        {
            get
            {
                return _switched ? tb1 : tb2;
            }
        }

        /// <summary>
        /// Raised after tb_KeyPress has cleared any placeholder, with the original sender and
        /// arguments.
        /// </summary>
        public AlriBex.Support.Event<KeyPressEventArgs> TBKeyPress = new AlriBex.Support.Event<KeyPressEventArgs>( true );

        public RollingTextBox()
        {
            InitializeComponent();

            tb1.BackColor = tb2.BackColor = SumoSettings.CommonColors.Col_Back;
            tb1.ContextMenu = _context;
            tb2.ContextMenu = _context;
        }

        private void RollingTextBox_Load( object sender, EventArgs e )
        {
        }

        public void ShowTexts( int current, params string[] args )
        {
            _texts = args;
            _curr = current;

            // The control is one textbox row high, and both boxes share the top edge.
            Height = tb1.Height;

            tb1.Top = 0;
            tb2.Top = 0;

            // Loaded while the target is still the other box, so tb_TextChanged ignores the change
            // and the array slot keeps its original, possibly prefixed, value.
            SetOTBText( _texts[ _curr ] );

            _switched = !_switched;
            SetCTBPos();

            Visible = true;

            CurrTextBox.Select();
            CurrTextBox.SelectionStart = 0;
            // Placeholder text leaves the caret at the start; real text is selected whole so
            // typing replaces it.
            CurrTextBox.SelectionLength = CurrTextBox.ForeColor == SumoSettings.CommonColors.Col_GrayTextbox ? 0 : CurrTextBox.Text.Length;
        }

        private void SetCTBPos()
        {
            CurrTextBox.Left = 0;
            CurrTextBox.Width = Width;

            // The other box is moved 10 pixels past the right edge, out of view, rather than
            // hidden.
            OtherTextBox.Left = Width + 10;

            Refresh();
        }
        private void SetOTBSize( int num )
        {
            int differencSize = Width - 40;

            if( num == 0 )
                differencSize += _speed;
            if( num >= _texts.Length )
                differencSize += _speed;

            OtherTextBox.Width = differencSize;
        }

        private void SetOTBText( string text )
        {
            if( !string.IsNullOrEmpty( text ) && text.StartsWith( GrayedTextPrefix ) )
            {
                OtherTextBox.Text = text.Substring( GrayedTextPrefix.Length );
                OtherTextBox.ForeColor = SumoSettings.CommonColors.Col_GrayTextbox;
            }
            else
            {
                OtherTextBox.Text = text;
                OtherTextBox.ForeColor = SumoSettings.CommonColors.Col_Black;
            }
        }

        /// <summary>
        /// Clearing the text here fires tb_TextChanged, so the current slot becomes empty before
        /// the key itself is inserted.
        /// </summary>
        private void tb_KeyPress( object sender, KeyPressEventArgs e )
        {
            TextBox tb = ( TextBox )sender;
            if( tb.ForeColor == SumoSettings.CommonColors.Col_GrayTextbox )
            {
                tb.Text = "";
                tb.ForeColor = SumoSettings.CommonColors.Col_Black;
            }
            TBKeyPress.Invoke( sender, e );
        }

        private void tb_Click( object sender, EventArgs e )
        {
            TextBox tb = ( TextBox )sender;
            if( tb.ForeColor == SumoSettings.CommonColors.Col_GrayTextbox )
            {
                tb.Text = "";
                tb.ForeColor = SumoSettings.CommonColors.Col_Black;
            }
        }

        private void tb_TextChanged( object sender, EventArgs e )
        {
            if( sender == CurrTextBox )
            {
                _texts[ _curr ] = CurrTextBox.Text;
            }
        }

        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tb1 = new System.Windows.Forms.TextBox();
            this.tb2 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // tb1
            // 
            this.tb1.Location = new System.Drawing.Point(17, 0);
            this.tb1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tb1.Name = "tb1";
            this.tb1.Size = new System.Drawing.Size(132, 22);
            this.tb1.TabIndex = 0;
            this.tb1.Click += new System.EventHandler(this.tb_Click);
            this.tb1.TextChanged += new System.EventHandler(this.tb_TextChanged);
            this.tb1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_KeyPress);
            // 
            // tb2
            // 
            this.tb2.Location = new System.Drawing.Point(99, 0);
            this.tb2.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tb2.Name = "tb2";
            this.tb2.Size = new System.Drawing.Size(132, 22);
            this.tb2.TabIndex = 1;
            this.tb2.Click += new System.EventHandler(this.tb_Click);
            this.tb2.TextChanged += new System.EventHandler(this.tb_TextChanged);
            this.tb2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_KeyPress);
            // 
            // RollingTextBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tb2);
            this.Controls.Add(this.tb1);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "RollingTextBox";
            this.Size = new System.Drawing.Size(200, 25);
            this.Load += new System.EventHandler(this.RollingTextBox_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
