/*
 * Shows a tabbed settings dialog that loads values from the GSE.Settings INI store, the unit
 * converter, the model palette and PipeColorPalette into its controls, then writes the edited
 * values back when OK is pressed. PrepareWidthData must run before the dialog is shown; on its
 * first call it runs LanguageSetup, which registers the controls for translation and fills the
 * translated combo items. Choosing a language applies it to the whole UI at once, so Cancel, or
 * closing without OK, switches back to the language recorded in _originallang. bt_ok_Click writes
 * into GSE.Settings.INI.Values, calls PipeColorPalette.Initialize, saves the INI file and sets
 * DialogResult to OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Sumo.Logic.Models;
using Sumo.Support.Conversion;
using Sumo.Logic.Plants;

using AlriBex;
using AlriBex.Support;

using SumoGUITools.Controls;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Main
{
	internal class SettingsForm : Form
	{
		/// <summary>
		/// Indexed by cb_zoom.SelectedIndex in bt_ok_Click, so its order must match the items built
		/// in lang_LanguageChanged: index 1 stores "Mouse".
		/// </summary>
		static string[] _zoomstyles = new string[] { "TopLeft", "Mouse" };
		/// <summary>
		/// Same order as cb_astype's items and as the switch in PrepareWidthData: index 1 is
		/// "email", index 2 is "debug".
		/// </summary>
		static string[] _astypes    = new string[] { "normal", "email", "debug" };

		/// <summary>
		/// Makes LanguageSetup run only once, so repeated PrepareWidthData calls do not register
		/// the handler and the controls with LanguageSupport again.
		/// </summary>
		bool _langdone;
		/// <summary>
		/// The language in effect when PrepareWidthData last ran; Cancel and FormClosing restore it
		/// if the user switched languages.
		/// </summary>
		string _originallang = "";

		private System.ComponentModel.IContainer components;

		public SettingsForm()
		{
			InitializeComponent();
			this.Icon = ImageCache.Icon;
			// Closing without OK (e.g. the title-bar button) undoes the live language switch too.
			this.FormClosing += (sender, args) =>
			{
				if (DialogResult != System.Windows.Forms.DialogResult.OK && _originallang != LanguageSupport.Instance().CurrentLanguage)
					LanguageSupport.Instance().ChangeLanguage(_originallang);
			};
			// NumericUpDown's default Maximum is 100 and assigning a larger Value throws, so these
			// limits are raised before PrepareWidthData loads INI values such as an interval or an
			// iteration count.
			nud_asinterval.Maximum = decimal.MaxValue;
			nud_opt_maxiter.Maximum = decimal.MaxValue;
			nud_assaves.Maximum = decimal.MaxValue;
			nud_spamaxx.Maximum = decimal.MaxValue;
		}

		private void LanguageSetup()
		{
			var lang = LanguageSupport.Instance();
			// Registered permanently, so every later language change rebuilds the translated combo
			// items through lang_LanguageChanged.
			lang.LanguageChanged.RegisterPermanent(lang_LanguageChanged);
			lang.AddControl(this, LanguageSupport.ControlText, "@TR_SETTINGS_TITLE");
			lang.AddControl(tp_general, LanguageSupport.ControlText, "@TR_SETTINGS_GENERAL");
			lang.AddControl(tp_layout, LanguageSupport.ControlText, "@TR_SETTINGS_LAYOUT");
			lang.AddControl(tp_processcode, LanguageSupport.ControlText, "@TR_SETTINGS_PROCESSCODE");
			lang.AddControl(tp_autosave, LanguageSupport.ControlText, "@TR_SETTINGS_AUTOSAVE");
			lang.AddControl(tp_advanced, LanguageSupport.ControlText, "@TR_SETTINGS_ADVANCED");
			lang.AddControl(tp_pipes, LanguageSupport.ControlText, "@TR_SETTINGS_PIPES");
			lang.AddControl(lb_language, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_LANGUAGE");
			lang.AddControl(lb_unitsystem, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_DEFAULT_UNITSYSTEM");
			lang.AddControl(lb_newproject, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_NEWPROJECT");
			lang.AddControl(lb_recentprojectnum, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_RECENTPROJECTS");
			lang.AddControl(lb_variableId, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_VARIABLEID");
			lang.AddControl(lb_lvertical, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_VERTICALSPLITTER");
			lang.AddControl(lb_lhorizontal, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_HORIZONTALSPLITTER");
			lang.AddControl(lb_zoom, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_ZOOMSTYLE");
			lang.AddControl(lb_procunitnames, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_PROCUNITNAMES");
			lang.AddControl(lb_pipenames, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_PIPENAMES");
			lang.AddControl(cb_confManualPU, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_MANUALPU");
			lang.AddControl(lb_model, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_DEFAULT_MODEL");
			lang.AddControl(lb_autosave, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_AUTOSAVE");
			lang.AddControl(lb_asfolder, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_AUTOSAVE_FOLDER");
			lang.AddControl(lb_asinterval, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_AUTOSAVE_INTERVAL");
			lang.AddControl(lb_assaves, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_AUTOSAVE_COUNT");
			lang.AddControl(lb_astype, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_AUTOSAVE_TYPE");
			lang.AddControl(lb_names, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_ADVANCED_NAMES");
			lang.AddControl(lb_opt_maxiter, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_ADVANCED_OPT_MAXITER");
			lang.AddControl(lb_opt_relxtol, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_ADVANCED_OPT_RELXTOL");
			lang.AddControl(lb_spamaxx, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_ADVANCED_SPA_MAXX");
			lang.AddControl(lb_minValue, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_PIPES_MIN");
			lang.AddControl(lb_maxValue, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_PIPES_MAX");
			lang.AddControl(lb_defaultColor, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_PIPES_DEFAULT");
			lang.AddControl(lb_scale, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_PIPES_SCALE");
			lang.AddControl(lb_var, LanguageSupport.ControlText, "@TR_SETTINGS_LABEL_PIPES_VARIABLE");
			lang.AddControl(bt_ok, LanguageSupport.ControlText, "@TR_GUI_GENERALBUTTON_OK");
			lang.AddControl(bt_cancel, LanguageSupport.ControlText, "@TR_GUI_GENERALBUTTON_CANCEL");
			// Called directly once so the combos get translated items right away instead of
			// keeping the English designer items.
			lang_LanguageChanged(this, EventArgs.Empty);

			_langdone = true;
		}

		/// <summary>
		/// For each combo, saves SelectedIndex, clears the items, re-adds the translated items in a
		/// fixed order and restores the index. PrepareWidthData and bt_ok_Click map INI values to
		/// these positions, so the order must not change. An index of -1 stays -1. cb_language and
		/// cb_names are not rebuilt here.
		/// </summary>
		void lang_LanguageChanged(object sender, EventArgs e)
		{
			int si = cb_newproject.SelectedIndex;
			cb_newproject.Items.Clear();
			cb_newproject.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_NEWPROJECT_NEW"));
			cb_newproject.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_NEWPROJECT_OLD"));
			cb_newproject.SelectedIndex = si;


			//Language has no entry.

			si = cb_zoom.SelectedIndex;
			cb_zoom.Items.Clear();
			cb_zoom.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_ZOOMSTYLE_TOPLEFT"));
			cb_zoom.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_ZOOMSTYLE_MOUSE"));
			cb_zoom.SelectedIndex = si;

			si = cb_procunitnames.SelectedIndex;
			cb_procunitnames.Items.Clear();
			cb_procunitnames.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_PROCUNITNAMES_SHOWNAME"));
			cb_procunitnames.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_PROCUNITNAMES_HIDENAME"));
			cb_procunitnames.SelectedIndex = si;

			si = cb_pipenames.SelectedIndex;
			cb_pipenames.Items.Clear();
			cb_pipenames.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_PIPENAMES_SHOWNAME"));
			cb_pipenames.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_PIPENAMES_HIDENAME"));
			cb_pipenames.SelectedIndex = si;

			si = cb_autosave.SelectedIndex;
			cb_autosave.Items.Clear();
			cb_autosave.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_AUTOSAVE_ON"));
			cb_autosave.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_AUTOSAVE_OFF"));
			cb_autosave.SelectedIndex = si;

			si = cb_astype.SelectedIndex;
			cb_astype.Items.Clear();
			cb_astype.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_AUTOSAVE_TYPE_NORMAL"));
			cb_astype.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_AUTOSAVE_TYPE_EMAIL"));
			cb_astype.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_AUTOSAVE_TYPE_DEBUG"));
			cb_astype.SelectedIndex = si;

			si = cb_variableId.SelectedIndex;
			cb_variableId.Items.Clear();
			cb_variableId.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_VARIABLEID_NAME"));
			cb_variableId.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_VARIABLEID_SYMBOL"));
			cb_variableId.SelectedIndex = si;

			// cb_scale and cb_variableId have no designer items, so they only get items here.
			// PrepareWidthData therefore has to run LanguageSetup before it sets their
			// SelectedIndex.
			si = cb_scale.SelectedIndex;
			cb_scale.Items.Clear();
			cb_scale.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_PIPES_SCALE_LIN"));
			cb_scale.Items.Add(LanguageSupport.Instance().Translate("@TR_SETTINGS_LABEL_PIPES_SCALE_LOG"));
			cb_scale.SelectedIndex = si;
		}

		/// <summary>
		/// Fills every control from current settings and must be called before the dialog is shown.
		/// The table supplies the current project's splitter positions, which are shown for
		/// reference next to the saved defaults.
		/// </summary>
		public void PrepareWidthData(WorkingTable table)
		{
			// Runs before any SelectedIndex is assigned, because some combos have no items until
			// LanguageSetup fills them.
			if (!_langdone)
				LanguageSetup();

			if (Top < 0) Top = 0;	//ugly hack

			// Splitter positions are stored as fractions and shown as whole percentages, e.g. 0.25
			// becomes "25%".
			lb_currenthorizontal.Text = (table.Project.HorizontalSplitterPercentagle*100f).ToString("0.")+"%";
			lb_currentvertical.Text = (table.Project.VerticalSplitterPercentagle*100f).ToString("0.")+"%";
			// The INI stores a fraction and the trackbar works in 0..100, e.g. 0.3 becomes 30.
			sl_lhorizontal.Value = (int)(GSE.Settings.INI.GetFloat("Default_HSplitter", 0)*100f);
			// Setting the text fires tb_lhorizontal_TextChanged, which validates it and sets the
			// slider to the same value.
			tb_lhorizontal.Text = sl_lhorizontal.Value.ToString();
			sl_lvertical.Value = (int)(GSE.Settings.INI.GetFloat("Default_VSplitter",0)*100f);
			tb_lvertical.Text = sl_lvertical.Value.ToString();
			cb_zoom.SelectedIndex = (int)SumoSettings.GUISettings.ZoomType;
			// Index 0 means "show", so true selects 0 and false selects 1.
			cb_pipenames.SelectedIndex = (GSE.Settings.INI.GetBoolean("Default_ShowPipeNames", false)) ? 0 : 1;
			cb_procunitnames.SelectedIndex = (GSE.Settings.INI.GetBoolean("Default_ShowUnitNames", false)) ? 0 : 1;
			// Index 0 means "new window", so a stored false selects index 1.
			cb_newproject.SelectedIndex = !GSE.Settings.INI.GetBoolean("OpenProjectInNewWindow", false) ? 1 : 0;
			// Index 1 is "Core", so true selects 1.
			cb_names.SelectedIndex = (GSE.Settings.INI.GetBoolean("Default_Advanced_ShowCoreNames", false)) ? 1 : 0;
			// Relies on the enum's values matching the item order; bt_ok_Click casts the index
			// back to the enum.
			cb_variableId.SelectedIndex = (int)SumoSettings.GUISettings.VariableIdentifier;

			string s;
			int j, i;

			i = 0;
			cb_language.Items.Clear();
			j = 0;
			// Finds the position of the current language; if it is not listed, i stays 0 and the
			// first language is selected.
			foreach (string La in LanguageSupport.Instance().GetLanguages())
			{
				if (La == LanguageSupport.Instance().CurrentLanguage) i = j;
				cb_language.Items.Add(La);
				j++;
			}
			// Recorded before SelectedIndex is set, because that assignment fires
			// cb_language_SelectedIndexChanged and calls ChangeLanguage.
			_originallang = LanguageSupport.Instance().CurrentLanguage;
			cb_language.SelectedIndex = i;

			cb_model.Items.Clear();
			var models = ModelPalette.Instance().GetModelNames();
			models.Sort();
			i = 0;
			// The default model is lowercased and compared with the sorted names exactly, so a
			// match needs the palette name to equal that lowercase string.
			s = GSE.Settings.GetDefaultModel().ToLowerInvariant();

			// A blank item at index 0 shifts every model down by one: the model at sorted position
			// 2 becomes item 3. When nothing matches, i stays 0 and the blank item is selected.
			cb_model.Items.Add("");

			for (j = 0; j < models.Count; j++)
			{
				cb_model.Items.Add(ModelPalette.Instance().GetModel(models[j]).Name);
				if (s == models[j])
					i = j + 1;
			}
			cb_model.SelectedIndex = i;

			cb_unitsystem.Items.Clear();
			s = UnitConverter.MasterInstance.CurrentUnitSystem;
			j = 0;
			// Starts at -1 so no item is selected if the current unit system is not in the list;
			// cb_unitsystem.Text is then empty when bt_ok_Click stores it.
			i = -1;
			foreach (string US in UnitConverter.MasterInstance.UnitSystems)
			{
				cb_unitsystem.Items.Add(US);
				if (US == s) i = j;
				j++;
			}
			cb_unitsystem.SelectedIndex = i;

			cb_autosave.SelectedIndex = (GSE.Settings.INI.GetBoolean("AutoSave_On", false)) ? 0 : 1;
			// Stored in milliseconds and shown in seconds, e.g. 30000 becomes 30; bt_ok_Click
			// multiplies by 1000 again.
			nud_asinterval.Value = ((decimal)GSE.Settings.INI.GetInteger("AutoSave_Interval", 0)) / 1000;
			nud_assaves.Value = GSE.Settings.INI.GetInteger("AutoSave_Count", 0);
			tb_asfolder.Text = GSE.Settings.INI.GetString("AutoSave_Directory", "");
			// A missing or unknown type selects "normal".
			switch (GSE.Settings.INI.GetString("AutoSave_Type", ""))
			{
				case "email": cb_astype.SelectedIndex = 1; break;
				case "debug": cb_astype.SelectedIndex = 2; break;
				default:      cb_astype.SelectedIndex = 0; break;
			}
			nud_recentprojectnum.Value = GSE.Settings.INI.GetInteger("RecentProjects_Max", 0);
			cb_confManualPU.Checked = GSE.Settings.INI.GetBoolean("Configure_ShowManualOptions", false);
			nud_opt_maxiter.Value = GSE.Settings.INI.GetInteger("NelderMead_MaxIter", 0);
			// The stored double is truncated to an integer; 20000 is used when the key is absent.
			nud_spamaxx.Value = (int)GSE.Settings.INI.GetDouble("SPAMaxX", 20000);

			// Shown as text formatted by SumoConverter; tb_opt_relxtol_TextChanged colours it red
			// when it does not parse.
			tb_opt_relxtol.Text = AlriBex.Support.SumoConverter.ToString(GSE.Settings.INI.GetDouble("NelderMead_RelXTol", 0));

			// Scale and variable are read from PipeColorPalette rather than the INI; bt_ok_Click
			// writes them back under the PipeColor_ keys.
			cb_scale.SelectedIndex = (PipeColorPalette.LogScale ? 1 : 0);
			tb_var.Text = PipeColorPalette.PipeVar;


			// The range is widened to the full decimal range before Value is assigned, so negative
			// or large stored limits fit.
			nud_minValue.Minimum = decimal.MinValue;
			nud_minValue.Maximum = decimal.MaxValue;
			nud_minValue.Value = (decimal)GSE.Settings.INI.GetDouble("PipeColor_MinValue", 1.0);

			nud_maxValue.Minimum = decimal.MinValue;
			nud_maxValue.Maximum = decimal.MaxValue;
			nud_maxValue.Value = (decimal)GSE.Settings.INI.GetDouble("PipeColor_MaxValue", 10000.0);

			// The three panels hold the chosen colours in BackColor; pn_minValue_Click edits them
			// and bt_ok_Click reads them.
			pn_minValue.BackColor = PipeColorPalette.MinColor;
			pn_maxValue.BackColor = PipeColorPalette.MaxColor;
			pn_defaultColor.BackColor = PipeColorPalette.DefaultColor;
		}


		/// <summary>checks an input box if it only contains an numbers between 0 and 100 (inclusive) and turns it red when not</summary>
		/// <param name="tb">The textbox to check</param>
		/// <param name="num">The converted interger</param>
		/// <returns>"true" when the content in the input box is an index between 0 and 100, otherwise "false"</returns>
		public bool CheckForValidInteger(TextBox tb, out int num)
		{
			// Convert.ToInt32 throws for empty, non-numeric or oversized text, which the catch
			// turns into red and 0. For example, "42" gives white, true and 42, while "150" gives
			// red and false.
			try
			{
				num = Convert.ToInt32(tb.Text);
				if (num < 0 || num > 100)
				{
					tb.BackColor = System.Drawing.Color.Red;
					return false;
				}
				else
				{
					tb.BackColor = System.Drawing.Color.White;
					return true;
				}
			}
			catch (Exception)
			{
				tb.BackColor = System.Drawing.Color.Red;
				num = 0;
				return false;
			}
		}

		/// <summary>
		/// The slider always lies in 0..100, so its value is valid and any red marking is cleared.
		/// Setting the text fires tb_lvertical_TextChanged, which assigns the same value back.
		/// </summary>
		private void sl_lvertical_Scroll(object sender, EventArgs e)
		{
			tb_lvertical.Text = sl_lvertical.Value.ToString();
			tb_lvertical.BackColor = System.Drawing.Color.White;
		}

		private void sl_lhorizontal_Scroll(object sender, EventArgs e)
		{
			tb_lhorizontal.Text = sl_lhorizontal.Value.ToString();
			tb_lhorizontal.BackColor = System.Drawing.Color.White;
		}

		/// <summary>
		/// Only valid text moves the slider; invalid text leaves it at the last valid value, and
		/// that value is what bt_ok_Click saves.
		/// </summary>
		private void tb_lvertical_TextChanged(object sender, EventArgs e)
		{
			int num;
			if (CheckForValidInteger(tb_lvertical, out num))
			{
				sl_lvertical.Value = num;
			}
		}

		private void tb_lhorizontal_TextChanged(object sender, EventArgs e)
		{
			int num;
			if (CheckForValidInteger(tb_lhorizontal, out num))
			{
				sl_lhorizontal.Value = num;
			}
		}

		/// <summary>
		/// The guard skips -1, which occurs when PrepareWidthData clears the items. The change is
		/// global and immediate and triggers lang_LanguageChanged.
		/// </summary>
		private void cb_language_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (cb_language.SelectedIndex >= 0)
				LanguageSupport.Instance().ChangeLanguage(cb_language.Items[cb_language.SelectedIndex].ToString());
		}

		/// <summary>
		/// Setting DialogResult closes the modal dialog. The FormClosing handler then finds the
		/// language already restored and does nothing more.
		/// </summary>
		private void bt_cancel_Click(object sender, EventArgs e)
		{
			if (_originallang != LanguageSupport.Instance().CurrentLanguage)
				LanguageSupport.Instance().ChangeLanguage(_originallang);

			DialogResult = System.Windows.Forms.DialogResult.Cancel;
		}

		/// <summary>
		/// Writes every edited value into the in-memory INI values. The language has already been
		/// applied, so the current one is stored.
		/// </summary>
		private void bt_ok_Click(object sender, EventArgs e)
		{
			GSE.Settings.INI.Values["Default_Model"] = cb_model.Text;
			GSE.Settings.INI.Values["Default_Language"] = LanguageSupport.Instance().CurrentLanguage;
			GSE.Settings.INI.Values["Default_ShowUnitNames"] = (cb_procunitnames.SelectedIndex==0).ToString();
			GSE.Settings.INI.Values["Default_ShowPipeNames"] = (cb_pipenames.SelectedIndex==0).ToString();
			// Inverse of the load step: 35 on the slider is stored as 0.35.
			GSE.Settings.INI.Values["Default_VSplitter"] = SumoConverter.ToString(sl_lvertical.Value / 100d);
			GSE.Settings.INI.Values["Default_HSplitter"] = SumoConverter.ToString(sl_lhorizontal.Value / 100d);
			GSE.Settings.INI.Values["Default_UnitSystem"] = cb_unitsystem.Text;
			GSE.Settings.INI.Values["OpenProjectInNewWindow"] = (cb_newproject.SelectedIndex == 0).ToString();
			GSE.Settings.INI.Values["ZoomStyle"] = _zoomstyles[cb_zoom.SelectedIndex];
			GSE.Settings.INI.Values["AutoSave_On"] = (cb_autosave.SelectedIndex == 0).ToString();
			GSE.Settings.INI.Values["AutoSave_Type"] = _astypes[cb_astype.SelectedIndex];
			// Seconds back to milliseconds, truncated: 1.5 becomes 1500.
			GSE.Settings.INI.Values["AutoSave_Interval"] = ((int)(nud_asinterval.Value * 1000)).ToString();
			GSE.Settings.INI.Values["AutoSave_Directory"] = tb_asfolder.Text;
			GSE.Settings.INI.Values["AutoSave_Count"] = ((int)nud_assaves.Value).ToString();
			GSE.Settings.INI.Values["Default_Advanced_ShowCoreNames"] = (cb_names.SelectedIndex==1).ToString();
			GSE.Settings.INI.Values["RecentProjects_Max"] = ((int)nud_recentprojectnum.Value).ToString();
			// Stores the enum member's name, not the numeric index.
			GSE.Settings.INI.Values["VariableIdentifier"] = ((SumoSettings.VarIdentifier_e)cb_variableId.SelectedIndex).ToString();
			GSE.Settings.INI.Values["Configure_ShowManualOptions"] = cb_confManualPU.Checked.ToString();
			GSE.Settings.INI.Values["NelderMead_MaxIter"] = ((int)nud_opt_maxiter.Value).ToString();
			GSE.Settings.INI.Values["SPAMaxX"] = ((int)nud_spamaxx.Value).ToString();
			// The text is parsed and reformatted through SumoConverter, so the stored value uses
			// its number format.
			GSE.Settings.INI.Values["NelderMead_RelXTol"] = SumoConverter.ToString(SumoConverter.ToDouble(tb_opt_relxtol.Text, GSE.Settings.INI.GetDouble("NelderMead_RelXTol", 0.0001)));

			GSE.Settings.INI.Values["PipeColor_Variable"] = tb_var.Text;
			// Index 1 is logarithmic.
			GSE.Settings.INI.Values["PipeColor_Scale"] = (cb_scale.SelectedIndex == 1 ? "Log" : "Lin");
			// Colours are stored as text by DConv.ColorToHex4.
			GSE.Settings.INI.Values["PipeColor_MinColor"] = DConv.ColorToHex4(pn_minValue.BackColor);
			GSE.Settings.INI.Values["PipeColor_MaxColor"] = DConv.ColorToHex4(pn_maxValue.BackColor);
			GSE.Settings.INI.Values["PipeColor_DefaultColor"] = DConv.ColorToHex4(pn_defaultColor.BackColor);
			GSE.Settings.INI.Values["PipeColor_MinValue"] = SumoConverter.ToString((double)nud_minValue.Value);
			GSE.Settings.INI.Values["PipeColor_MaxValue"] = SumoConverter.ToString((double)nud_maxValue.Value);

			// Called only after all PipeColor_ keys have been set.
			PipeColorPalette.Initialize();

			// Saves to the file the INI was last loaded from. DialogResult is set last, so
			// FormClosing sees OK and keeps the new language.
			GSE.Settings.INI.SaveINI(GSE.Settings.INI.LastLoadedFile);
			DialogResult = System.Windows.Forms.DialogResult.OK;
		}

		/// <summary>
		/// Index 0 is "on"; with "off" the interval, count, folder and type controls are disabled.
		/// Because this also fires when PrepareWidthData sets the index, the controls start out
		/// matching the loaded setting.
		/// </summary>
		private void cb_autosave_SelectedIndexChanged(object sender, EventArgs e)
		{
			var en = cb_autosave.SelectedIndex == 0;
			nud_asinterval.Enabled = en;
			nud_assaves.Enabled = en;
			tb_asfolder.Enabled = en;
			cb_astype.Enabled = en;
		}

		private void tb_opt_relxtol_TextChanged(object sender, EventArgs e)
		{
			TextBox tb = (TextBox)sender;
			tb.BackColor = double.IsNaN(SumoConverter.ToDouble(tb.Text)) ? System.Drawing.Color.Red : System.Drawing.Color.White;
		}

		/// <summary>
		/// Shared by all three colour panels; the panel comes from sender. The AlriBex language
		/// is set so the colour dialog appears in the current language.
		/// </summary>
		private void pn_minValue_Click(object sender, EventArgs e)
		{
			Panel p = (Panel)sender;
			AlriBex.Language.SetLanguage(LanguageSupport.Instance().CurrentLanguage);
			SumoGUITools.Controls.ColorDialog cd = new SumoGUITools.Controls.ColorDialog();
			// The dialog opens on the panel's current colour; if it is cancelled, the panel keeps
			// that colour.
			cd.SelectedColor = p.BackColor;

			if (cd.ShowDialog() == DialogResult.OK)
				p.BackColor = cd.SelectedColor;
		}

		#region InitializeComponent
		/// <summary>
		/// Disposes the designer container when disposing is true, then the base form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds and lays out the tabs and controls. The designer item lists of the translated
		/// combos are replaced as soon as LanguageSetup runs.
		/// </summary>
		private void InitializeComponent()
		{
			this.tc = new System.Windows.Forms.TabControl();
			this.tp_general = new System.Windows.Forms.TabPage();
			this.cb_variableId = new System.Windows.Forms.ComboBox();
			this.nud_recentprojectnum = new System.Windows.Forms.NumericUpDown();
			this.cb_newproject = new System.Windows.Forms.ComboBox();
			this.cb_unitsystem = new System.Windows.Forms.ComboBox();
			this.cb_language = new System.Windows.Forms.ComboBox();
			this.lb_variableId = new System.Windows.Forms.Label();
			this.lb_recentprojectnum = new System.Windows.Forms.Label();
			this.lb_newproject = new System.Windows.Forms.Label();
			this.lb_unitsystem = new System.Windows.Forms.Label();
			this.lb_language = new System.Windows.Forms.Label();
			this.tp_layout = new System.Windows.Forms.TabPage();
			this.cb_confManualPU = new System.Windows.Forms.CheckBox();
			this.cb_pipenames = new System.Windows.Forms.ComboBox();
			this.cb_procunitnames = new System.Windows.Forms.ComboBox();
			this.cb_zoom = new System.Windows.Forms.ComboBox();
			this.tb_lhorizontal = new System.Windows.Forms.TextBox();
			this.sl_lhorizontal = new System.Windows.Forms.TrackBar();
			this.tb_lvertical = new System.Windows.Forms.TextBox();
			this.sl_lvertical = new System.Windows.Forms.TrackBar();
			this.lb_pipenames = new System.Windows.Forms.Label();
			this.lb_procunitnames = new System.Windows.Forms.Label();
			this.lb_zoom = new System.Windows.Forms.Label();
			this.lb_currenthorizontal = new System.Windows.Forms.Label();
			this.lb_lhorizontalperc = new System.Windows.Forms.Label();
			this.lb_currentvertical = new System.Windows.Forms.Label();
			this.lb_lhorizontal = new System.Windows.Forms.Label();
			this.lb_lvertical = new System.Windows.Forms.Label();
			this.lb_lverticalperc = new System.Windows.Forms.Label();
			this.tp_processcode = new System.Windows.Forms.TabPage();
			this.cb_model = new System.Windows.Forms.ComboBox();
			this.lb_model = new System.Windows.Forms.Label();
			this.tp_autosave = new System.Windows.Forms.TabPage();
			this.cb_astype = new System.Windows.Forms.ComboBox();
			this.tb_asfolder = new System.Windows.Forms.TextBox();
			this.nud_assaves = new System.Windows.Forms.NumericUpDown();
			this.nud_asinterval = new System.Windows.Forms.NumericUpDown();
			this.cb_autosave = new System.Windows.Forms.ComboBox();
			this.lb_astype = new System.Windows.Forms.Label();
			this.lb_asfolder = new System.Windows.Forms.Label();
			this.lb_assaves = new System.Windows.Forms.Label();
			this.lb_asinterval = new System.Windows.Forms.Label();
			this.lb_autosave = new System.Windows.Forms.Label();
			this.tp_advanced = new System.Windows.Forms.TabPage();
			this.nud_spamaxx = new System.Windows.Forms.NumericUpDown();
			this.tb_opt_relxtol = new System.Windows.Forms.TextBox();
			this.nud_opt_maxiter = new System.Windows.Forms.NumericUpDown();
			this.cb_names = new System.Windows.Forms.ComboBox();
			this.lb_spamaxx = new System.Windows.Forms.Label();
			this.lb_opt_maxiter = new System.Windows.Forms.Label();
			this.lb_opt_relxtol = new System.Windows.Forms.Label();
			this.lb_names = new System.Windows.Forms.Label();
			this.tp_pipes = new System.Windows.Forms.TabPage();
			this.pn_defaultColor = new System.Windows.Forms.Panel();
			this.pn_maxValue = new System.Windows.Forms.Panel();
			this.pn_minValue = new System.Windows.Forms.Panel();
			this.nud_maxValue = new System.Windows.Forms.NumericUpDown();
			this.tb_var = new System.Windows.Forms.TextBox();
			this.nud_minValue = new System.Windows.Forms.NumericUpDown();
			this.cb_scale = new System.Windows.Forms.ComboBox();
			this.lb_defaultColor = new System.Windows.Forms.Label();
			this.lb_maxValue = new System.Windows.Forms.Label();
			this.lb_minValue = new System.Windows.Forms.Label();
			this.lb_scale = new System.Windows.Forms.Label();
			this.lb_var = new System.Windows.Forms.Label();
			this.pn_buttons = new System.Windows.Forms.Panel();
			this.bt_cancel = new System.Windows.Forms.Button();
			this.bt_ok = new System.Windows.Forms.Button();
			this.tc.SuspendLayout();
			this.tp_general.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_recentprojectnum)).BeginInit();
			this.tp_layout.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.sl_lhorizontal)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sl_lvertical)).BeginInit();
			this.tp_processcode.SuspendLayout();
			this.tp_autosave.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_assaves)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_asinterval)).BeginInit();
			this.tp_advanced.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_spamaxx)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_opt_maxiter)).BeginInit();
			this.tp_pipes.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_maxValue)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_minValue)).BeginInit();
			this.pn_buttons.SuspendLayout();
			this.SuspendLayout();
			// 
			// tc
			// 
			this.tc.Controls.Add(this.tp_general);
			this.tc.Controls.Add(this.tp_layout);
			this.tc.Controls.Add(this.tp_processcode);
			this.tc.Controls.Add(this.tp_autosave);
			this.tc.Controls.Add(this.tp_advanced);
			this.tc.Controls.Add(this.tp_pipes);
			this.tc.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tc.Location = new System.Drawing.Point(0, 0);
			this.tc.Name = "tc";
			this.tc.SelectedIndex = 0;
			this.tc.Size = new System.Drawing.Size(449, 258);
			this.tc.TabIndex = 0;
			// 
			// tp_general
			// 
			this.tp_general.Controls.Add(this.cb_variableId);
			this.tp_general.Controls.Add(this.nud_recentprojectnum);
			this.tp_general.Controls.Add(this.cb_newproject);
			this.tp_general.Controls.Add(this.cb_unitsystem);
			this.tp_general.Controls.Add(this.cb_language);
			this.tp_general.Controls.Add(this.lb_variableId);
			this.tp_general.Controls.Add(this.lb_recentprojectnum);
			this.tp_general.Controls.Add(this.lb_newproject);
			this.tp_general.Controls.Add(this.lb_unitsystem);
			this.tp_general.Controls.Add(this.lb_language);
			this.tp_general.Location = new System.Drawing.Point(4, 22);
			this.tp_general.Name = "tp_general";
			this.tp_general.Size = new System.Drawing.Size(441, 232);
			this.tp_general.TabIndex = 0;
			this.tp_general.Text = "general";
			this.tp_general.UseVisualStyleBackColor = true;
			// 
			// cb_variableId
			// 
			this.cb_variableId.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_variableId.FormattingEnabled = true;
			this.cb_variableId.Location = new System.Drawing.Point(124, 58);
			this.cb_variableId.Name = "cb_variableId";
			this.cb_variableId.Size = new System.Drawing.Size(260, 21);
			this.cb_variableId.TabIndex = 25;
			// 
			// nud_recentprojectnum
			// 
			this.nud_recentprojectnum.Location = new System.Drawing.Point(125, 109);
			this.nud_recentprojectnum.Margin = new System.Windows.Forms.Padding(2);
			this.nud_recentprojectnum.Name = "nud_recentprojectnum";
			this.nud_recentprojectnum.Size = new System.Drawing.Size(259, 20);
			this.nud_recentprojectnum.TabIndex = 23;
			// 
			// cb_newproject
			// 
			this.cb_newproject.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_newproject.FormattingEnabled = true;
			this.cb_newproject.Items.AddRange(new object[] {
            "opens in new window",
            "uses the old window"});
			this.cb_newproject.Location = new System.Drawing.Point(125, 84);
			this.cb_newproject.Name = "cb_newproject";
			this.cb_newproject.Size = new System.Drawing.Size(260, 21);
			this.cb_newproject.TabIndex = 21;
			// 
			// cb_unitsystem
			// 
			this.cb_unitsystem.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_unitsystem.FormattingEnabled = true;
			this.cb_unitsystem.Location = new System.Drawing.Point(125, 32);
			this.cb_unitsystem.Name = "cb_unitsystem";
			this.cb_unitsystem.Size = new System.Drawing.Size(260, 21);
			this.cb_unitsystem.TabIndex = 19;
			// 
			// cb_language
			// 
			this.cb_language.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_language.FormattingEnabled = true;
			this.cb_language.Location = new System.Drawing.Point(125, 5);
			this.cb_language.Name = "cb_language";
			this.cb_language.Size = new System.Drawing.Size(260, 21);
			this.cb_language.TabIndex = 17;
			this.cb_language.SelectedIndexChanged += new System.EventHandler(this.cb_language_SelectedIndexChanged);
			// 
			// lb_variableId
			// 
			this.lb_variableId.AutoSize = true;
			this.lb_variableId.Location = new System.Drawing.Point(10, 60);
			this.lb_variableId.Name = "lb_variableId";
			this.lb_variableId.Size = new System.Drawing.Size(109, 13);
			this.lb_variableId.TabIndex = 24;
			this.lb_variableId.Text = "variable identification:";
			// 
			// lb_recentprojectnum
			// 
			this.lb_recentprojectnum.AutoSize = true;
			this.lb_recentprojectnum.Location = new System.Drawing.Point(10, 110);
			this.lb_recentprojectnum.Name = "lb_recentprojectnum";
			this.lb_recentprojectnum.Size = new System.Drawing.Size(80, 13);
			this.lb_recentprojectnum.TabIndex = 22;
			this.lb_recentprojectnum.Text = "recent projects:";
			// 
			// lb_newproject
			// 
			this.lb_newproject.AutoSize = true;
			this.lb_newproject.Location = new System.Drawing.Point(10, 86);
			this.lb_newproject.Name = "lb_newproject";
			this.lb_newproject.Size = new System.Drawing.Size(65, 13);
			this.lb_newproject.TabIndex = 20;
			this.lb_newproject.Text = "new project:";
			// 
			// lb_unitsystem
			// 
			this.lb_unitsystem.AutoSize = true;
			this.lb_unitsystem.Location = new System.Drawing.Point(10, 35);
			this.lb_unitsystem.Name = "lb_unitsystem";
			this.lb_unitsystem.Size = new System.Drawing.Size(94, 13);
			this.lb_unitsystem.TabIndex = 18;
			this.lb_unitsystem.Text = "default unitsystem:";
			// 
			// lb_language
			// 
			this.lb_language.AutoSize = true;
			this.lb_language.Location = new System.Drawing.Point(10, 8);
			this.lb_language.Name = "lb_language";
			this.lb_language.Size = new System.Drawing.Size(54, 13);
			this.lb_language.TabIndex = 16;
			this.lb_language.Text = "language:";
			// 
			// tp_layout
			// 
			this.tp_layout.Controls.Add(this.cb_confManualPU);
			this.tp_layout.Controls.Add(this.cb_pipenames);
			this.tp_layout.Controls.Add(this.cb_procunitnames);
			this.tp_layout.Controls.Add(this.cb_zoom);
			this.tp_layout.Controls.Add(this.tb_lhorizontal);
			this.tp_layout.Controls.Add(this.sl_lhorizontal);
			this.tp_layout.Controls.Add(this.tb_lvertical);
			this.tp_layout.Controls.Add(this.sl_lvertical);
			this.tp_layout.Controls.Add(this.lb_pipenames);
			this.tp_layout.Controls.Add(this.lb_procunitnames);
			this.tp_layout.Controls.Add(this.lb_zoom);
			this.tp_layout.Controls.Add(this.lb_currenthorizontal);
			this.tp_layout.Controls.Add(this.lb_lhorizontalperc);
			this.tp_layout.Controls.Add(this.lb_currentvertical);
			this.tp_layout.Controls.Add(this.lb_lhorizontal);
			this.tp_layout.Controls.Add(this.lb_lvertical);
			this.tp_layout.Controls.Add(this.lb_lverticalperc);
			this.tp_layout.Location = new System.Drawing.Point(4, 22);
			this.tp_layout.Name = "tp_layout";
			this.tp_layout.Size = new System.Drawing.Size(441, 232);
			this.tp_layout.TabIndex = 1;
			this.tp_layout.Text = "layout";
			this.tp_layout.UseVisualStyleBackColor = true;
			// 
			// cb_confManualPU
			// 
			this.cb_confManualPU.AutoSize = true;
			this.cb_confManualPU.Location = new System.Drawing.Point(12, 191);
			this.cb_confManualPU.Name = "cb_confManualPU";
			this.cb_confManualPU.Size = new System.Drawing.Size(182, 17);
			this.cb_confManualPU.TabIndex = 16;
			this.cb_confManualPU.Text = "show manual option on configure";
			this.cb_confManualPU.UseVisualStyleBackColor = true;
			// 
			// cb_pipenames
			// 
			this.cb_pipenames.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_pipenames.FormattingEnabled = true;
			this.cb_pipenames.Items.AddRange(new object[] {
            "show pipe names by default",
            "hide pipe names by default"});
			this.cb_pipenames.Location = new System.Drawing.Point(104, 160);
			this.cb_pipenames.Name = "cb_pipenames";
			this.cb_pipenames.Size = new System.Drawing.Size(260, 21);
			this.cb_pipenames.TabIndex = 15;
			// 
			// cb_procunitnames
			// 
			this.cb_procunitnames.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_procunitnames.FormattingEnabled = true;
			this.cb_procunitnames.Items.AddRange(new object[] {
            "show process unit names by default",
            "hide process unit names by default"});
			this.cb_procunitnames.Location = new System.Drawing.Point(104, 133);
			this.cb_procunitnames.Name = "cb_procunitnames";
			this.cb_procunitnames.Size = new System.Drawing.Size(260, 21);
			this.cb_procunitnames.TabIndex = 13;
			// 
			// cb_zoom
			// 
			this.cb_zoom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_zoom.FormattingEnabled = true;
			this.cb_zoom.Items.AddRange(new object[] {
            "Zoom to the top-left corner",
            "Zoom to mouse"});
			this.cb_zoom.Location = new System.Drawing.Point(104, 106);
			this.cb_zoom.Name = "cb_zoom";
			this.cb_zoom.Size = new System.Drawing.Size(260, 21);
			this.cb_zoom.TabIndex = 11;
			// 
			// tb_lhorizontal
			// 
			this.tb_lhorizontal.Location = new System.Drawing.Point(370, 56);
			this.tb_lhorizontal.Name = "tb_lhorizontal";
			this.tb_lhorizontal.Size = new System.Drawing.Size(43, 20);
			this.tb_lhorizontal.TabIndex = 7;
			this.tb_lhorizontal.TextChanged += new System.EventHandler(this.tb_lhorizontal_TextChanged);
			// 
			// sl_lhorizontal
			// 
			this.sl_lhorizontal.BackColor = System.Drawing.Color.White;
			this.sl_lhorizontal.LargeChange = 10;
			this.sl_lhorizontal.Location = new System.Drawing.Point(104, 55);
			this.sl_lhorizontal.Maximum = 100;
			this.sl_lhorizontal.Name = "sl_lhorizontal";
			this.sl_lhorizontal.Size = new System.Drawing.Size(260, 45);
			this.sl_lhorizontal.TabIndex = 6;
			this.sl_lhorizontal.TickFrequency = 10;
			this.sl_lhorizontal.Scroll += new System.EventHandler(this.sl_lhorizontal_Scroll);
			// 
			// tb_lvertical
			// 
			this.tb_lvertical.Location = new System.Drawing.Point(370, 5);
			this.tb_lvertical.Name = "tb_lvertical";
			this.tb_lvertical.Size = new System.Drawing.Size(43, 20);
			this.tb_lvertical.TabIndex = 2;
			this.tb_lvertical.TextChanged += new System.EventHandler(this.tb_lvertical_TextChanged);
			// 
			// sl_lvertical
			// 
			this.sl_lvertical.BackColor = System.Drawing.Color.White;
			this.sl_lvertical.LargeChange = 10;
			this.sl_lvertical.Location = new System.Drawing.Point(104, 4);
			this.sl_lvertical.Maximum = 100;
			this.sl_lvertical.Name = "sl_lvertical";
			this.sl_lvertical.Size = new System.Drawing.Size(260, 45);
			this.sl_lvertical.TabIndex = 1;
			this.sl_lvertical.TickFrequency = 10;
			this.sl_lvertical.Scroll += new System.EventHandler(this.sl_lvertical_Scroll);
			// 
			// lb_pipenames
			// 
			this.lb_pipenames.AutoSize = true;
			this.lb_pipenames.Location = new System.Drawing.Point(10, 163);
			this.lb_pipenames.Name = "lb_pipenames";
			this.lb_pipenames.Size = new System.Drawing.Size(35, 13);
			this.lb_pipenames.TabIndex = 14;
			this.lb_pipenames.Text = "pipes:";
			// 
			// lb_procunitnames
			// 
			this.lb_procunitnames.AutoSize = true;
			this.lb_procunitnames.Location = new System.Drawing.Point(10, 136);
			this.lb_procunitnames.Name = "lb_procunitnames";
			this.lb_procunitnames.Size = new System.Drawing.Size(72, 13);
			this.lb_procunitnames.TabIndex = 12;
			this.lb_procunitnames.Text = "process units:";
			// 
			// lb_zoom
			// 
			this.lb_zoom.AutoSize = true;
			this.lb_zoom.Location = new System.Drawing.Point(10, 109);
			this.lb_zoom.Name = "lb_zoom";
			this.lb_zoom.Size = new System.Drawing.Size(35, 13);
			this.lb_zoom.TabIndex = 10;
			this.lb_zoom.Text = "zoom:";
			// 
			// lb_currenthorizontal
			// 
			this.lb_currenthorizontal.AutoSize = true;
			this.lb_currenthorizontal.Location = new System.Drawing.Point(403, 79);
			this.lb_currenthorizontal.Name = "lb_currenthorizontal";
			this.lb_currenthorizontal.Size = new System.Drawing.Size(30, 13);
			this.lb_currenthorizontal.TabIndex = 9;
			this.lb_currenthorizontal.Text = "20 %";
			// 
			// lb_lhorizontalperc
			// 
			this.lb_lhorizontalperc.AutoSize = true;
			this.lb_lhorizontalperc.Location = new System.Drawing.Point(419, 59);
			this.lb_lhorizontalperc.Name = "lb_lhorizontalperc";
			this.lb_lhorizontalperc.Size = new System.Drawing.Size(15, 13);
			this.lb_lhorizontalperc.TabIndex = 8;
			this.lb_lhorizontalperc.Text = "%";
			// 
			// lb_currentvertical
			// 
			this.lb_currentvertical.AutoSize = true;
			this.lb_currentvertical.Location = new System.Drawing.Point(403, 28);
			this.lb_currentvertical.Name = "lb_currentvertical";
			this.lb_currentvertical.Size = new System.Drawing.Size(30, 13);
			this.lb_currentvertical.TabIndex = 4;
			this.lb_currentvertical.Text = "20 %";
			// 
			// lb_lhorizontal
			// 
			this.lb_lhorizontal.AutoSize = true;
			this.lb_lhorizontal.Location = new System.Drawing.Point(10, 59);
			this.lb_lhorizontal.Name = "lb_lhorizontal";
			this.lb_lhorizontal.Size = new System.Drawing.Size(88, 13);
			this.lb_lhorizontal.TabIndex = 5;
			this.lb_lhorizontal.Text = "horizontal splitter:";
			// 
			// lb_lvertical
			// 
			this.lb_lvertical.AutoSize = true;
			this.lb_lvertical.Location = new System.Drawing.Point(10, 8);
			this.lb_lvertical.Name = "lb_lvertical";
			this.lb_lvertical.Size = new System.Drawing.Size(77, 13);
			this.lb_lvertical.TabIndex = 0;
			this.lb_lvertical.Text = "vertical splitter:";
			// 
			// lb_lverticalperc
			// 
			this.lb_lverticalperc.AutoSize = true;
			this.lb_lverticalperc.Location = new System.Drawing.Point(0, 0);
			this.lb_lverticalperc.Name = "lb_lverticalperc";
			this.lb_lverticalperc.Size = new System.Drawing.Size(15, 13);
			this.lb_lverticalperc.TabIndex = 3;
			this.lb_lverticalperc.Text = "%";
			// 
			// tp_processcode
			// 
			this.tp_processcode.Controls.Add(this.cb_model);
			this.tp_processcode.Controls.Add(this.lb_model);
			this.tp_processcode.Location = new System.Drawing.Point(4, 22);
			this.tp_processcode.Name = "tp_processcode";
			this.tp_processcode.Size = new System.Drawing.Size(441, 232);
			this.tp_processcode.TabIndex = 2;
			this.tp_processcode.Text = "process code";
			this.tp_processcode.UseVisualStyleBackColor = true;
			// 
			// cb_model
			// 
			this.cb_model.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_model.FormattingEnabled = true;
			this.cb_model.Location = new System.Drawing.Point(173, 5);
			this.cb_model.Name = "cb_model";
			this.cb_model.Size = new System.Drawing.Size(260, 21);
			this.cb_model.TabIndex = 19;
			// 
			// lb_model
			// 
			this.lb_model.AutoSize = true;
			this.lb_model.Location = new System.Drawing.Point(10, 8);
			this.lb_model.Name = "lb_model";
			this.lb_model.Size = new System.Drawing.Size(73, 13);
			this.lb_model.TabIndex = 18;
			this.lb_model.Text = "default model:";
			// 
			// tp_autosave
			// 
			this.tp_autosave.Controls.Add(this.cb_astype);
			this.tp_autosave.Controls.Add(this.tb_asfolder);
			this.tp_autosave.Controls.Add(this.nud_assaves);
			this.tp_autosave.Controls.Add(this.nud_asinterval);
			this.tp_autosave.Controls.Add(this.cb_autosave);
			this.tp_autosave.Controls.Add(this.lb_astype);
			this.tp_autosave.Controls.Add(this.lb_asfolder);
			this.tp_autosave.Controls.Add(this.lb_assaves);
			this.tp_autosave.Controls.Add(this.lb_asinterval);
			this.tp_autosave.Controls.Add(this.lb_autosave);
			this.tp_autosave.Location = new System.Drawing.Point(4, 22);
			this.tp_autosave.Margin = new System.Windows.Forms.Padding(2);
			this.tp_autosave.Name = "tp_autosave";
			this.tp_autosave.Size = new System.Drawing.Size(441, 232);
			this.tp_autosave.TabIndex = 4;
			this.tp_autosave.Text = "autosave";
			this.tp_autosave.UseVisualStyleBackColor = true;
			// 
			// cb_astype
			// 
			this.cb_astype.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_astype.FormattingEnabled = true;
			this.cb_astype.Items.AddRange(new object[] {
            "normal",
            "email",
            "debug"});
			this.cb_astype.Location = new System.Drawing.Point(182, 98);
			this.cb_astype.Name = "cb_astype";
			this.cb_astype.Size = new System.Drawing.Size(260, 21);
			this.cb_astype.TabIndex = 26;
			// 
			// tb_asfolder
			// 
			this.tb_asfolder.Location = new System.Drawing.Point(182, 75);
			this.tb_asfolder.Margin = new System.Windows.Forms.Padding(2);
			this.tb_asfolder.Name = "tb_asfolder";
			this.tb_asfolder.Size = new System.Drawing.Size(260, 20);
			this.tb_asfolder.TabIndex = 24;
			// 
			// nud_assaves
			// 
			this.nud_assaves.Location = new System.Drawing.Point(182, 52);
			this.nud_assaves.Margin = new System.Windows.Forms.Padding(2);
			this.nud_assaves.Name = "nud_assaves";
			this.nud_assaves.Size = new System.Drawing.Size(259, 20);
			this.nud_assaves.TabIndex = 22;
			// 
			// nud_asinterval
			// 
			this.nud_asinterval.Location = new System.Drawing.Point(182, 29);
			this.nud_asinterval.Margin = new System.Windows.Forms.Padding(2);
			this.nud_asinterval.Name = "nud_asinterval";
			this.nud_asinterval.Size = new System.Drawing.Size(259, 20);
			this.nud_asinterval.TabIndex = 21;
			// 
			// cb_autosave
			// 
			this.cb_autosave.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_autosave.FormattingEnabled = true;
			this.cb_autosave.Items.AddRange(new object[] {
            "on",
            "off"});
			this.cb_autosave.Location = new System.Drawing.Point(182, 5);
			this.cb_autosave.Name = "cb_autosave";
			this.cb_autosave.Size = new System.Drawing.Size(260, 21);
			this.cb_autosave.TabIndex = 19;
			this.cb_autosave.SelectedIndexChanged += new System.EventHandler(this.cb_autosave_SelectedIndexChanged);
			// 
			// lb_astype
			// 
			this.lb_astype.AutoSize = true;
			this.lb_astype.Location = new System.Drawing.Point(7, 101);
			this.lb_astype.Name = "lb_astype";
			this.lb_astype.Size = new System.Drawing.Size(27, 13);
			this.lb_astype.TabIndex = 27;
			this.lb_astype.Text = "type";
			// 
			// lb_asfolder
			// 
			this.lb_asfolder.AutoSize = true;
			this.lb_asfolder.Location = new System.Drawing.Point(7, 77);
			this.lb_asfolder.Name = "lb_asfolder";
			this.lb_asfolder.Size = new System.Drawing.Size(33, 13);
			this.lb_asfolder.TabIndex = 25;
			this.lb_asfolder.Text = "folder";
			// 
			// lb_assaves
			// 
			this.lb_assaves.AutoSize = true;
			this.lb_assaves.Location = new System.Drawing.Point(7, 54);
			this.lb_assaves.Name = "lb_assaves";
			this.lb_assaves.Size = new System.Drawing.Size(35, 13);
			this.lb_assaves.TabIndex = 23;
			this.lb_assaves.Text = "saves";
			// 
			// lb_asinterval
			// 
			this.lb_asinterval.AutoSize = true;
			this.lb_asinterval.Location = new System.Drawing.Point(7, 31);
			this.lb_asinterval.Name = "lb_asinterval";
			this.lb_asinterval.Size = new System.Drawing.Size(41, 13);
			this.lb_asinterval.TabIndex = 20;
			this.lb_asinterval.Text = "interval";
			// 
			// lb_autosave
			// 
			this.lb_autosave.AutoSize = true;
			this.lb_autosave.Location = new System.Drawing.Point(7, 7);
			this.lb_autosave.Name = "lb_autosave";
			this.lb_autosave.Size = new System.Drawing.Size(51, 13);
			this.lb_autosave.TabIndex = 18;
			this.lb_autosave.Text = "autosave";
			// 
			// tp_advanced
			// 
			this.tp_advanced.Controls.Add(this.nud_spamaxx);
			this.tp_advanced.Controls.Add(this.tb_opt_relxtol);
			this.tp_advanced.Controls.Add(this.nud_opt_maxiter);
			this.tp_advanced.Controls.Add(this.cb_names);
			this.tp_advanced.Controls.Add(this.lb_spamaxx);
			this.tp_advanced.Controls.Add(this.lb_opt_maxiter);
			this.tp_advanced.Controls.Add(this.lb_opt_relxtol);
			this.tp_advanced.Controls.Add(this.lb_names);
			this.tp_advanced.Location = new System.Drawing.Point(4, 22);
			this.tp_advanced.Margin = new System.Windows.Forms.Padding(2);
			this.tp_advanced.Name = "tp_advanced";
			this.tp_advanced.Size = new System.Drawing.Size(441, 232);
			this.tp_advanced.TabIndex = 5;
			this.tp_advanced.Text = "advanced";
			this.tp_advanced.UseVisualStyleBackColor = true;
			// 
			// nud_spamaxx
			// 
			this.nud_spamaxx.Location = new System.Drawing.Point(239, 84);
			this.nud_spamaxx.Margin = new System.Windows.Forms.Padding(2);
			this.nud_spamaxx.Name = "nud_spamaxx";
			this.nud_spamaxx.Size = new System.Drawing.Size(148, 20);
			this.nud_spamaxx.TabIndex = 29;
			// 
			// tb_opt_relxtol
			// 
			this.tb_opt_relxtol.Location = new System.Drawing.Point(239, 30);
			this.tb_opt_relxtol.Name = "tb_opt_relxtol";
			this.tb_opt_relxtol.Size = new System.Drawing.Size(148, 20);
			this.tb_opt_relxtol.TabIndex = 27;
			this.tb_opt_relxtol.TextChanged += new System.EventHandler(this.tb_opt_relxtol_TextChanged);
			// 
			// nud_opt_maxiter
			// 
			this.nud_opt_maxiter.Location = new System.Drawing.Point(239, 55);
			this.nud_opt_maxiter.Margin = new System.Windows.Forms.Padding(2);
			this.nud_opt_maxiter.Name = "nud_opt_maxiter";
			this.nud_opt_maxiter.Size = new System.Drawing.Size(147, 20);
			this.nud_opt_maxiter.TabIndex = 25;
			// 
			// cb_names
			// 
			this.cb_names.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_names.FormattingEnabled = true;
			this.cb_names.Items.AddRange(new object[] {
            "GUI",
            "Core"});
			this.cb_names.Location = new System.Drawing.Point(239, 3);
			this.cb_names.Name = "cb_names";
			this.cb_names.Size = new System.Drawing.Size(148, 21);
			this.cb_names.TabIndex = 19;
			// 
			// lb_spamaxx
			// 
			this.lb_spamaxx.AutoSize = true;
			this.lb_spamaxx.Location = new System.Drawing.Point(11, 86);
			this.lb_spamaxx.Name = "lb_spamaxx";
			this.lb_spamaxx.Size = new System.Drawing.Size(61, 13);
			this.lb_spamaxx.TabIndex = 28;
			this.lb_spamaxx.Text = "SPA Max X";
			// 
			// lb_opt_maxiter
			// 
			this.lb_opt_maxiter.AutoSize = true;
			this.lb_opt_maxiter.Location = new System.Drawing.Point(11, 57);
			this.lb_opt_maxiter.Name = "lb_opt_maxiter";
			this.lb_opt_maxiter.Size = new System.Drawing.Size(84, 13);
			this.lb_opt_maxiter.TabIndex = 26;
			this.lb_opt_maxiter.Text = "optimizer maxiter";
			// 
			// lb_opt_relxtol
			// 
			this.lb_opt_relxtol.AutoSize = true;
			this.lb_opt_relxtol.Location = new System.Drawing.Point(11, 33);
			this.lb_opt_relxtol.Name = "lb_opt_relxtol";
			this.lb_opt_relxtol.Size = new System.Drawing.Size(78, 13);
			this.lb_opt_relxtol.TabIndex = 20;
			this.lb_opt_relxtol.Text = "optimizer relxtol";
			// 
			// lb_names
			// 
			this.lb_names.AutoSize = true;
			this.lb_names.Location = new System.Drawing.Point(11, 6);
			this.lb_names.Name = "lb_names";
			this.lb_names.Size = new System.Drawing.Size(41, 13);
			this.lb_names.TabIndex = 18;
			this.lb_names.Text = "names:";
			// 
			// tp_pipes
			// 
			this.tp_pipes.Controls.Add(this.pn_defaultColor);
			this.tp_pipes.Controls.Add(this.pn_maxValue);
			this.tp_pipes.Controls.Add(this.pn_minValue);
			this.tp_pipes.Controls.Add(this.nud_maxValue);
			this.tp_pipes.Controls.Add(this.tb_var);
			this.tp_pipes.Controls.Add(this.nud_minValue);
			this.tp_pipes.Controls.Add(this.cb_scale);
			this.tp_pipes.Controls.Add(this.lb_defaultColor);
			this.tp_pipes.Controls.Add(this.lb_maxValue);
			this.tp_pipes.Controls.Add(this.lb_minValue);
			this.tp_pipes.Controls.Add(this.lb_scale);
			this.tp_pipes.Controls.Add(this.lb_var);
			this.tp_pipes.Location = new System.Drawing.Point(4, 22);
			this.tp_pipes.Name = "tp_pipes";
			this.tp_pipes.Size = new System.Drawing.Size(441, 232);
			this.tp_pipes.TabIndex = 6;
			this.tp_pipes.Text = "pipes";
			this.tp_pipes.UseVisualStyleBackColor = true;
			// 
			// pn_defaultColor
			// 
			this.pn_defaultColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pn_defaultColor.Location = new System.Drawing.Point(124, 106);
			this.pn_defaultColor.Name = "pn_defaultColor";
			this.pn_defaultColor.Size = new System.Drawing.Size(259, 20);
			this.pn_defaultColor.TabIndex = 40;
			this.pn_defaultColor.Click += new System.EventHandler(this.pn_minValue_Click);
			// 
			// pn_maxValue
			// 
			this.pn_maxValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pn_maxValue.Location = new System.Drawing.Point(363, 81);
			this.pn_maxValue.Name = "pn_maxValue";
			this.pn_maxValue.Size = new System.Drawing.Size(20, 20);
			this.pn_maxValue.TabIndex = 39;
			this.pn_maxValue.Click += new System.EventHandler(this.pn_minValue_Click);
			// 
			// pn_minValue
			// 
			this.pn_minValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pn_minValue.Location = new System.Drawing.Point(363, 57);
			this.pn_minValue.Name = "pn_minValue";
			this.pn_minValue.Size = new System.Drawing.Size(20, 20);
			this.pn_minValue.TabIndex = 38;
			this.pn_minValue.Click += new System.EventHandler(this.pn_minValue_Click);
			// 
			// nud_maxValue
			// 
			this.nud_maxValue.Location = new System.Drawing.Point(124, 81);
			this.nud_maxValue.Margin = new System.Windows.Forms.Padding(2);
			this.nud_maxValue.Name = "nud_maxValue";
			this.nud_maxValue.Size = new System.Drawing.Size(234, 20);
			this.nud_maxValue.TabIndex = 37;
			// 
			// tb_var
			// 
			this.tb_var.Location = new System.Drawing.Point(123, 5);
			this.tb_var.Name = "tb_var";
			this.tb_var.Size = new System.Drawing.Size(260, 20);
			this.tb_var.TabIndex = 35;
			// 
			// nud_minValue
			// 
			this.nud_minValue.Location = new System.Drawing.Point(124, 57);
			this.nud_minValue.Margin = new System.Windows.Forms.Padding(2);
			this.nud_minValue.Name = "nud_minValue";
			this.nud_minValue.Size = new System.Drawing.Size(234, 20);
			this.nud_minValue.TabIndex = 33;
			// 
			// cb_scale
			// 
			this.cb_scale.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_scale.FormattingEnabled = true;
			this.cb_scale.Location = new System.Drawing.Point(123, 31);
			this.cb_scale.Name = "cb_scale";
			this.cb_scale.Size = new System.Drawing.Size(260, 21);
			this.cb_scale.TabIndex = 31;
			// 
			// lb_defaultColor
			// 
			this.lb_defaultColor.AutoSize = true;
			this.lb_defaultColor.Location = new System.Drawing.Point(8, 110);
			this.lb_defaultColor.Name = "lb_defaultColor";
			this.lb_defaultColor.Size = new System.Drawing.Size(50, 13);
			this.lb_defaultColor.TabIndex = 40;
			this.lb_defaultColor.Text = "maximum";
			// 
			// lb_maxValue
			// 
			this.lb_maxValue.AutoSize = true;
			this.lb_maxValue.Location = new System.Drawing.Point(8, 83);
			this.lb_maxValue.Name = "lb_maxValue";
			this.lb_maxValue.Size = new System.Drawing.Size(50, 13);
			this.lb_maxValue.TabIndex = 36;
			this.lb_maxValue.Text = "maximum";
			// 
			// lb_minValue
			// 
			this.lb_minValue.AutoSize = true;
			this.lb_minValue.Location = new System.Drawing.Point(8, 59);
			this.lb_minValue.Name = "lb_minValue";
			this.lb_minValue.Size = new System.Drawing.Size(47, 13);
			this.lb_minValue.TabIndex = 34;
			this.lb_minValue.Text = "minimum";
			// 
			// lb_scale
			// 
			this.lb_scale.AutoSize = true;
			this.lb_scale.Location = new System.Drawing.Point(8, 34);
			this.lb_scale.Name = "lb_scale";
			this.lb_scale.Size = new System.Drawing.Size(32, 13);
			this.lb_scale.TabIndex = 32;
			this.lb_scale.Text = "scale";
			// 
			// lb_var
			// 
			this.lb_var.AutoSize = true;
			this.lb_var.Location = new System.Drawing.Point(8, 8);
			this.lb_var.Name = "lb_var";
			this.lb_var.Size = new System.Drawing.Size(47, 13);
			this.lb_var.TabIndex = 30;
			this.lb_var.Text = "variable:";
			// 
			// pn_buttons
			// 
			this.pn_buttons.Controls.Add(this.bt_cancel);
			this.pn_buttons.Controls.Add(this.bt_ok);
			this.pn_buttons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pn_buttons.Location = new System.Drawing.Point(0, 258);
			this.pn_buttons.Name = "pn_buttons";
			this.pn_buttons.Size = new System.Drawing.Size(449, 35);
			this.pn_buttons.TabIndex = 1;
			// 
			// bt_cancel
			// 
			this.bt_cancel.Location = new System.Drawing.Point(370, 0);
			this.bt_cancel.Name = "bt_cancel";
			this.bt_cancel.Size = new System.Drawing.Size(75, 32);
			this.bt_cancel.TabIndex = 1;
			this.bt_cancel.Text = "cancel";
			this.bt_cancel.UseVisualStyleBackColor = true;
			this.bt_cancel.Click += new System.EventHandler(this.bt_cancel_Click);
			// 
			// bt_ok
			// 
			this.bt_ok.Location = new System.Drawing.Point(289, 0);
			this.bt_ok.Name = "bt_ok";
			this.bt_ok.Size = new System.Drawing.Size(75, 32);
			this.bt_ok.TabIndex = 0;
			this.bt_ok.Text = "ok";
			this.bt_ok.UseVisualStyleBackColor = true;
			this.bt_ok.Click += new System.EventHandler(this.bt_ok_Click);
			// 
			// SettingsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(449, 293);
			this.Controls.Add(this.tc);
			this.Controls.Add(this.pn_buttons);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsForm";
			this.Text = "SettingsForm";
			this.tc.ResumeLayout(false);
			this.tp_general.ResumeLayout(false);
			this.tp_general.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_recentprojectnum)).EndInit();
			this.tp_layout.ResumeLayout(false);
			this.tp_layout.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.sl_lhorizontal)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sl_lvertical)).EndInit();
			this.tp_processcode.ResumeLayout(false);
			this.tp_processcode.PerformLayout();
			this.tp_autosave.ResumeLayout(false);
			this.tp_autosave.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_assaves)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_asinterval)).EndInit();
			this.tp_advanced.ResumeLayout(false);
			this.tp_advanced.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_spamaxx)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_opt_maxiter)).EndInit();
			this.tp_pipes.ResumeLayout(false);
			this.tp_pipes.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_maxValue)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_minValue)).EndInit();
			this.pn_buttons.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private TabControl tc;
		private TabPage tp_general;
		private TabPage tp_layout;
		/// <summary>
		/// Holds the OK and Cancel buttons, docked below the tab control.
		/// </summary>
		private Panel pn_buttons;
		private Label lb_currentvertical;
		private Label lb_lverticalperc;
		private TextBox tb_lvertical;
		/// <summary>
		/// Paired with tb_lvertical; the Scroll and TextChanged handlers keep the two in step
		/// within 0..100.
		/// </summary>
		private TrackBar sl_lvertical;
		private Label lb_lvertical;
		private Label lb_currenthorizontal;
		private Label lb_lhorizontalperc;
		private TextBox tb_lhorizontal;
		private TrackBar sl_lhorizontal;
		private Label lb_lhorizontal;
		private ComboBox cb_zoom;
		private Label lb_zoom;
		private ComboBox cb_pipenames;
		private Label lb_pipenames;
		private ComboBox cb_procunitnames;
		private Label lb_procunitnames;
		private ComboBox cb_language;
		private Label lb_language;
		private ComboBox cb_unitsystem;
		private Label lb_unitsystem;
		private TabPage tp_processcode;
		private ComboBox cb_model;
		private Label lb_model;
		private ComboBox cb_newproject;
		private Label lb_newproject;
		private Button bt_cancel;
		private Button bt_ok;
		private TabPage tp_autosave;
		private ComboBox cb_autosave;
		private Label lb_autosave;
		private NumericUpDown nud_asinterval;
		private Label lb_asinterval;
		private Label lb_assaves;
		private NumericUpDown nud_assaves;
		private Label lb_asfolder;
		private TextBox tb_asfolder;
		private Label lb_astype;
		private ComboBox cb_astype;
		private TabPage tp_advanced;
		private ComboBox cb_names;
		private Label lb_names;
		private NumericUpDown nud_recentprojectnum;
		private Label lb_recentprojectnum;
		private ComboBox cb_variableId;
		private Label lb_variableId;
		private CheckBox cb_confManualPU;
		private Label lb_opt_relxtol;
		private Label lb_opt_maxiter;
		private NumericUpDown nud_opt_maxiter;
		private TextBox tb_opt_relxtol;
		private NumericUpDown nud_spamaxx;
		private Label lb_spamaxx;
		private TabPage tp_pipes;
		private NumericUpDown nud_maxValue;
		private Label lb_maxValue;
		private TextBox tb_var;
		private Label lb_minValue;
		private NumericUpDown nud_minValue;
		private Label lb_scale;
		private ComboBox cb_scale;
		private Label lb_var;
		/// <summary>
		/// These three panels are clickable colour swatches and share the pn_minValue_Click
		/// handler.
		/// </summary>
		private Panel pn_maxValue;
		private Panel pn_minValue;
		private Panel pn_defaultColor;
		private Label lb_defaultColor;

		#endregion
	}
}
