/*
 * Turns build, model, zoom, warning and message events into status-strip updates. The build/run
 * label shows permanent status text, temporary text that tm_temporal replaces with the saved
 * _oldtext after 3 seconds, and warning text that tm_warning blinks; every label write goes
 * through setBuildRunText. The message-pane button blinks from the first message until
 * OnMessageRead, in the colour of the most severe type seen meanwhile. The three timers are
 * Windows Forms timers, so their ticks run on the UI thread.
 */
using System;
using static Sumo.GSE;
using Sumo.Support.EventArguments;
using System.Windows.Forms;
using Sumo.Logic;
using Sumo.Support.DataManipulation;
using Sumo.Engine;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Main
{
    /// <summary>
    /// Drives the build/run, zoom and message-pane items of the status strip. Handlers may be
    /// called from any thread, so every control update goes through the UI thread of _parent
    /// (the build/run text and its timer only while _parent has a window to invoke on).
    /// </summary>
    internal class StatusBarMgr
    {
        #region Members
        public object ObjectID { get; set; }
        private StatusStrip _parent;
        private ToolStripStatusLabel _buildRun, _graphics;
        private ToolStripSplitButton _messagePane;
        private String _warningtext = "", _oldtext = "";
        /// <summary>
        /// Timers for the 200 ms warning blink, the 3 s temporary text and the 500 ms message-pane
        /// blink.
        /// </summary>
        private Timer tm_warning, tm_temporal, tm_messagepaneblink;
        /// <summary>
        /// Warning-blink ticks left; zero or less means no blinking is in progress.
        /// </summary>
        private int _blinktime;
        private BasicErrorTypes _blinkStatus = BasicErrorTypes.Fix;
        private bool _messagePaneState;
        /// <summary>
        /// Pending asynchronous label update from another thread, awaited before the next one is
        /// queued.
        /// </summary>
        private IAsyncResult _endinvoke;
        #endregion
        #region Public Functions
        public StatusBarMgr(StatusStrip parent, ToolStripStatusLabel buildRun, ToolStripStatusLabel graphics, ToolStripSplitButton messagePane)
        {
            _parent = parent;
            _buildRun = buildRun;
            _graphics = graphics;
            _messagePane = messagePane;

            tm_warning = new Timer(); tm_warning.Interval = 200; tm_warning.Tick += new EventHandler(tm_warning_Tick);
            tm_temporal = new Timer(); tm_temporal.Interval = 3000; tm_temporal.Tick += new EventHandler(tm_temporal_Tick);
            tm_messagepaneblink = new Timer(); tm_messagepaneblink.Interval = 500;tm_messagepaneblink.Tick += new EventHandler(tm_messagepaneblink_Tick);                        
        }

        private void tm_messagepaneblink_Tick(object sender, EventArgs e)
        {
            // Alternates between the coloured and the plain icon on each tick, giving one full
            // blink per second. Fix and Main share the green icon.
            _messagePaneState = !_messagePaneState;
            if (_messagePaneState)
            {
                switch (_blinkStatus)
                {

                    case BasicErrorTypes.Error :
                        _messagePane.Image = ImageCache.MsgPane_NewRed;
                        break;
                    case BasicErrorTypes.Fix:
                        _messagePane.Image = ImageCache.MsgPane_NewGreen;
                        break;
                    case BasicErrorTypes.Info:
                        _messagePane.Image = ImageCache.MsgPane_NewBlue;
                        break;
                    case BasicErrorTypes.Warning:
                        _messagePane.Image = ImageCache.MsgPane_NewYellow;
                        break;
                    case BasicErrorTypes.Main:
                        _messagePane.Image = ImageCache.MsgPane_NewGreen;
                        break;
                }
               
            }
            else
                _messagePane.Image = ImageCache.MsgPane;
        }

        void tm_temporal_Tick(object sender, EventArgs e)
        {
            setBuildRunText(_oldtext);
            tm_temporal.Stop();
        }

        public void OnMessageArrived(object sender, MessageBroadcasterArgs e)
        {
           
            // Invoke re-enters this method on the UI thread and waits, so the blink state is only
            // touched there.
            if (_parent.InvokeRequired)
            {
                //not running on main-thread
                _parent.Invoke(new MethodInvoker(() => OnMessageArrived(sender, e)));

                return;
            }
            // The first message after a read sets the colour. Later messages can only raise it, by
            // comparing the enum's numeric values.
            if (!tm_messagepaneblink.Enabled)
            {

                tm_messagepaneblink.Enabled = true;
                _blinkStatus = e.Message.MessageType;
               
            }
            else if(_blinkStatus < e.Message.MessageType)
            {
                //we want to see what status is most important: fix at the bottom
                _blinkStatus = e.Message.MessageType;
            }

           
        }

        public void OnMessageRead()
        {
            // Unlike OnMessageArrived, this does not switch to the UI thread itself.
            tm_messagepaneblink.Enabled = false;
            _messagePane.Image = ImageCache.MsgPane;
                
        }
        public void BroadcastHandler(object sender, TextBroadcasterArgs e)
        {
            switch (e.BroadCastType)
            {
                case BroadCastType.Status: //normal status text
                    // Cancels any pending restore so it cannot overwrite the new permanent text.
                    StopTemporalTimer();
                    setBuildRunText(e.Message);                    
                    break;
                case BroadCastType.StatusTemp: //temporal text, keeps the old text, shows the message for 3 seconds
                    // The text is saved only when no temporary message is showing, so chained
                    // temporary messages restore the last permanent text. For example, "Ready",
                    // then A, then B one second later keeps "Ready" saved and restarts the 3 s, so
                    // "Ready" returns 4 s after A.
                    if (!tm_temporal.Enabled)
                        _oldtext = _buildRun.Text;
                    else
                        StopTemporalTimer();
                    setBuildRunText(e.Message);
                    StartTemporalTimer();
                    break;
                default:
                    break;
            }
        }

        private void StopTemporalTimer()
        {
            // Marshals only when the strip has a handle; before that, the timer is used directly.
            if (_parent.InvokeRequired && _parent.IsHandleCreated)
            {
                _parent.Invoke(new MethodInvoker(() => tm_temporal.Stop()));
                return;
            }
            tm_temporal.Stop();
        }
        private void StartTemporalTimer()
        {
            if (_parent.InvokeRequired && _parent.IsHandleCreated)
            {
                _parent.Invoke(new MethodInvoker(() => tm_temporal.Start()));
                return;
            }
            tm_temporal.Start();
        }
        #endregion
        #region EventHandlers


        public void OnBuildStarted(object sender, EventArgs e)
        {
            setBuildRunText(LanguageSupport.Instance().Translate("@TR_STATUS_BUILDSTARTED"));
        }

        public void OnBuildFinished(object sender, BuildFinishedArgs e)
        {
            setBuildRunText(LanguageSupport.Instance().Translate("@TR_STATUS_BUILDFINISHED"));
        }

        public void OnBuildError(object sender, BuildErrorArgs e)
        {
            setBuildRunText(LanguageSupport.Instance().Translate("@TR_STATUS_BUILDFAIL"));
        }

        public void OnBuildAborted(object sender, EventArgs e)
        {
            setBuildRunText(LanguageSupport.Instance().Translate("@TR_STATUS_BUILDABORT"));
        }

        public void AfterModelInitialized(object sender, ModelLoadedArgs e)
        {
            if (e.Success)
                setBuildRunText(LanguageSupport.Instance().Translate("@TR_STATUS_MODELLOADED"));
            else
                setBuildRunText(LanguageSupport.Instance().Translate("@TR_STATUS_MODELLOADFAIL"));
        }

        public void OnModelUnloaded(object sender, EventArgs e)
        {
            setBuildRunText(LanguageSupport.Instance().Translate("@TR_STATUS_DEFAULT"));
        }

        public void OnZoomChanged(object sender, FloatEventArgs e)
        {
            doSetZoom(e.Value);
        }
        public void SetZoom(float zoom)
        {
            doSetZoom(zoom);
        }
        private void doSetZoom(float zoom)
        {
            // The factor is shown as a whole percentage: 1.25 gives "125".
            setGraphicsText(LanguageSupport.Instance().Translate("@TR_STATUS_ZOOM", (zoom * 100).ToString("0")));
        }
        #endregion
        #region Local Workings
        public void OnWarningText(object sender, StringEventArgs e)
        {
            doWarningText(e.Message);
        }
        /// <summary>
        /// Sets the build and run text to warning text, while making a beep
        /// </summary>
        /// <param name="text"></param>
        private void doWarningText(string text)
        {
            // A new warning during blinking just resets the count and text without restarting the
            // timer.
            if (_blinktime <= 0)
            {
                //not in warning mode : start flashing
                tm_warning.Interval = 200;
                tm_warning.Start();
            }
            _warningtext = text;
            _blinktime = 12; //recurring warning texts can be used to reset the delay time						            
            setBuildRunText(_warningtext);
            System.Media.SystemSounds.Exclamation.Play();
        }

        void tm_warning_Tick(object sender, EventArgs e)
        {
            // Even counts show the text and odd counts blank it. From 12, the label blanks at 11,
            // shows at 10, and so on until 0, where the text stays and the timer stops, about 2.4
            // s in all.
            _blinktime--;
            setBuildRunText((_blinktime % 2 == 0) ? _warningtext : "");
            if (_blinktime <= 0)
            {
                tm_warning.Stop();
            }
        }
        private void setBuildRunText(string text)
        {
            //max length of 200 chars, add " ..." to signify truncation
            if (text.Length > 200)
            {
                // For example, a 250-character text becomes its first 200 characters plus " ...".
                text = text.Substring(0, 200) + " ...";
            }

            // Tool strip labels treat a single '&' as a mnemonic prefix, so doubling it makes it
            // show literally.
            text = text.Replace("&", "&&");

            if (_parent.InvokeRequired && _parent.IsHandleCreated)
            {
                //not running on main-thread
                if (_endinvoke != null)
                {
                    // Waiting for the previous update keeps at most one update queued and applies
                    // label changes in call order.
                    _parent.EndInvoke(_endinvoke);
                    _endinvoke = null;
                }

                // BeginInvoke lets the calling thread continue without waiting for the UI.
                _endinvoke = _parent.BeginInvoke(new MethodInvoker(() => _buildRun.Text = text));
                return;
            }
            //running on main-thread
            _buildRun.Text = text;
        }
        private void setGraphicsText(string text)
        {
            // Marshals with a blocking Invoke and no handle check, unlike setBuildRunText.
            if (_parent.InvokeRequired)
            {
                //not running on main-thread
                _parent.Invoke(new MethodInvoker(() => setGraphicsText(text)));
                return;
            }
            //running on main-thread
            _graphics.Text = text;
        }
        #endregion
    }
}
