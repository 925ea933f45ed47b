/*
 * A named group of model option rows, of which at most one is selected. Rows keeps the sheet order
 * and Table maps each symbol to its row. MakeYourChoice re-checks every row's condition and
 * recolors the labels. When the current selection is no longer valid, it picks a replacement and
 * applies it through an undoable ChangeModelOptionCommand, returning true so the collection runs
 * another pass.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;
using Sumo.Support.Logging;

using Sumo.Logic.SystemCodes.Commands;

namespace Sumo.Logic.SystemCodes
{
	class ModelOptionTable
	{
		public List<ModelOptionParameter> Rows { get; private set; }
		public Dictionary<string, ModelOptionParameter> Table  { get; private set; }
		public string TranslatedName { get { return _translatedName; } }

		string _translatedName ="";
		string _name = "";
		public string Name
		{
			get
			{
				return _name;
			}

			set
			{
				_name = value;
				// The key form drops spaces and uppercases, so "Gas phase" becomes "GASPHASE".
				_translatedName = _name.Replace(" ", "").ToUpperInvariant();

				// A translation that still starts with '@' is treated as missing, and the raw name
				// is shown instead.
				if (LanguageSupport.Instance().Translate("@TR_MODELOPTION_TITLE_" + _translatedName).StartsWith("@"))
					NameLabel.Text = _name;
				else
					LanguageSupport.Instance().AddControl(NameLabel, LanguageSupport.ControlText, "@TR_MODELOPTION_TITLE_" + _translatedName);

			}
		}

		public ToolStripStatusLabel StatusLabel {
			get; set;
		}
		public ModelOptionTableCollection Owner { get; set;}
		public ModelOptionParameter Selected { get; set; }
		public Label NameLabel { get; set; }

		public ModelOptionTable()
		{
			NameLabel = new Label();
			Rows = new List<ModelOptionParameter>();
			Table = new Dictionary<string, ModelOptionParameter>();

		}

		/// <summary>
		/// Returns true only when it executed a selection change.
		/// </summary>
		public bool MakeYourChoice()
		{
			// While the selection stays valid, only the Enabled flags and colors of the other rows
			// change.
			if ( Selected != null && Selected.ConditionFulfilled())
			{
				foreach( ModelOptionParameter row in Rows)
				{
					row.Enabled = row.ConditionFulfilled();
					if ( row != Selected)
						row.Label.ForeColor = (row.Enabled ? SumoSettings.ModelOptionColors.Col_Normal : SumoSettings.ModelOptionColors.Col_Inactive);
				}
				return false;
			}
			ModelOptionParameter enabled = null;
			bool hasdefault = false;
			foreach( ModelOptionParameter row in Rows)
			{
				if ( row.ConditionFulfilled())
				{
					row.Enabled = true;
					row.Label.ForeColor = SumoSettings.ModelOptionColors.Col_Normal;
					// The first enabled row is chosen unless a later enabled row is marked
					// default. For example, with A enabled, B disabled, C enabled and default, and
					// D enabled, the loop picks C, and D cannot replace it.
					if ( hasdefault == false)
					{
						enabled = row;
						if ( row.Rule_Default)
							hasdefault = true;
					}
				}
				else
				{
					row.Label.ForeColor = SumoSettings.ModelOptionColors.Col_Inactive;
					row.Enabled = false;
				}
			}
			// When nothing is enabled, the error is logged and the selection is cleared by a
			// command with null, unless it was already null.
			if ( enabled == null)
				GSE.Logger.LogError("PROJECT", "Conditions for " + Name + " cannot be fulfilled");

			if ( Selected != enabled)
			{
				UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
				UndoManager.Instance.Execute( new ChangeModelOptionCommand( Owner.Project, this, enabled));
				UndoManager.Instance.FinishGroupCommandExecution();
				return true;
			}
			return false;
		}

	}
}
