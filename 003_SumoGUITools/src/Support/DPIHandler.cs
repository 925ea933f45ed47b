/*
 * Watches one form and raises DPIChanged when the form's pixels-per-point ratio changes, which
 * happens when it is moved to a screen with a different DPI. The ratio is checked after Move and
 * ResizeEnd, but only while the form lies wholly inside one screen. Handlers get a Graphics object
 * that is disposed as soon as Invoke returns, so they must not keep it. TriggerEvents forces a
 * recompute and notification.
 */
using AlriBex.Support;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SumoGUITools.Support
{
    public class DPIHandler
    {
        public Form Owner { get; set; }
        public float DPIRatio { get; set; }

        private float GetDPIRatio()
        {
            using (Graphics gr = Owner.CreateGraphics())
            {
                // Line height in pixels per point of size grows with the Graphics DPI, so a move
                // from 96 to 144 DPI multiplies the ratio by 1.5.
                return GUIUtility.DefaultFont.GetHeight(gr) / GUIUtility.DefaultFont.Size;
            }
        }

        public Event<DPIChangedEventArgs> DPIChanged = new Event<DPIChangedEventArgs>(true);


        public DPIHandler(Form f)
        {
            DPIRatio = 1.0f;
            Owner = f;
            Owner.Move += Owner_Move;
            Owner.ResizeEnd += Owner_Move;
            DPIRatio = GetDPIRatio();
        }

        private void Owner_Move(object sender, EventArgs e)
        {
            if (!CanPerformScaling()) return;
            float newRatio = GetDPIRatio();
            // The 0.01 tolerance keeps float noise from raising the event on every move.
            if (Math.Abs(newRatio - DPIRatio) > 0.01)
            {
                DPIRatio = newRatio;
                using (Graphics gr = Owner.CreateGraphics())
                {
                    DPIChanged.Invoke(this, new DPIChangedEventArgs(DPIRatio, gr));
                }
            }
        }

        private bool CanPerformScaling()
        {
            // Screen.FromControl picks the screen holding most of the form; while the form
            // straddles screens, no rescaling happens.
            if (Screen.FromControl(Owner).Bounds.Contains(Owner.Bounds))
            {
                return true;
            }
            return false;
        }

        public void TriggerEvents()
        {
            // Raises the event even when the ratio has not changed, for example to lay out a form
            // for the first time.
            DPIRatio = GetDPIRatio();
            using (Graphics gr = Owner.CreateGraphics())
            {
                DPIChanged.Invoke(this, new DPIChangedEventArgs(DPIRatio, gr));
            }
        }
    }

    public class DPIChangedEventArgs : EventArgs
    {
        public DPIChangedEventArgs(float newdpiratio, Graphics gr)
        {
            NewDPIRatio = newdpiratio;
            Graphics = gr;
        }

        public Graphics Graphics { get; private set; }

        public float NewDPIRatio { get; private set; }
    }
}
