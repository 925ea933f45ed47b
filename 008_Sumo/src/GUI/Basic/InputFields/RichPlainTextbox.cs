/*
 * A RichTextBox that passes a stored richness flag, true by default, to
 * NativeMethods.SetTextRichness when its window handle is created, so SetRichness only affects
 * handles created afterwards.
 */
#region Using Directives
using System;
using System.Windows.Forms;
using AlriBex.Support;
#endregion
namespace Sumo.GUI.Basic.InputFields
{
    internal class RichPlainTextbox : RichTextBox
    {
        private bool _richness = true;

        public RichPlainTextbox()
        {
            _richness = true;
        }
        public void SetRichness(bool richness)
        {
            _richness = richness;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            NativeMethods.SetTextRichness(Handle, _richness);
            base.OnHandleCreated(e);
        }
    }
}
