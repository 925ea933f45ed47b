/*
 * Console window for a SumoCore, with a tree of the core's data on the left and a read-only log
 * and command line on the right. Core message and command events, which may arrive on other
 * threads, only append timestamped lines to a buffer under _lock. A timer on the UI thread,
 * running only while the window is visible, moves that buffer into the log. Commands confirmed
 * with Enter are sent to the core and stored in a CommandList that Up and Down browse.
 */
using Sumo.Engine;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using AlriBex.Support;
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Sumo.GUI.Main
{
    internal partial class AdvancedCoreWindow : Form
    {
        #region Members

        SumoCore _core;
        CommandList _commands = new CommandList();
        /// <summary>
        /// Log text not yet shown; it is changed only under _lock and emptied by tm_Tick.
        /// </summary>
        string _storedmessages = "";
        Lock _lock = new Lock();
        /// <summary>
        /// Tells the next tick to empty the log before appending; set when a clear message arrives.
        /// </summary>
        volatile bool _clear;
        
        #endregion

        #region Public Functions

        public AdvancedCoreWindow()
        {
            InitializeComponent();
            Icon = ImageCache.Icon;
        }

        public void Init(SumoCore core)
        {
            // Handlers move from the old core to the new one only when the core changes, so
            // calling Init again with the same core just refills the tree. A null core leaves the
            // window disconnected.
            if ((core != _core))
            {               
                DisconnectFromCore();

                _core = core;
                if (core != null)
                {
                    _core.CoreMessagesPreview.RegisterPermanent(core_CoreMessages);
                    _core.BeforeCommandSent.RegisterPermanent(core_Commands);
                }                    
            }

            // The tree is a control, so it is filled on the UI thread; Invoke waits until that is
            // done.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => sht.FillData(core)));
                return;
            }
            else
                sht.FillData(core);           
        }

        #endregion

        #region Private Functions


        private void DisconnectFromCore()
        {
            if (_core != null)
            {
                _core.CoreMessagesPreview.Unregister(core_CoreMessages);
                _core.BeforeCommandSent.Unregister(core_Commands);
                _core = null;
            }            
        }

        private void core_CoreMessages(object sender, Support.EventArguments.StringEventArgs e)
        {
            if(IsDisposed)
            {
                return;
            }

            // One event can carry several messages separated by '#'. Empty pieces are dropped, and
            // all pieces share one timestamp.
            var msgs = e.Message.Split("#".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

            System.Text.StringBuilder sb = new StringBuilder();
            String now;
            now = DateTime.Now.ToLongTimeString();
            foreach (var msg in msgs)
            {
                // The clear message drops everything pending, including earlier pieces of this
                // same event, but is itself still logged as the first new line.
                if (msg == "530001 !clear ")
                {
                    _lock.Protect(() =>
                    {
                        _storedmessages = "";
                        _clear = true;
                        sb.Clear();
                    });
                }
                sb.Append("[");
                sb.Append(now);
                sb.Append("] : ");
                sb.Append(msg);
                sb.Append(Environment.NewLine);
            }

            _lock.Protect(() => _storedmessages += sb.ToString());
        }

        private void core_Commands(object sender, Support.EventArguments.StringEventArgs e)
        {
            String now;
            now = DateTime.Now.ToLongTimeString();
            // '>' marks sent commands, while ':' marks core messages.
            _lock.Protect(() =>
                _storedmessages += string.Format("[{0}] > {1}\n",now, e.Message));
        }

        private void AdvancedCoreWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing only hides the window, so it keeps its core subscriptions and log and can be
            // shown again.
            e.Cancel = true;
            Hide();
        }

        private void tb_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                // Stored even without a core; Add also resets history browsing.
                _commands.Add(tb.Text);
                if (_core != null)
                    _core.CSumo_Command_Send(tb.Text);
                tb.Text = "";
                e.Handled = true;
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (tb.Focused)
            {
                // Base key handling still runs after the history text is set.
                if (Keys.Up == keyData)
                    tb.Text = _commands.Prev();
                else if (Keys.Down == keyData)
                    tb.Text = _commands.Next();
                
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void AdvancedCoreWindow_VisibleChanged(object sender, EventArgs e)
        {
            // While hidden, messages pile up in the buffer and are shown together on the first
            // tick after the window is shown.
            tm.Enabled = Visible;
        }

        private void tm_Tick(object sender, EventArgs e)
        {
            // Cheap unlocked check first; the buffer is re-read inside the lock, so a message
            // arriving in between is not lost.
            if (!String.IsNullOrEmpty(_storedmessages))
            {
                _lock.Protect(() =>
                    {
                        if (_clear)
                        {
                            rtb.Text = "";
                            _clear = false;
                        }

                        rtb.Text += _storedmessages;
                        rtb.SelectionLength = 0;
                        // Moves the caret to the end and scrolls, so the newest line stays
                        // visible.
                        rtb.SelectionStart = rtb.Text.Length;
                        rtb.ScrollToCaret();
                        _storedmessages = "";
                    });
            }
        }


        #endregion
    }

    internal class CommandSent
    {
        public string Command;
        public CommandSent Next, Prev;
    }
    /// <summary>
    /// Doubly linked command history; Curr is null when not browsing.
    /// </summary>
    internal class CommandList
    {
        public CommandSent Start, End, Curr;

        public void Add(String command)
        {
            CommandSent x = new CommandSent();
            x.Command = command;

            if (End == null)
            {
                Start = x;
                End = x;
            }
            else
            {
                End.Next = x;
                x.Prev = End;
                End = x;
            }
            Curr = null;
        }

        public String Prev()
        {
            // Up starts at the newest command. With a, b and c stored it returns c, b, a, then ""
            // as Curr walks off the start and becomes null, then c again.
            if (Curr == null)
            {
                Curr = End;
            }
            else
            {
                Curr = Curr.Prev;
            }

            if (Curr == null)
                return "";
            return Curr.Command;
        }
        
        public String Next()
        {
            // Down starts at the oldest command and likewise returns "" past the newest.
            if (Curr == null)
            {
                Curr = Start;
            }
            else
            {
                Curr = Curr.Next;
            }

            if (Curr == null)
                return "";
            return Curr.Command;
        }

    }
}
