/*
 * One choice in a model option table, shown as a clickable Label. ParseRules turns the Rule text
 * into flags: default, build group, selected-text mode and hidden. ParseConditions turns the
 * Condition text into an OR of ANDs that ConditionFulfilled evaluates. Clicking an enabled label
 * either raises the collection's SpecialValue event or runs a ChangeModelOptionCommand in its own
 * undo group. The label text changes to a "selected" translation when its color becomes the
 * selected color. Table must be set, and every table loaded, before the parse methods run.
 */
using System;
using System.Data;
using System.Windows.Forms;

using Sumo.Support.DataManipulation;
using Sumo.Support.DataManipulation.BinaryLogic;
using Sumo.Support.EventArguments;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;
using Sumo.Logic.SystemCodes.Commands;

namespace Sumo.Logic.SystemCodes
{
	class ModelOptionParameter
	{
		public string Symbol { get; set; }
		public string Name { get; set; }
		public string Value { get; set; }
		public string Condition { get; set; }
		public string Rule { get; set; }

		public bool Rule_Default { get; set; }
		public string Rule_Buildgroup { get; set; }
		public string Rule_SelectedShow { get; set; }
		public bool Rule_Hidden { get; set; }

		/// <summary>
		/// Set by ParseConditions, which must run before ConditionFulfilled is called.
		/// </summary>
		ILogicMethod _conditionCalculator;
		public ModelOptionTable Table {
			get;
			set;
		}

		public Label Label { get; set; }
		public bool Enabled { get; set; }

		public ModelOptionParameter()
		{
			Label = new Label();
			Label.Click += Label_Click;
			Label.ForeColorChanged += Label_ForeColorChanged;
			Rule_Hidden = false;
		}

		/// <summary>
		/// The text follows the fore color, so recoloring in ChangeModelOptionCommand.Select or
		/// ModelOptionTable.MakeYourChoice also swaps the text. This happens only for options that
		/// have a "selected" rule.
		/// </summary>
		private void Label_ForeColorChanged( object sender, EventArgs e)
		{
			if ( String.IsNullOrWhiteSpace( Rule_SelectedShow)) return;
			if ( Label.ForeColor != SumoSettings.ModelOptionColors.Col_Selected)
				LanguageSupport.Instance().AddControl(Label, LanguageSupport.ControlText, "@TR_MODELOPTION_BUTTON_" + Table.TranslatedName + "_" + Symbol.ToUpperInvariant());
			else {
				string modelname = "";
				// Only the "model" mode fills in an argument, the global model's name. Any other
				// mode passes an empty string.
				if ( Rule_SelectedShow.ToLowerInvariant() == "model")
					modelname = Table.Owner.Project.Plant.GlobalModel.Name;
				else modelname = "";
				Label.Text = LanguageSupport.Instance().Translate("@TR_MODELOPTION_BUTTON_" + Table.TranslatedName + "_" + Symbol.ToUpperInvariant() + "_SELECTED", modelname);
			}
		}

		private void Label_Click( object sender, EventArgs e)
		{
			if ( Enabled == false) return;
			// Clicking the option that is already selected does nothing, except when its value is
			// "advancedmodel".
			if ( Table.Selected != this || Value.ToLowerInvariant() == "advancedmodel")
			{
				// These values are handed to SpecialValue listeners and are not applied here.
				if ( Value.ToLowerInvariant() == "advancedmodel" || Value.ToLowerInvariant().StartsWith("model "))
				{
					Table.Owner.Ev_SpecialValue(Value);
					return;
				}

				// The command runs inside its own group, so it becomes one undo step together with
				// any follow-up commands it triggers.
				UndoManager.Instance.BeginGroupCommandExecution( new GroupCommand());
				UndoManager.Instance.Execute(new ChangeModelOptionCommand(Table.Owner.Project, Table, this));
				UndoManager.Instance.FinishGroupCommandExecution();
			}
		}

		/// <summary>
		/// Rule terms are separated by ';'. For example, "default; buildgroup A" sets Rule_Default
		/// and Rule_Buildgroup "A". The Substring offsets 11 and 9 are the lengths of "buildgroup "
		/// and "selected ".
		/// </summary>
		public void ParseRules()
		{
			if ( !String.IsNullOrWhiteSpace( Rule))
			{
				Rule = Rule.Trim();
				string[] items = Rule.Split(';');
				foreach( string item in items)
				{
					string row = item.Trim();
					if ( row.ToLowerInvariant() == "default")
						Rule_Default = true;
					else if ( row.ToLowerInvariant().StartsWith("buildgroup "))
						Rule_Buildgroup = row.Substring( 11);
					else if ( row.ToLowerInvariant().StartsWith("selected "))
						Rule_SelectedShow = row.Substring( 9);
					else if ( row.ToLowerInvariant() == "hidden")
						Rule_Hidden = true;
				}
			}
			// The label's translation key is registered even when Rule is empty.
			LanguageSupport.Instance().AddControl( Label, LanguageSupport.ControlText, "@TR_MODELOPTION_BUTTON_" + Table.TranslatedName + "_" + Symbol.ToUpperInvariant());
		}

		/// <summary>
		/// '|' separates alternatives and '&amp;' separates required terms. Each "Table/Symbol"
		/// term becomes a ModelOptionCondition, and "modelfile.ph" becomes a pH condition. For
		/// example, "Aeration/On&amp;Mode/X|modelfile.ph" means (On and X) or pH. Terms are
		/// compared as written, and unrecognised terms add nothing.
		/// </summary>
		public void ParseConditions()
		{
			Condition = Condition.Trim();
			if ( String.IsNullOrEmpty( Condition))
			{
				// An empty condition always holds.
				_conditionCalculator = new LogicTrue();
				return;
			}
			LogicOr res = new LogicOr();
			string[] splitor = Condition.Split('|');
			foreach( string level1 in splitor)
			{
				string[] splitand = level1.Split('&');
				LogicAnd andoperand = new LogicAnd();
				foreach( string add_condition in splitand)
				{
					string[] splitslash = add_condition.Split('/');
					if ( splitslash.Length == 2)
					{
						// An unknown table or symbol throws ArgumentException with the option's
						// symbol in the message.
						if ( Table.Owner.Tables.ContainsKey(splitslash[0]) == false)
							throw new ArgumentException( String.Format("{0} Condition: There is no '{1}' table in Model options.", Symbol, splitslash[0]));
						if ( Table.Owner.Tables[splitslash[0]].Table.ContainsKey(splitslash[1]) == false)
							throw new ArgumentException(String.Format("{0} Condition: There is no '{2}' symbol in '{1}' table in Model options.", Symbol, splitslash[0], splitslash[1]));
						ModelOptionCondition condition = new ModelOptionCondition(Table.Owner.Tables[splitslash[0]], Table.Owner.Tables[splitslash[0]].Table[splitslash[1]]);
						andoperand.Arguments.Add(condition);
					}
					else if ( add_condition.ToLowerInvariant() == "modelfile.ph")
						andoperand.Arguments.Add(new ModelOptionConditionPh());
				}
				res.Arguments.Add(andoperand);
			}
			_conditionCalculator = res;
		}

		public bool ConditionFulfilled()
		{
			return _conditionCalculator.GetValue(null);
		}

	}
}
