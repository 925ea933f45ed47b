/*
 * Shows the license text in a read-only rich text box and paints the page title, the instructions
 * and an accept message whose surrounding box is registered as the NEXT button. Init records the
 * form and state, sets the next page and config, and builds the text box only when a form is
 * given. Paint uses the form stored by Init, so Init has to run first.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace Install.Pages
{
  class EULAPage : IPage
  {
    public static IPage Instance = new EULAPage(); 

    private StateInfo _info;
    private Form1 _form;
    private RichTextBox rtb = new RichTextBox();

    public void Init(Form1 form, StateInfo info, string config)
    {
      _form = form;
      _info = info;
      _info.TimedRefreshes = false;
      _info.NextState = InstallTypePage.Instance;
      // Config is "ok" unless a non-blank config string is passed, which then replaces it.
      _info.Config = "ok";
      if (!string.IsNullOrWhiteSpace(config))
      {
        _info.Config = config;
      }

      // With no form, only the state is set up and no text box is created.
      if (form == null)
      {
        return;
      }

      rtb.Font = Utility.GetFont(_form, 3.0F);
      rtb.ReadOnly = true;
      rtb.BorderStyle = BorderStyle.Fixed3D;
      rtb.BackColor = SumoSettings.CommonColors.Col_Back;
      rtb.LinkClicked += Rtb_LinkClicked;
      rtb.Rtf = Language.EULA[Language.CurrentIndex];
      form.Controls.Add(rtb);
      // 13% left margin plus 74% width ends at 87%, leaving equal margins on both sides; 20% top
      // plus 52% height ends at 72% of the client height.
      rtb.Left = (int)(_form.ClientRectangle.Width * 0.13F);
      rtb.Top = (int)(_form.ClientRectangle.Height * 0.20F);
      rtb.Width = (int)(_form.ClientRectangle.Width * 0.74F);
      rtb.Height = (int)(_form.ClientRectangle.Height * 0.52F);
    }

    private void Rtb_LinkClicked(object sender, LinkClickedEventArgs e)
    {
      Process.Start(e.LinkText);
    }

    public void Paint(Graphics gr, List<RegisteredButton> buttons)
    {
      using (Font titleFont = Utility.GetFont(_form, 4.0F))
      {
        using (Font stuffFont = Utility.GetFont(_form, 3.5F))
        {
          using (StringFormat sf = new StringFormat())
          {
            sf.Alignment = StringAlignment.Near;
            sf.LineAlignment = StringAlignment.Near;

            RectangleF r = new RectangleF(_form.ClientRectangle.Width * 0.13F, _form.ClientRectangle.Height * 0.05F, _form.ClientRectangle.Width, _form.ClientRectangle.Height);
            gr.DrawString(Language.Entry("LICENSE_TITLE"), titleFont, Utility.TextBrush, r, sf);
            r = new RectangleF(_form.ClientRectangle.Width * 0.15F, _form.ClientRectangle.Height * 0.12F, _form.ClientRectangle.Width, _form.ClientRectangle.Height);
            gr.DrawString(Language.Entry("LICENSE_REVIEW"), stuffFont, Utility.TextBrush, r, sf);

            _form.DrawControlButtons(gr, ButtonState.Enabled, ButtonState.Disabled);
          }
        }
      }

      using (Font stuffFont = Utility.GetFont(_form, 3.5F))
      {
        float baseHeight = _form.ClientRectangle.Height * 0.9F;
        string msg = Language.Entry("LICENSE_ACCEPT");
        SizeF sz = gr.MeasureString(msg, stuffFont);

        float left = _form.ClientRectangle.Width * 0.05F;
        // For text 20 units high the border is 2, so the button box starts 2 up and 2 left of the
        // text and is 4 larger in each dimension.
        float border = sz.Height * 0.1F;

        gr.DrawString(msg, stuffFont, Utility.TextBrush, left, baseHeight);
        RegisteredButton regen = new RegisteredButton("NEXT", left - border, baseHeight - border, sz.Width + 2 * border, sz.Height + 2 * border, false);
        // A new button is added on every Paint call into the caller's list.
        buttons.Add(regen);
      }
    }

    public void ButtonPress(RegisteredButton button)
    {

    }
  }
}
