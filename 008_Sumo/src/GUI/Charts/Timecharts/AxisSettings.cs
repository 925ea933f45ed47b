/*
 * Shows a small modal dialog that edits an AxisSettings object in place. GetSettings copies the
 * settings into the controls, shows the dialog, and on OK writes the edited values back; otherwise
 * it only sets Canceled. A ticked min or max box means a fixed bound, so each box is the inverse
 * of MinAuto or MaxAuto. Unit choice 0 is the system default and is stored as a marker string.
 */
using System;
using System.Drawing;

using System.Windows.Forms;
using Sumo.Support.Conversion;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Support.DataManipulation;
using Sumo.Support;

namespace Sumo.GUI.Charts.Timecharts
{
    /// <summary>
    /// This form takes a string and a axis settings class as input. If the user changes the
    /// settings, it adjusts the settings class accordingly.
    /// </summary>
    public partial class AxisSettingsForm : Form
    {
      public AxisSettingsForm()
      {
         InitializeComponent();
         Icon = Support.DataManipulation.ImageCache.Icon;
         // NumericUpDown rejects a Value outside Minimum..Maximum (0..100 by default), so both
         // bounds are widened before GetSettings assigns arbitrary axis limits.
         nud_min.Maximum = nud_max.Maximum = decimal.MaxValue;
         nud_min.Minimum = nud_max.Minimum = decimal.MinValue;
      }
      private void AxisSettingsForm_Load(object sender, EventArgs e)
      {
         // Load runs before the form appears, so the dialog opens centred horizontally on the
         // mouse with its bottom edge at the cursor.
         Location = new System.Drawing.Point(Cursor.Position.X - Width / 2, Cursor.Position.Y - Height);
      }

      /// <summary>
      /// Shows a dialog box asking for the settings and modifies the settings class accordingly.
      /// </summary>
      /// <param name="text">The text to show in the title bar</param>
      /// <param name="settings">The settings to read and adjust.</param>
      public static void GetSettings(string text, AxisSettings settings)
      {
         var asf = new AxisSettingsForm();
         asf.Text = LanguageSupport.Instance().Translate(text);
         asf.cb_min.Checked = !settings.MinAuto;
         asf.nud_min.Value = (decimal)settings.MinValue;
         asf.cb_max.Checked = !settings.MaxAuto;
         asf.nud_max.Value = (decimal)settings.MaxValue;
         // Assigning Checked raises CheckedChanged only when the value changes, so an unticked box
         // would leave its field enabled without this explicit sync.
         asf.nud_min.Enabled = asf.cb_min.Checked;
         asf.nud_max.Enabled = asf.cb_max.Checked;
         asf.lb_splits.Text = LanguageSupport.Instance().Translate("@TR_AXISSETTINGS_SPLITS");
         asf.lb_unit.Text = LanguageSupport.Instance().Translate("@TR_AXISSETTINGS_UNIT");
         asf.cb_min.Text = LanguageSupport.Instance().Translate("@TR_AXISSETTINGS_MIN");
         asf.cb_max.Text = LanguageSupport.Instance().Translate("@TR_AXISSETTINGS_MAX");
         asf.nud_splits.Value = (decimal)settings.Splits;
         // With no unit the combo stays empty (SelectedIndex -1), so on OK CurrentUnit becomes the
         // text of that empty list.
         if (settings.InCodeUnit == "")
         {
            asf.lb_unit.Hide();
            asf.cb_unit.Hide();
         }
         else
         {
            var conversions = UnitConverter.MasterInstance.GetAvailableConversions(settings.InCodeUnit);
            // Entry 0 is the system default and is selected unless a conversion matches, so
            // conversions[i] sits at index i + 1; a match at conversions[2] selects index 3.
            asf.cb_unit.Items.Add(LanguageSupport.Instance().Translate("@TR_UNITCONVERSION_SYSTEMDEFAULT"));
            asf.cb_unit.SelectedIndex = 0;
            for (int i = 0; i < conversions.Count; i++)
            {
               asf.cb_unit.Items.Add(conversions[i]);
               if (conversions[i] == settings.CurrentUnit)
                  asf.cb_unit.SelectedIndex = i + 1;
            }
         }
         // Only bt_ok carries DialogResult.OK; closing the window any other way counts as cancel.
         if (asf.ShowDialog() == DialogResult.OK)
         {
            settings.Canceled = false;
            settings.MinAuto = !asf.cb_min.Checked;
            settings.MaxAuto = !asf.cb_max.Checked;
            // The numbers are copied even when a bound is left automatic, so the last typed limit
            // is kept.
            settings.MinValue = (double)asf.nud_min.Value;
            settings.MaxValue = (double)asf.nud_max.Value;
            settings.CurrentUnit = asf.cb_unit.SelectedIndex == 0 ? "!!SystemDefault!!" : asf.cb_unit.Text;
            settings.Splits = (int)asf.nud_splits.Value;
         }
         else
            settings.Canceled = true;
      }

      #region Event managers
      private void cb_min_CheckedChanged(object sender, EventArgs e)
      {
         nud_min.Enabled = cb_min.Checked;
      }

      private void cb_max_CheckedChanged(object sender, EventArgs e)
      {
         nud_max.Enabled = cb_max.Checked;
      }
      #endregion
   }

   /// <summary>
   /// Plain data carrier for the dialog; the dialog never reads or writes Decimals.
   /// </summary>
   public class AxisSettings
   {
      public bool MinAuto, MaxAuto;
      public double MinValue, MaxValue;
      public bool Canceled;
      public int Decimals;
      public string InCodeUnit = "", CurrentUnit = "";
      public int Splits;
   }
}
