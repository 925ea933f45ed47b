/*
 * Draws and runs a custom simulation start control: a round dial on the left cut into _pieces
 * wedges for the start modes, and four rounded buttons to its right with ids 5 to 8. Each paint
 * fills every clickable shape twice, once on screen and once into the hidden bitmap _map in a
 * colour made from its id. GetHoveredButton turns a mouse position back into an id, by angle
 * inside the dial and by the _map pixel elsewhere. A click on an enabled id raises Clicked, and a
 * dial click also rotates the chosen wedge into place through the tm timer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using SumoGUITools;
using SumoGUITools.Support;
using AlriBex.Support;
using Sumo.GUI.Basic.ToolTips;
using static Sumo.GUI.Panels.Simulation.Simulate;
using Sumo.Properties;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.Buttons
{
    internal class WelmeroStartButton : UserControl
    {

        /// <summary>
        /// Rotation still to play, in wedges: SelectedOption already holds the new choice, and the
        /// dial is drawn this many wedges back from it until tm_Tick brings the value to 0.
        /// </summary>
        float _animationMod;
        bool _mouseDown;
        Bitmap _map;
        public int SelectedOption { get; private set; }
        /// <summary>
        /// Both arrays are indexed by button id, 0 to 2 for the dial wedges and 5 to 8 for the
        /// right-hand buttons.
        /// </summary>
        public bool[] Pressed { get; private set; } = new bool[10];
        public bool[] ButtonEnabled { get; private set; } = new bool[10];
        public float AnimationSpeed { get; set; } = 0.1f;
        public Event<int> Clicked { get; private set; } = new Event<int>(true);
        /// <summary>
        /// Tooltip text per button id, passed through Translate when shown and also part of the
        /// cache key for each wedge image when painting.
        /// </summary>
        string[] _names = new string[]
        {
            "@TR_SIMULATE_LABEL_STEADYSTATE_BUTTON",
            "@TR_SIMULATE_LABEL_START_BUTTON",
            "@TR_SIMULATE_LABEL_STARTSTEADY_BUTTON",
            "run algebraic model",
            "",
            "@TR_SIMULATE_LABEL_FAST_BUTTON",
            "@TR_SIMULATE_LABEL_ACCURATE_BUTTON",
            "@TR_SIMULATE_LABEL_RESET_BUTTON", 
            "@TR_SIMULATE_LABEL_PAUSE_BUTTON" 
        };
        /// <summary>
        /// One icon per dial option, indexed by option id 0 to 2.
        /// </summary>
        Image[] _images = new Image[]{ ImageCache.SteadyState, ImageCache.Start_Hot, ImageCache.SteadyDynamic };
        Vector2D _mpos = Vector2D.Null;
        /// <summary>
        /// -2 means the mouse is outside the control, kept apart from the -1 that GetHoveredButton
        /// returns for a point outside _map.
        /// </summary>
        int _lastHovered = -2;
        /// <summary>
        /// Restarted on each mouse move over a button, so the tooltip shows only after the pointer
        /// rests for PopupDelay.
        /// </summary>
        Timer tm_popup = new Timer();
        /// <summary>
        /// Number of dial wedges; the hit test, the paint rotation and the wrap in
        /// SelectOptionAnimated all split the circle by it.
        /// </summary>
        int _pieces = 3;
        public WelmeroStartButton()
        {
            InitializeComponent();
            DoubleBuffered = true;
            BackColor = SumoSettings.ButtonColors.Col_Normal;
            EnabledChanged += OnEnabledChanged;
            MouseMove += OnMouseMove;
            MouseLeave += OnMouseLeave;
            MouseDown += OnMouseDown;
            MouseUp += OnMouseUp;
            // Id 5, the top-left button, starts with the pressed look, which GetButtonColor ranks
            // above both disabled and hover.
            Pressed[ 5 ] = true;
            SizeChanged += OnSizeChanged;
            tm_popup.Interval = SumoSettings.GUISettings.PopupDelay;
            tm_popup.Tick += tm_popup_Tick;
        }
        private void tm_popup_Tick( object sender, EventArgs e )
        {
            // _lastHovered can be -2, -1 or an id read from the map that has no entry in _names,
            // so it is range checked first.
            if (_lastHovered < 0 || _lastHovered >= _names.Length )
            {
                return;
            }
            ToolTipWindow.ShowToolTip(
                "", LanguageSupport.Instance().Translate( _names[ _lastHovered ] ),
                0, 0,
                10, 10,
                5, 5 );
        }
        private void OnSizeChanged( object sender, EventArgs e )
        {
        }
        public void OnSimulationStateChanged(SimButtonsState state)
        {
            _state = state;
            // With no model the whole control is disabled and ButtonEnabled keeps its earlier
            // values; OnEnabledChanged greys the background.
            if (state == SimButtonsState.NoModel)
            {
                Enabled = false;
                return;
            }
            Enabled = true;
            // Ids 0 to 7 (the dial wedges and the fast, accurate and reset buttons) can be used
            // only while the model is ready to simulate.
            for (int i = 0; i < 8; i++)
            {
                ButtonEnabled[ i ] = state == SimButtonsState.ReadyForSimulation;
            }
            double simTime = GSE.Engine.GetCurrentSimTimeInMs();
            // Id 8 is usable while a run is going, or when ready in dynamic non-advanced mode with
            // a run stopped part way: current time above 0 and below StopTime, after a start whose
            // stop time was positive.
            ButtonEnabled[ 8 ] = state == SimButtonsState.SimulationRunning ||
                (!GSE.Simulate.Advanced && state == SimButtonsState.ReadyForSimulation && GSE.Engine.RunningMode == "dynamic" && GSE.Simulate.StopTime > simTime && simTime > 0 && GSE.Engine.LastStartedStopTime > 0 );
            Refresh();
        }
        private void OnMouseDown( object sender, MouseEventArgs e )
        {

            _mouseDown = true;
            Refresh();
        }
        private void OnMouseUp( object sender, MouseEventArgs e )
        {
            _mouseDown = false;
            Refresh();
        }
        private void OnEnabledChanged( object sender, EventArgs e )
        {
            if (Enabled)
            {
                BackColor = SumoSettings.ButtonColors.Col_Normal;
            }
            else
            {
                BackColor = Color.LightGray;
            }
        }
        private int GetHoveredButton( float x, float y )
        {
            // The dial's centre is (r, r), with r half the client height.
            float r = ClientRectangle.Height * 0.5f;

            Vector2D dif = new Vector2D( x - r, y - r );
            if (dif.LengthSquared < r * r)
            {
                Vector2D unit = Vector2D.UnitX;
                // Turns the angle into a wedge slot, offset by half a wedge and by the pending
                // rotation, then shifts it by SelectedOption. With _pieces 3, _animationMod 0 and
                // angle 0: (0 + 60 + 360) * 3 / 360 = 3.5, cast to 3, plus SelectedOption, modulo
                // 3, gives SelectedOption, the wedge facing right. Adding 360 keeps the value
                // positive for negative angles.
                return ( (int)( ( ( Vector2D.RadToDeg( unit.Angle( dif ) ) - ( _animationMod - 0.5f ) * 360f / _pieces ) + 360f ) * _pieces / 360f ) + SelectedOption ) % _pieces;
            }

            // Outside the dial, the id comes from the pixel colour in the map drawn by the last
            // paint.
            if (x >= 0 && x < _map.Width &&
                y >= 0 && y < _map.Height)
            {
                return DConv.IDFromColor( _map.GetPixel( (int)x, (int)y ) );
            }
            return -1;
        }
        private void OnMouseMove( object sender, MouseEventArgs e )
        {
            // While a button is held, hover tracking stops, so the highlight stays on the button
            // where the press began.
            if (_mouseDown)
            {
                return;
            }
            _mpos = new Vector2D( e.X, e.Y );
            int newHovered = GetHoveredButton( e.X, e.Y );
            tm_popup.Stop();
            if (newHovered >= 0)
            {
                tm_popup.Start();
            }
            if (newHovered != _lastHovered)
            {
                _lastHovered = newHovered;
                Refresh();
            }
        }
        private void OnMouseLeave( object sender, EventArgs e )
        {
            tm_popup.Stop();
            _mpos = Vector2D.Null;
            int newHovered = -2;
            if (newHovered != _lastHovered)
            {
                _lastHovered = newHovered;
                Refresh();
            }
        }
        SolidBrush GetButtonColor( int id )
        {
            // Order of precedence: pressed, then disabled, then hovered, then normal.
            if (Pressed[ id ])
            {
                return SumoSettings.ButtonColors.Br_PressedLeft;
            }
            if (!Enabled || !ButtonEnabled[ id ])
            {
                // Common_Brush is shared and recoloured just before each use, so its colour has to
                // be set every time.
                SumoSettings.CommonColors.Common_Brush.Color = Color.LightGray;
                return SumoSettings.CommonColors.Common_Brush;
            }
            if (id == _lastHovered)
            {
                return SumoSettings.ButtonColors.Br_Hover;
            }
            return SumoSettings.ButtonColors.Br_Normal;
        }
        void DrawButton( Graphics gr, Graphics mapgr, GraphicsPath gp, int id )
        {
            gr.FillPath( GetButtonColor( id ), gp );
            mapgr.FillPath( DConv.CBrushFromId( id ), gp );
            if (Pressed[ id ])
            {
                gr.DrawPath( SumoSettings.ButtonColors.Pen_Pressed, gp );
            }
        }
        private void WelmeroStartButton_Paint( object sender, PaintEventArgs e )
        {
            Graphics gr = e.Graphics;
            gr.TextRenderingHint = TextRenderingHint.AntiAlias;
            gr.SmoothingMode = SmoothingMode.AntiAlias;
            // r leaves room for the pressed outline so the dial edge is not clipped; d is the
            // width of one right-hand column and is never less than r.
            float r = ( ClientRectangle.Height - SumoSettings.ButtonColors.Pen_Pressed.Width ) * 0.5f;
            float d = Math.Max( r * 1.0f, ( ClientRectangle.Width - 2 * r ) * 0.5f );
            float r2 = 5 * Constants.DPI.DPIScale;

            // The hit map must match the client area pixel for pixel, so it is rebuilt and the old
            // bitmap disposed whenever the size changes.
            if (_map == null)
            {
                _map = new Bitmap( ClientRectangle.Width, ClientRectangle.Height );
            }
            else if (_map.Width != ClientRectangle.Width || _map.Height != ClientRectangle.Height)
            {
                _map.Dispose();
                _map = new Bitmap( ClientRectangle.Width, ClientRectangle.Height );
            }
            using (Pen pen = new Pen( Color.Black, 2 * Constants.DPI.DPIScale ))
            using (StringFormat sf = new StringFormat())
            using (GPWrapper middlePath = new GPWrapper())
            using (GPWrapper avoidPath = new GPWrapper())
            using (GPWrapper backPath = new GPWrapper())
            using (GUIUtility.GetFont( GSE.MainForm, 1.6f ))
            using (GUIUtility.GetFont( GSE.MainForm, 3f ))
            {

                Graphics mapgr = Graphics.FromImage( _map );
                mapgr.SmoothingMode = SmoothingMode.None;
                SumoSettings.CommonColors.Common_Brush.Color = Color.Black;
                // The map is filled black first, with a margin, so any pixel no button covers
                // reads as that background colour.
                mapgr.FillRectangle( SumoSettings.CommonColors.Common_Brush, -5, -5, ClientRectangle.Width + 10, ClientRectangle.Height + 10 );
                middlePath.Start( Vector2D.Null );

                // One wedge: out to the radius turned by π/_pieces, then an arc to its mirror
                // across the X axis, so the wedge is symmetric about +X; with _pieces 3 it spans
                // 120 degrees.
                Vector2D cc = r * Vector2D.UnitX;
                cc.Rotate( -(float)Math.PI / _pieces );
                middlePath.LineTo( cc );
                cc = new Vector2D( cc.X, -cc.Y );
                middlePath.ArcTo( cc, Vector2D.Null, 120 );

                GraphicsPath midPath = middlePath.ClosePath();

                // r3 = sqrt((r + r2)^2 - r^2), so the start point (r + r3, 0) lies r + r2 from the
                // dial centre (r, r), leaving a gap of r2 around the dial.
                float r3 = (float)Math.Sqrt(r2 * r2 + 2*r2*r);
                avoidPath.Start( new Vector2D(r + r3, 0) );
                avoidPath.LineTo( new Vector2D( 2 * r + d - r2, 0 ) );
                // The top buttons end at y = r - r2 / 2; mirrored about y = r, the bottom row
                // starts at r + r2 / 2, leaving r2 between the rows.
                avoidPath.LineTo( new Vector2D( 2 * r + d - r2, r - r2 * 0.5f ) );
                avoidPath.LineTo( new Vector2D( 2 * r + r2, r - r2 * 0.5f ) );
                avoidPath.ArcTo( new Vector2D(r + r3, 0 ), new Vector2D( r + r2, r ), 30);

                backPath.Start( new Vector2D( 2 * r + d, 0 ) );
                backPath.LineTo( new Vector2D( r + 2 * d, 0 ) );
                backPath.ArcTo( new Vector2D(2*r + 2*d - SumoSettings.ButtonColors.Pen_Pressed.Width, r - r2*0.5f), new Vector2D( r + 2 * d - SumoSettings.ButtonColors.Pen_Pressed.Width, r ), 30);
                backPath.LineTo( new Vector2D( 2 * r + d, r - r2 * 0.5f) );
                
                sf.LineAlignment = StringAlignment.Center;
                sf.Alignment = StringAlignment.Center;

                gr.FillRectangle( SumoSettings.CommonColors.Br_Back, -5, -5, Width + 5, Height + 5);

                DrawButton( gr, mapgr, avoidPath.ClosePath(),  5);
                DrawButton( gr, mapgr, backPath.ClosePath(),  6);
                // The bottom row reuses the top paths mirrored about y = r, and the same transform
                // on both graphics keeps the hit map lined up with what is drawn.
                using (GraphicsTempTransformExpander.TempTransform( gr ).Translate( 0, 2 * r ).Scale( 1, -1 ))
                using (GraphicsTempTransformExpander.TempTransform( mapgr ).Translate( 0, 2 * r ).Scale( 1, -1 ))
                {
                    DrawButton( gr, mapgr, avoidPath.ClosePath(), 7 );
                    DrawButton( gr, mapgr, backPath.ClosePath(), 8 );
                }
                gr.DrawImage( ImageCache.GetBitmap( "topleft", ImageCache.FastJacobian, r * 0.6f, r * 0.6f ), 1.7f * r + 0.5f * d, r * 0.2f );
                gr.DrawImage( ImageCache.GetBitmap( "topright", ImageCache.AccurateJacobian, r * 0.6f, r * 0.6f ), 1.7f * r + 1.5f * d - 0.5f * r2, r * 0.2f );
                gr.DrawImage( ImageCache.GetBitmap( "bottomleft", ImageCache.Reset, r * 0.6f, r * 0.6f ), 1.7f * r + 0.5f * d, r * 1.2f );
                // Id 8 shows Pause while running or when it cannot be used, and otherwise a start
                // icon for resuming.
                if (_state == SimButtonsState.SimulationRunning || !ButtonEnabled[ 8 ])
                {
                    gr.DrawImage( ImageCache.GetBitmap( "bottomright", ImageCache.Pause, r * 0.6f, r * 0.6f ), 1.7f * r + 1.5f * d - 0.5f * r2, r * 1.2f );
                }
                else
                {
                    gr.DrawImage( ImageCache.GetBitmap( "bottomright", ImageCache.Start_Hot, r * 0.6f, r * 0.6f ), 1.7f * r + 1.5f * d - 0.5f * r2, r * 1.2f );
                }



                System.Drawing.Drawing2D.GraphicsState gs = gr.Save();
                gr.TranslateTransform( r, r );
                // Starts one wedge plus the pending rotation back. The loop draws options
                // SelectedOption + 1 and + 2, turning a further wedge each time, so with
                // _animationMod 0 and _pieces 3 the total turn is -360 degrees and the selected
                // wedge, drawn last and on top, faces right toward the buttons.
                float angle = (_animationMod + 1) * 360 / (float)_pieces;
                gr.RotateTransform( -angle );
                for (int i = 1; i < _pieces; i++)
                {
                    int curButton = ( SelectedOption + i ) % this._pieces;
                    bool mouseOver = curButton == _lastHovered;
                    SolidBrush hoveredBrush = _mouseDown ? SumoSettings.ButtonColors.Br_Pressed : SumoSettings.ButtonColors.Br_Hover;
                    if (Enabled && ButtonEnabled[ curButton ])
                    {
                        gr.FillPath( mouseOver ? hoveredBrush : SumoSettings.ButtonColors.Br_Normal, midPath );
                    }
                    else
                    {
                        SumoSettings.CommonColors.Common_Brush.Color = Color.LightGray;
                        gr.FillPath( SumoSettings.CommonColors.Common_Brush, midPath );
                    }
                    gr.DrawPath( SumoSettings.ButtonColors.Pen_Normal, midPath );
                    gr.DrawImage( ImageCache.GetBitmap( "start" + _names[ curButton ], _images[ curButton ], r * 0.6f, r * 0.6f ), r * 0.3f, -r * 0.3f );
                    gr.RotateTransform( -360f / _pieces );
                }
                gr.FillPath( SumoSettings.ButtonColors.Br_PressedLeft, midPath );
                gr.DrawPath( SumoSettings.ButtonColors.Pen_Pressed, midPath );
                gr.DrawImage( ImageCache.GetBitmap( "start" + _names[ SelectedOption ], _images[ SelectedOption ], r * 0.6f, r * 0.6f ), r * 0.3f, -r * 0.3f );
                gr.Restore( gs );
                mapgr.Dispose();
            }
        }

        private void SelectOptionImmediate( int index )
        {
            // Jumps straight to the option with no rotation and stops the animation timer.
            _animationMod = 0;
            SelectedOption = index;
            tm.Enabled = false;
        }

        private void SelectOptionAnimated( int index )
        {
            // Adds the step in wedges and wraps it into ±_pieces / 2 so the dial turns the short
            // way. With 3 wedges, going from option 0 to 2 gives 2, which is above 1.5, so it
            // becomes -1: one wedge the other way.
            _animationMod += index - SelectedOption;
            if (_animationMod > _pieces * 0.5f)
            {
                _animationMod -= _pieces;
            }
            else if (_animationMod < -_pieces * 0.5f)
            {
                _animationMod += _pieces;
            }
            SelectedOption = index;
            tm.Enabled = true;
        }

        private void WelmeroStartButton_MouseClick( object sender, MouseEventArgs e )
        {
            int clicked = GetHoveredButton( e.X, e.Y );
            if (clicked < 0)
            {
                return;
            }
            if (!ButtonEnabled[ clicked ])
            {
                return;
            }
            // Ids below 4 are dial options and become the selection; every enabled id, the
            // right-hand buttons included, is still reported through Clicked.
            if (clicked < 4)
            {
                SelectOptionAnimated( clicked );
            }
            Clicked.Invoke( this, clicked );
        }
        SimButtonsState _state;
        private void tm_Tick( object sender, EventArgs e )
        {
            // Moves the pending rotation toward 0 by AnimationSpeed each tick; at the defaults of
            // 0.1 and 30 ms, one wedge takes ten ticks, about 300 ms.
            if (_animationMod > AnimationSpeed)
            {
                _animationMod -= AnimationSpeed;
            }
            else if (_animationMod < -AnimationSpeed)
            {
                _animationMod += AnimationSpeed;
            }
            else
            {
                _animationMod = 0;
                tm.Enabled = false;
            }
            Refresh();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // components owns tm, so disposing it also disposes the animation timer.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tm = new System.Windows.Forms.Timer( this.components );
            this.SuspendLayout();
            // 
            // tm
            // 
            this.tm.Interval = 30;
            this.tm.Tick += new System.EventHandler( this.tm_Tick );
            // 
            // WelmeroStartButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "WelmeroStartButton";
            this.Size = new System.Drawing.Size( 391, 150 );
            this.Paint += new System.Windows.Forms.PaintEventHandler( this.WelmeroStartButton_Paint );
            this.MouseClick += new System.Windows.Forms.MouseEventHandler( this.WelmeroStartButton_MouseClick );
            this.ResumeLayout( false );

        }
        #endregion

        #region Component Designer generated code

        private IContainer components;
        private System.Windows.Forms.Timer tm;
        #endregion
    }
}
