/*
 * Arranges up to four child controls in a two-by-two grid whose dividers sit at fractions of the
 * control's width and height, and lets the user drag those dividers. MouseDown shows a thin black
 * guide when the press lands within _marginSplit of a divider. MouseMove drags the guide through
 * SetSplitters or updates the hover cursor. MouseUp turns the guide position into a new fraction,
 * runs Reposition, repaints and raises SplitterMoved. Resizing, SetControls, the split properties
 * and the two arrow boxes all lead into Reposition, which recomputes every corner from the two
 * fractions and two margins.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Sumo.Support.Logging;
using Sumo.Support.DataManipulation;

using AlriBex.Support;

namespace Sumo.GUI.Basic.Panels
{
	/// <summary>
	/// Summary description for FourPanelTabControl.
	/// </summary>
	internal class FourPanelControl : UserControl
	{
        /// <summary>
        /// _horizontalSplit is the fraction of Width where the left/right divider sits, and
        /// _verticalSplit is the fraction of Height for the top/bottom divider.
        /// </summary>
        float _horizontalSplit = 0.5f;
        float _verticalSplit = 0.5f;
        /// <summary>
        /// _marginSplit is the gap on each side of a divider and also the grab tolerance for it;
        /// _marginPanel is the gap between the corners and the outer edge.
        /// </summary>
        int _marginSplit = 5;
        int _marginPanel = 10;
        Control _topleft = null;
        Control _topright = null;
        Control _bottomleft = null;
        Control _bottomright = null;
        /// <summary>
        /// Guards Reposition against running again while it is already moving children.
        /// </summary>
        bool _donotreposition = false;        
        int _refcount = 0;

        /// <summary>
        /// Raised after a drag ends or an arrow box is clicked, always after Reposition and the
        /// repaint have run.
        /// </summary>
        public Event SplitterMoved = new Event(true);
        
        public Control TopLeft
        {
            get { return _topleft; }
        }
        public Control TopRight
        {
            get { return _topright; }
        }

        public Control BottomLeft
        {
            get { return _bottomleft; }
        }

        public Control BottomRight
        {
            get { return _bottomright; }
        }

        /// <summary>
        /// Set contros in four corners
        /// </summary>
        /// <param name="topleft"></param>
        /// <param name="topright"></param>
        /// <param name="bottomleft"></param>
        /// <param name="bottomright"></param>
        public void SetControls(Control topleft, Control topright, Control bottomleft, Control bottomright)
        {
            // Each corner is swapped the same way: the old control leaves Controls, and the new
            // one is undocked so the bounds from Reposition take effect, then added. Passing null
            // just empties that corner.
            if (_topleft != null)
            {                
                Controls.Remove(_topleft);
            }
            _topleft = topleft;
            if (_topleft != null)
            {
                _topleft.Dock = DockStyle.None;               
                Controls.Add(_topleft);
            }

            if (_topright != null)
            {
                Controls.Remove(_topright);
            }
            _topright = topright;
            if (_topright != null)
            {
                _topright.Dock = DockStyle.None;                
                Controls.Add(_topright);
            }

            if (_bottomleft != null)
            {
                Controls.Remove(_bottomleft);
            }
            _bottomleft = bottomleft;
            if (_bottomleft != null)
            {
                _bottomleft.Dock = DockStyle.None;                
                Controls.Add(_bottomleft);
            }

            if (_bottomright != null)
            {
                Controls.Remove(_bottomright);
            }
            _bottomright = bottomright;
            if (_bottomright != null)
            {
                _bottomright.Dock = DockStyle.None;
                Controls.Add(_bottomright);
            }

            // The whole new set is positioned at once with the current split fractions.
            Reposition();
        }

        /// <summary>
        /// 0 - 1 split
        /// </summary>
        public float HorizontalSplit
        {
            get
            {
                return _horizontalSplit;
            }
            set
            {
                // The value is stored without clamping, so keeping it in the 0-1 range is up to
                // the caller.
                this._horizontalSplit = value;
                Reposition();
            }
        }

        /// <summary>
        /// 0 - 1 split
        /// </summary>
        public float VerticalSplit
        {
            get
            {
                return _verticalSplit;
            }
            set
            {
                _verticalSplit = value;
                Reposition();
            }
        }

        /// <summary>
        /// Mininmum size of a control which can be reached when using splitters
        /// </summary>
        public int MinSize { get; set; }


        /// <summary>
        /// WS_EX_COMPOSITED makes Windows paint this window and its children together off-screen,
        /// which together with DoubleBuffered reduces flicker while dividers move.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000;  // Turn on WS_EX_COMPOSITED
                return cp;
            }
        }

        public FourPanelControl()
		{
			InitializeComponent();

            // The guides stay hidden until MouseDown lands on a divider; their Visible flags are
            // what mark a drag as in progress.
            pn_horizontal.Visible = false;
            pn_vertical.Visible = false;
            MinSize = 50;

            DoubleBuffered = true;
		}

        /// <summary>
        /// Perform moving/resizing
        /// </summary>
        /// <param name="mousex"></param>
        /// <param name="mousey"></param>
        protected void SetSplitters(int mousex, int mousey)
        {
           
            // Only the guides move here, not the corners. Example: with Width 408, MinSize 50 and
            // _marginPanel 10, x is held in 60..348, so a release at x 20 puts the guide at 60.
            int x = mousex;
            int y = mousey;

            //splitter must be inside of panel
            if (x < this.MinSize + _marginPanel)
            {
                x = this.MinSize + _marginPanel;
            }
            else if (x > this.Width - this.MinSize - _marginPanel)
            {
                x = this.Width - this.MinSize - _marginPanel;
            }
            if (y < this.MinSize + _marginPanel)
            {
                y = this.MinSize + _marginPanel;
            }
            else if (y > this.Height - this.MinSize - _marginPanel)
            {
                y = this.Height - this.MinSize - _marginPanel;
            }

            // pn_horizontal moves along x and pn_vertical along y; both are moved even when only
            // one of them is visible.
            pn_horizontal.Left = x;
            pn_vertical.Top = y;                       
        }

        /// <summary>
        /// Reposition controls in corners according to resizing of panel
        /// </summary>
        protected void Reposition()
        {           
            //prevent reposition to be called from inside
            if (_donotreposition) return;
            _donotreposition = true;

            this.SuspendLayout();

            //this is the size of bottom margin
            int sh = this.Height;

            // Example: Width 408 and a split of 0.5 give 204. The left corners start at x 10 and
            // are 204 - 5 - 10 = 189 wide; the right corners start at 209 and are 408 - 204 - 5 -
            // 10 = 189 wide.
            int real_split_h = (int)(this.Width * _horizontalSplit);
            int real_split_v = (int)(sh * _verticalSplit);
            

            if (_topleft != null)
            {
               
                _topleft.Left = _marginPanel;
                _topleft.Top = _marginPanel;
                _topleft.Width = real_split_h - _marginSplit - _marginPanel;
                _topleft.Height = real_split_v  - _marginSplit - _marginPanel;                 
            }

            if (_topright != null)
            {               
                _topright.Left = real_split_h + _marginSplit;
                _topright.Top = _marginPanel;
                _topright.Width = this.Width - real_split_h - _marginSplit - _marginPanel;
                _topright.Height = real_split_v - _marginSplit - _marginPanel;
      
            }

            if (_bottomleft != null)
            {                
                _bottomleft.Left = _marginPanel;
                _bottomleft.Top = real_split_v + _marginSplit;
                _bottomleft.Width = real_split_h - _marginSplit - _marginPanel;
                _bottomleft.Height = sh - real_split_v - _marginSplit - _marginPanel;
            }

            if (_bottomright != null)
            {                
                _bottomright.Left = real_split_h + _marginSplit;
                _bottomright.Top = real_split_v + _marginSplit;
                _bottomright.Width = this.Width - real_split_h - _marginSplit - _marginPanel;
                _bottomright.Height = sh - real_split_v - _marginSplit - _marginPanel;
               
            }

            //move up-down buttons on the splitter, if it is moved
            pb_up.BringToFront();
            pb_down.BringToFront();
            // The arrow boxes sit at the right edge, just above and just below the top/bottom
            // divider, so they travel with it.
            pb_up.Left = pb_down.Left = this.Width - pb_up.Width - _marginPanel;
            pb_up.Top = real_split_v - _marginSplit - pb_up.Height;
            pb_down.Top = real_split_v + _marginSplit;

            // The guides are brought in front of the corner controls so they stay visible over
            // them during a drag.
            pn_horizontal.BringToFront();
            pn_vertical.BringToFront();

            _donotreposition = false;
            this.ResumeLayout();            
        }

        /// <summary>
        /// Reposition controls position in boxes
        /// </summary>
        private void FourPanel_Resize(object sender, EventArgs e)
        {
            // While GSE.Logger is null, resizes are ignored entirely, including repositioning.
            if (GSE.Logger == null) return;

            // Any failure is logged and reported in a message box instead of propagating out of
            // the Resize event.
            try
            {
                GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: fourpanel - reposition, refresh");
                Reposition();
                RefreshBackground();
            }
            catch (Exception ex)
            {
                GSE.Logger.LogError("GUI_OPERATION", "Resize Error");
                GSE.Logger.LogException(ex);
                SumoMessageBox.Show("Resize error occured. Please send the log to support@vendor.example (logs are found at View->Directories->Logs)");
            }
        }

   
        /// <summary>
        /// Show splitter vertical and/or horizontal, allow moving
        /// </summary>
        private void FourPanelTabControl_MouseDown(object sender, MouseEventArgs e)
        {
            int sh = this.Height;

            // Only left presses below the top edge can start a drag.
            if ((e.Button == MouseButtons.Left) && (e.Y > 0))
            {                
                int real_split_h = (int)(this.Width * _horizontalSplit);
                int real_split_v = (int)(sh * _verticalSplit);

                pn_horizontal.Top = 0;
                pn_horizontal.Left = e.X;
                pn_horizontal.Height = this.Height;
                // Each guide becomes visible only if the press falls strictly within 5 pixels of
                // its divider, so pressing at the crossing starts both drags at once.
                pn_horizontal.Visible = ((e.X > (real_split_h - _marginSplit)) && (e.X < (real_split_h + _marginSplit)));

                pn_vertical.Top = e.Y;
                pn_vertical.Width = this.Width;
                pn_vertical.Left = 0;
                pn_vertical.Visible = ((e.Y > (real_split_v - _marginSplit)) && (e.Y < (real_split_v + _marginSplit)));
            }
        }

        /// <summary>
        /// If splitters are shown, present new position. Hide splitters
        /// </summary>
        private void FourPanelTabControl_MouseUp(object sender, MouseEventArgs e)
        {
            int sh = this.Height;

            if (e.Button == MouseButtons.Left)
            {
                //there is a move of one splitter
                if (pn_vertical.Visible || pn_horizontal.Visible)
                {
                    // Clamps the final position the same way the drag did before the fraction is
                    // taken from it.
                    SetSplitters(e.X, e.Y);
                    
                    if (pn_horizontal.Visible)
                    {
                        //set position of splitter by the move
                        this._horizontalSplit = (float)pn_horizontal.Left / (float)this.Width;
                    }                    
                    if (pn_vertical.Visible)
                    {
                        this._verticalSplit = (float)pn_vertical.Top / (float)sh;
                    }                    
                                       
                    // Corners move first, then the guides hide, and the repaint shows the final
                    // state before listeners are notified.
                    Reposition();
                    pn_vertical.Visible = false;
                    pn_horizontal.Visible = false;
                    
                    RefreshBackground();

                    SplitterMoved.Invoke(this, EventArgs.Empty);
                }                
            }
        }

        /// <summary>
        /// If splitter is moving, resize splitter, otherwise change cursor if hovering over borders
        /// </summary>
        private void FourPanelTabControl_MouseMove(object sender, MouseEventArgs e)
        {
            // A visible guide means a drag is in progress, so it follows the mouse instead of
            // changing the cursor.
            if (pn_horizontal.Visible || pn_vertical.Visible)
            {
                this.SetSplitters(e.X, e.Y);                
            }
            else
            {
                //if moved from this control to resultTV control, don't change cursor
                if (e.Y > 0)
                {
                    int sh = this.Height;

                    bool split_h_hover, split_v_hover;
                    int real_split_h = (int)(this.Width * _horizontalSplit);
                    int real_split_v = (int)(sh * _verticalSplit);

                    // Hover uses the same ±_marginSplit band as MouseDown, so the cursor shape
                    // shows which divider a press would grab.
                    split_h_hover = ((e.X > (real_split_h - _marginSplit)) && (e.X < (real_split_h + _marginSplit)));
                    split_v_hover = ((e.Y > (real_split_v - _marginSplit)) && (e.Y < (real_split_v + _marginSplit)));
                    
                    if (split_v_hover & split_h_hover)
                    {
                        this.Cursor = Cursors.Cross;
                        return;
                    }
                    if (split_h_hover)
                    {
                        this.Cursor = Cursors.VSplit;
                        return;
                    }
                    if (split_v_hover)
                    {
                        this.Cursor = Cursors.HSplit;
                        return;
                    }                    
                    this.Cursor = Cursors.Arrow;
                }
            }
       }

        protected void RefreshBackground()
        {
            // Invalidate(false) marks only this control, not its children, and Update paints at
            // once instead of waiting for the message queue.
            Invalidate(false);
            this.Update();
        }
      
		protected void DrawBackground(Graphics gr)
		{			            			
            using (LinearGradientBrush sb = new LinearGradientBrush(new Point(0, 0), new Point(0, this.Height), SumoSettings.MainTCColors.BackColorTop, SumoSettings.MainTCColors.BackColorBottom))
            {
                // The blend overrides the brush's two-colour gradient: the bottom colour at the
                // top edge, the top colour at 20% of the height, and the bottom colour again at
                // the bottom.
                var cb = new ColorBlend(3);
                cb.Colors = new Color[3] { SumoSettings.MainTCColors.BackColorBottom, SumoSettings.MainTCColors.BackColorTop, SumoSettings.MainTCColors.BackColorBottom };
                cb.Positions = new float[3] { 0.0f, 0.2f, 1f };
                sb.InterpolationColors = cb;

                gr.FillRectangle(sb, 0, 0, this.Width, this.Height);
            }

            _refcount++;            
		}

        private void FourPanelControl_MouseLeave(object sender, EventArgs e)
        {
            // MouseMove sets the cursor only while the pointer is over the control, so leaving
            // resets it.
            this.Cursor = Cursors.Arrow;
        }

        private void FourPanelTabControl_Paint(object sender, PaintEventArgs e)
		{
            DrawBackground(e.Graphics);		
		}

        //set vertical splitter to upper position
        private void pb_up_Click(object sender, EventArgs e)
        {
            // Writes the field directly and calls Reposition itself, then repaints and notifies as
            // a drag does; 0.2 puts the divider at one fifth of the height.
            _verticalSplit = 0.2f;
            Reposition();
            RefreshBackground();
            SplitterMoved.Invoke(this, EventArgs.Empty);
        }

        //set vertical splitter to down position
        private void pb_down_Click(object sender, EventArgs e)
        {
            // Same as the up box, but 0.8 moves the divider to four fifths of the height.
            _verticalSplit = 0.8f;
            Reposition();
            RefreshBackground();
            SplitterMoved.Invoke(this, EventArgs.Empty);
        }
    
		#region Component Designer generated code

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// pn_horizontal is a 1-pixel-wide black bar and pn_vertical a 1-pixel-high one, used as
        /// drag guides; pb_up and pb_down are 20x20 arrow boxes.
        /// </summary>
        private System.Windows.Forms.Panel pn_horizontal;
        private System.Windows.Forms.Panel pn_vertical;
        private System.Windows.Forms.PictureBox pb_up;
        private System.Windows.Forms.PictureBox pb_down;


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        private void InitializeComponent()
        {
            this.pn_horizontal = new System.Windows.Forms.Panel();
            this.pn_vertical = new System.Windows.Forms.Panel();
            this.pb_up = new System.Windows.Forms.PictureBox();
            this.pb_down = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pb_up)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_down)).BeginInit();
            this.SuspendLayout();
            // 
            // pn_horizontal
            // 
            this.pn_horizontal.BackColor = System.Drawing.Color.Black;
            this.pn_horizontal.Location = new System.Drawing.Point(224, 122);
            this.pn_horizontal.Margin = new System.Windows.Forms.Padding(4);
            this.pn_horizontal.Name = "pn_horizontal";
            this.pn_horizontal.Size = new System.Drawing.Size(1, 246);
            this.pn_horizontal.TabIndex = 0;
            // 
            // pn_vertical
            // 
            this.pn_vertical.BackColor = System.Drawing.Color.Black;
            this.pn_vertical.Location = new System.Drawing.Point(71, 158);
            this.pn_vertical.Margin = new System.Windows.Forms.Padding(4);
            this.pn_vertical.Name = "pn_vertical";
            this.pn_vertical.Size = new System.Drawing.Size(267, 1);
            this.pn_vertical.TabIndex = 1;
            // 
            // pb_up
            // 
            this.pb_up.BackColor = System.Drawing.Color.White;
            this.pb_up.BackgroundImage = global::Sumo.Support.DataManipulation.ImageCache.DoubleArrowUp;
            this.pb_up.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pb_up.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pb_up.Location = new System.Drawing.Point(294, 114);
            this.pb_up.Name = "pb_up";
            this.pb_up.Size = new System.Drawing.Size(20, 20);
            this.pb_up.TabIndex = 2;
            this.pb_up.TabStop = false;
            this.pb_up.Click += new System.EventHandler(this.pb_up_Click);
            // 
            // pb_down
            // 
            this.pb_down.BackColor = System.Drawing.Color.White;
            this.pb_down.BackgroundImage = global::Sumo.Support.DataManipulation.ImageCache.DoubleArrowDown;
            this.pb_down.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pb_down.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pb_down.Location = new System.Drawing.Point(294, 192);
            this.pb_down.Name = "pb_down";
            this.pb_down.Size = new System.Drawing.Size(20, 20);
            this.pb_down.TabIndex = 3;
            this.pb_down.TabStop = false;
            this.pb_down.Click += new System.EventHandler(this.pb_down_Click);
            // 
            // FourPanelControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pb_down);
            this.Controls.Add(this.pb_up);
            this.Controls.Add(this.pn_vertical);
            this.Controls.Add(this.pn_horizontal);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "FourPanelControl";
            this.Size = new System.Drawing.Size(408, 315);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.FourPanelTabControl_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FourPanelTabControl_MouseDown);
            this.MouseLeave += new System.EventHandler(this.FourPanelControl_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FourPanelTabControl_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.FourPanelTabControl_MouseUp);
            this.Resize += new System.EventHandler(this.FourPanel_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.pb_up)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_down)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
