/*
 * Undoable command for picking an option in one of a unit's model-driven GUI groups, which can
 * make the model choose a different prototype for the unit. Execute records every GUI group's
 * selection, applies the new one, marks the unit auto-chosen and asks the model for a prototype.
 * When the component name differs, a ChangeProcessUnitCommand swaps the unit in its parent table.
 * Undo restores the recorded selections, re-chooses, swaps back if needed and reapplies the old
 * selections on whichever unit the table now holds.
 */
using System;
using System.Collections.Generic;
using Sumo.Logic.Projects;
using Sumo.Logic.Plants;
using Sumo.Support.EventArguments;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Panels.PlantConfiguration.Commands
{
	class ChangePUOption : PlantModifyingCommand
	{
		ProcUnit _pu;
		/// <summary>
		/// Msg1 names the GUI group and Msg2 the value key chosen within it.
		/// </summary>
		DoubleStringEventArgs _e;
		Dictionary<string, AttributeGroupEntry> _oldselected = new Dictionary<string, AttributeGroupEntry>();
		ProcUnit _new;

		public ChangePUOption(Logic.Projects.V1.BasicProject project, ProcUnit pu, DoubleStringEventArgs e)
			: base(project)
		{
			_pu = pu;
			_e = e; 
		}

		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_CHANGEPUOPTION", _pu.VisibleName);
		}

		public override void Execute()
		{
			// Cleared so that Redo, which simply calls Execute again, records a fresh snapshot.
			_oldselected.Clear();
			foreach (KeyValuePair<string, AttributeGroup> kv in _pu.ModelBased.GUIGroups)
			{
				_oldselected[kv.Key] = kv.Value.Selected;
			}

			_pu.ModelBased.GUIGroups[_e.Msg1].Selected = _pu.ModelBased.GUIGroups[_e.Msg1].Values[_e.Msg2];
            _pu.AutoChosenPU = true;


            Dictionary<string, Attribute<string>> dummy;
            // Only the chosen prototype is used; the out dictionary is ignored.
            ProcUnit a = _pu.ModelBased.ChoosePrototype(_pu.Parent, out dummy);
            if (a.Shared.CompName != _pu.Shared.CompName)
            {
                ChangeProcessUnitCommand c = new ChangeProcessUnitCommand(this._project, this._pu, a, true);
                c.Execute();
            }

            // Re-read from the table because the swap may have stored a different unit under the
            // same identifier. The choice is then also applied to that unit's own attribute group.
            _new = _pu.Parent.Units[_pu.Identifier];
            _new.Attributes.AttributeGroups[_e.Msg1].Selected = _new.Attributes.AttributeGroups[_e.Msg1].Values[_e.Msg2];
		}

		public override void Undo()
		{
			foreach (KeyValuePair<string, AttributeGroup> kv in _pu.ModelBased.GUIGroups)
			{
				kv.Value.Selected = _oldselected[kv.Key];
			}

            _pu.AutoChosenPU = true;

            Dictionary<string, Attribute<string>> dummy;
            ProcUnit a = _pu.ModelBased.ChoosePrototype(_pu.Parent, out dummy);
            // Compared against _new, the unit Execute left in the table, because _pu may no longer
            // be the one stored there.
            if (a.Shared.CompName != _new.Shared.CompName)
            {
                ChangeProcessUnitCommand c = new ChangeProcessUnitCommand(this._project, this._new, a, true);
                c.Execute();
            }

            // Read back from the table because the swap may have put another object there.
            ProcUnit cur = _pu.Parent.Units[_pu.Identifier];
            foreach (KeyValuePair<string, AttributeGroup> kv in _pu.ModelBased.GUIGroups)
            {
                // Entries are matched by Symbol because cur may be a different unit whose groups
                // hold their own entry objects.
                cur.Attributes.AttributeGroups[kv.Key].Selected = cur.Attributes.AttributeGroups[kv.Key].Values[_oldselected[kv.Key].Symbol];
            }
		}

		public override void Redo()
		{
			Execute();
		}
	}
}
