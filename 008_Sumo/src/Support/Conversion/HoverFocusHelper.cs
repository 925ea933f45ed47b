using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Sumo.Support.Conversion
{
    /// <summary>
    /// This class helps us to differentiate between keyboard and mouse user input so that the focus is switched / not switched
    /// </summary>
    internal static class HoverFocusHelper
    {
        //A counter of focus changes
        private static int _focuschangecounter = 0;

        //The next control to receive a focus when the last one was removed
        private static Control _lastfocused = null;

        //A dictionary to remap the focus from a control to the target that is visible
        private static Dictionary<Control, Control> _controls = new Dictionary<Control, Control>();

        //A list of controls other than self-handling controls which should stop the focus from changing when they or their children get focus
        private static HashSet<Control> _breakers = new HashSet<Control>();

        //A list of datagridviews which needs to receive and break the focus when they have or acquire focus
        private static HashSet<DataGridView> _datagridviews = new HashSet<DataGridView>();

        /// <summary>
        /// Adds a breaker to the list of breakers
        /// </summary>
        /// <param name="b">The breaker to add</param>
        public static void RegisterBreaker(Control b)
        {
            // Registering the same control twice is ignored, so its handlers are attached only
            // once.
            if (_breakers.Contains(b)) return;

            _breakers.Add(b);
            b.GotFocus += b_GotFocus;
            b.LostFocus += b_LostFocus;
            b.Disposed += b_Disposed;
        }

        /// <summary>
        /// Removes a breaker control from the list of breakers
        /// </summary>
        /// <param name="b">The breaker to remove</param>
        public static void UnregisterBreaker(Control b)
        {
            if (!_breakers.Contains(b)) return;

            _breakers.Remove(b);
            b.Disposed -= b_Disposed;
            b.GotFocus -= b_GotFocus;
            b.LostFocus -= b_LostFocus;
        }

        /// <summary>
        /// This gives the focus back to the last control focused by mouse movement, if it is still visible
        /// </summary>
        public static void RestoreFocus()
        {
            if (_lastfocused != null && _lastfocused.Visible)
            {
                // The control is only focused again when it is visible.
                _lastfocused.Focus();
            }
        }

        #region Own Event Handlers
        /// <summary>
        /// This removes the breaker from the list when disposed
        /// </summary>
        /// <param name="sender">The control which was disposed</param>
        /// <param name="e">Event arguments</param>
        private static void b_Disposed(object sender, System.EventArgs e)
        {
            // GotFocus and LostFocus are left attached here; only the set entry is removed.
            _breakers.Remove(sender as Control);
        }

        /// <summary>
        /// Enables focus change again if the breaker loses focus completely
        /// </summary>
        /// <param name="sender">The breaker control</param>
        /// <param name="e">Event arguments</param>
        private static void b_LostFocus(object sender, System.EventArgs e)
        {
            // Focus changes are blocked while any breaker holds focus; the counter must balance
            // with b_GotFocus.
            _focuschangecounter--;
        }

        /// <summary>
        /// Disable focus change when the breaker gets the focus
        /// </summary>
        /// <param name="sender">The breaker itself</param>
        /// <param name="e">EventArguments</param>
        private static void b_GotFocus(object sender, System.EventArgs e)
        {
            _focuschangecounter++;
        }

        /// <summary>
        /// Registers a control to work with the hoverfocus helper
        /// When mouse enters on the target control, the parameter control will receive focus
        /// Should there be a different control to focus, you can pass it as an argument to tofocus
        /// </summary>
        /// <param name="c">The control to install the handlers on</param>
        /// <param name="tofocus">If you want a different control to receive the Focus parameter that is an alternate visible control you can use this option</param>
        public static void RegisterControl(Control c, Control tofocus = null)
        {
            if (tofocus == null) tofocus = c;
            // Registering again only changes the focus target and does not add a second set of
            // handlers.
            if (_controls.ContainsKey(c))
            {
                _controls[c] = tofocus;
                return;
            }
            _controls.Add(c, tofocus);
            c.MouseEnter += c_MouseEnter;
            c.Disposed += c_Disposed;

            // Editing a grid cell moves focus into an editing control, so the counter keeps hover
            // from taking focus away while the edit is open.
            if (c is DataGridView)
            {
                var dgv = c as DataGridView;
                dgv.CellBeginEdit += d_CellBeginEdit;
                dgv.CellEndEdit += d_CellEndEdit;
                _datagridviews.Add(dgv);
            }

        }

        /// <summary>
        /// This will enable the hover focus when this control closes
        /// </summary>
        /// <param name="sender">The datagridview</param>
        /// <param name="e">EventArgs</param>
        private static void d_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // This pairs with d_CellBeginEdit, so that hover focus resumes once the edit has
            // ended.
            _focuschangecounter--;
        }

        /// <summary>
        /// This will disable the hover focus when this control becomes a cell editor
        /// </summary>
        /// <param name="sender">The datagridview</param>
        /// <param name="e">EventArgs</param>
        private static void d_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            _focuschangecounter++;
        }

        /// <summary>
        /// This removes a control from the hoverfocus list
        /// </summary>
        /// <param name="c">The control to remove</param>
        public static void UnregisterControl(Control c)
        {
            if (!_controls.ContainsKey(c)) return;

            _controls.Remove(c);
            c.Disposed -= c_Disposed;
            c.MouseEnter -= c_MouseEnter;
            // The control stays in _datagridviews after it is unregistered; only its handlers are
            // removed.
            if (_datagridviews.Contains(c))
            {
                (c as DataGridView).CellEndEdit -= d_CellEndEdit;
                (c as DataGridView).CellBeginEdit -= d_CellBeginEdit;
            }

        }

        /// <summary>
        /// This removes a control from the hover focus list when the control disposes
        /// </summary>
        /// <param name="sender">The control which was disposed</param>
        /// <param name="e">Event arguments</param>
        private static void c_Disposed(object sender, System.EventArgs e)
        {

            _controls.Remove(sender as Control);
            if (_datagridviews.Contains(sender))
            {
                _datagridviews.Remove(sender as DataGridView);
            }
        }

        /// <summary>
        /// When mouse enters on a control in hover focus mode it will focus. Hence the name.
        /// </summary>
        /// <param name="sender">The control that receives focus</param>
        /// <param name="e">EventArguments</param>
        private static void c_MouseEnter(object sender, System.EventArgs e)
        {
            // Any open edit or focused breaker stops hover from moving the focus.
            if (_focuschangecounter != 0) return;

            var c = sender as Control;

            var p = c.FindForm();
            var aform = Form.ActiveForm;

            // Focus only moves within the active form, so hovering over a control on an inactive
            // window does not take focus.
            if (p == aform)
            {
                // The stored target is focused in place of the control the mouse entered, and it
                // is remembered for RestoreFocus.
                _lastfocused = _controls[c];

                _controls[c].Focus();
            }
        }
        #endregion
    }
}
