/*
 * An undoable command that changes which ModelOptionParameter a ModelOptionTable has selected.
 * Execute and Redo select the new option, and Undo restores the option that was selected when the
 * command was built. Selecting recolors the labels, updates the optional status label, applies the
 * option's Value commands to the project's plant, and then asks the owning collection to re-check
 * all tables. InContext decides which undo contexts claim the command, depending on whether the
 * change needs a rebuild.
 */
using System;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using ProcessCodeReader;
using AlriBex.Support;
using System.Windows.Forms;

namespace Sumo.Logic.SystemCodes.Commands
{
	class ChangeModelOptionCommand : PlantModifyingCommand
	{
		ModelOptionParameter _old;
		ModelOptionParameter _new;
		ModelOptionTable _mot;
		/// <summary>
		/// Cleared only when both options exist and share the same non-empty build group, for
		/// example old and new both in group "A".
		/// </summary>
		bool _rebuild = true;

		public ChangeModelOptionCommand( Projects.V1.BasicProject project, ModelOptionTable mot, ModelOptionParameter select) : base( project)
		{
			_mot = mot;
			_old = mot.Selected;
			_new = select;
			if ( _new != null && _old != null && !String.IsNullOrEmpty( _new.Rule_Buildgroup) && _new.Rule_Buildgroup == _old.Rule_Buildgroup)
				_rebuild = false;
		}

		/// <summary>
		/// Value holds ';'-separated commands. "attribute NAME VALUE" sets a boolean global
		/// attribute, and "smtgasphase X" sets the lowercased gas phase. For example, "attribute pH
		/// true; smtgasphase Ideal" sets GlobalAttributes["pH"] to true and GasPhase to "ideal".
		/// Other rows are ignored.
		/// </summary>
		protected void ParseCommand( ModelOptionParameter mop, string command)
		{
			if ( String.IsNullOrWhiteSpace( command)) return;
			command = command.Trim();
			string[] items = command.Split(';');
			foreach( string item in items)
			{
				string row = item.Trim();
				if ( row.ToLowerInvariant().StartsWith("attribute "))
				{
					string[] parts = row.Split(' ');
					_project.Plant.GlobalAttributes[parts[1]] = new Plants.Attribute<bool>( parts[1], parts[1], parts[2].ToBool());
				}
				else if ( row.ToLowerInvariant().StartsWith("smtgasphase "))
					_project.Plant.GasPhase = row.Substring(12).ToLowerInvariant();
			}

		}

		protected void Select( ModelOptionParameter mop)
		{
			// The first row's label is used to reach the UI thread, so the table must have at
			// least one row. The call runs again there through Invoke.
			if ( _mot.Rows[0].Label.InvokeRequired)
			{
				_mot.Rows[0].Label.Invoke( new MethodInvoker(
				  delegate()
				  {
					  Select(mop);
				  }));
				return;
			}

			// The previously selected option goes back to the normal or inactive color, depending
			// on Enabled.
			if ( _mot.Selected != null)
				_mot.Selected.Label.ForeColor = _mot.Selected.Enabled ? Support.DataManipulation.SumoSettings.ModelOptionColors.Col_Normal : Support.DataManipulation.SumoSettings.ModelOptionColors.Col_Inactive;
			_mot.Selected = mop;
			if ( _mot.Selected != null)
				_mot.Selected.Label.ForeColor = Support.DataManipulation.SumoSettings.ModelOptionColors.Col_Selected;

			if ( _mot.StatusLabel != null)
				LanguageSupport.Instance().AddControl( _mot.StatusLabel, LanguageSupport.ToolStripStatusLabelText,
					mop == null ? "" : "@TR_MODELOPTION_SHORT_" + _mot.TranslatedName + "_" + mop.Symbol.ToUpperInvariant());

			if ( mop != null)
				ParseCommand( mop, mop.Value);
			// Runs even when mop is null. The collection may then execute more of these commands,
			// and its guard flag stops nested passes.
			_mot.Owner.SelectionChanged();
		}

		public override void Execute()
		{
			Select(_new);
		}

		public override void Redo()
		{
			Select(_new);
		}

		public override void Undo()
		{
			Select(_old);
		}

		/// <summary>
		/// A rebuild-needing change also belongs to the model-modifying context. A change within
		/// the same build group matches only null, the plant-modifying context or its own Context.
		/// </summary>
		public override bool InContext(object context)
		{
			if ( _rebuild)
			{
				if ( Support.DataManipulation.Constants.UndoManager.ModelModifyingCommand == context)
					return true;
				else
					return base.InContext(context);
			}
			else
			{
				if ( context == null || context == Support.DataManipulation.Constants.UndoManager.PlantModifyingCommand || context == this.Context)
					return true;
				return false;
			}
		}

		public override string Message()
		{
			// The undo text names the new option's label, or "null" when the selection was
			// cleared.
			return LanguageSupport.Instance().Translate("@TR_UNDO_MODELOPTION", _new == null ? "null" : _new.Label.Text);
		}
	}
}
