using System.Windows.Forms;

using Sumo.Support.Conversion;
 
using AlriBex.Support;

namespace Sumo.GUI.Main
{
    /// <summary>
    /// GUI that ask the user if the user wants to paused the
    /// simulation, save the project, and quit the application
    /// </summary>
    internal partial class ForceQuitForm : Form
    {
        // pauseing engine
        private Sumo.Engine.ProtoEngine _engine = null;

        // engine is running, if it is running, it must be paused before saving
        private bool _waitforpaused = false;

        // engine is paused
        private bool _paused = false;

        // lock to protected shared resources between the main thread and the engine thread
        private Lock _lock = new Lock();

        private ForceQuitForm()
        {
            InitializeComponent();

            // Hide pause things
            lb_pause.Hide();
            pb_pause.Hide();

            // set the strings
            this.Text = LanguageSupport.Instance().Translate("@TR_FORCEQUIT_TITLE");
            LanguageSupport.Instance().AddControl(this.bt_yes, LanguageSupport.ControlText, "@TR_GUI_GENERALBUTTON_YES");
            LanguageSupport.Instance().AddControl(this.bt_no, LanguageSupport.ControlText, "@TR_GUI_GENERALBUTTON_NO");
            LanguageSupport.Instance().AddControl(this.bt_cancel, LanguageSupport.ControlText, "@TR_GUI_GENERALBUTTON_CANCEL");
            LanguageSupport.Instance().AddControl(this.lb_message, LanguageSupport.ControlText, "@TR_FORCEQUIT_MESSAGE");
            LanguageSupport.Instance().AddControl(this.lb_pause, LanguageSupport.ControlText, "@TR_FORCEQUIT_PAUSE");

        }

        /// <summary>
        /// Shows a message box to the user
        /// </summary>
        /// <param name="engine"> engine: running engine </param>
        /// <returns></returns>
        public static System.Windows.Forms.DialogResult Show(Sumo.Engine.ProtoEngine engine)
        {
            ForceQuitForm f = new ForceQuitForm();
            // Fields are set under the lock because the responses registered here call FreeToQuit,
            // which shares these flags.
            f._lock.Protect(() => {
                f._engine = engine;

                // Either response code counts as the engine being paused. FreeToQuit then closes
                // the dialog with Yes if the user has already pressed Yes.
                engine.AddResponse("530004", () => { f.FreeToQuit(); });
                engine.AddResponse("530003", () => { f.FreeToQuit(); });

                f._paused = !f._engine.IsRunning;
            });

            // Yes comes back only once the engine is paused. No means quit without saving, and
            // Cancel means return to the simulation.
            return f.ShowDialog();

        }

        /// <summary>
        /// paused notification
        /// </summary>
        private void FreeToQuit()
        {
            _lock.Protect(() =>
            {
                this._paused = true;
                // Without a prior Yes, the pause is only recorded, so a later Yes closes the
                // dialog at once.
                if (this._waitforpaused == true)
                {
                    // engine is running, and we had to wait until it is paused
                    DialogResult = DialogResult.Yes;
                }
            });
        }

        /// <summary>
        /// yes, simulation should be paused and project dialog is shown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bt_yes_Click(object sender, System.EventArgs e)
        {
            _lock.Protect(() => {
                // The flag is set before the pause command is sent, so a pause notification that
                // arrives during the wait still closes the dialog with Yes.
                this._waitforpaused = true;

                if (this._paused)
                {
                    // if engine is already paused, save the project
                    DialogResult = DialogResult.Yes;
                }
                else
                {
                    // show the pause warning and wait until engine is paused
                    lb_pause.Show();
                    pb_pause.Show();
                    // Yes stays disabled while waiting, so pause is sent only once. No and Cancel
                    // can still end the wait.
                    bt_yes.Enabled = false;
                    _engine.SendCommand("pause");
                }
            });

        }

        /// <summary>
        /// no, quit the program
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bt_no_Click(object sender, System.EventArgs e)
        {
            _lock.Protect(() => {
                // Clearing the flag keeps a late pause notification from replacing this result
                // with Yes.
                this._waitforpaused = false;
                DialogResult = DialogResult.No;
            });
            

        }

        /// <summary>
        /// cancel, return to the simulation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bt_cancel_Click(object sender, System.EventArgs e)
        {
            _lock.Protect(() => {
                this._waitforpaused = false;
                DialogResult = DialogResult.Cancel;
            });
            
        }
    }
}
