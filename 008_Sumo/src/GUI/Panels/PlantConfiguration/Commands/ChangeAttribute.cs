/*
 * Undoable commands that change one setting on a process unit. One sets a boolean unit-level
 * attribute. The other sets the selected entry of an attribute group together with the unit's
 * auto-chosen flag. Each constructor saves the current state, so Undo returns to what was there
 * when the command was built, while Execute and Redo write the same new value.
 */
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Panels.PlantConfiguration.Commands
{
	internal class ChangeAttribute : PlantModifyingCommand
	{
		private ProcUnit _pu;
		private string _att;
		private bool _newval, _oldval;

		public ChangeAttribute(ProcUnit pu, string attribute, bool value)
			: base(pu.Parent.Project)
		{
			_pu = pu;
			_att = attribute;
			_newval = value;

			// The old value is read at construction, not in Execute, so the command must be
			// created before the attribute is changed or Undo would restore the new value.
			_oldval = pu.Attributes.PULevelAttributes[attribute].Value;
		}

		public override void Execute()
		{
			_pu.Attributes.PULevelAttributes[_att].Value = _newval;
		}

		public override void Redo()
		{
			_pu.Attributes.PULevelAttributes[_att].Value = _newval;
		}

		public override void Undo()
		{
			_pu.Attributes.PULevelAttributes[_att].Value = _oldval;
		}

		public override string Message()
		{
            // True and false are translated so the undo label reads in the current language,
            // alongside the unit's visible name and the attribute's display name.
            string value = _newval ? LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_TRUE") : LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_FALSE");
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_CHANGEATTRIBUTE", _pu.VisibleName, _pu.Attributes.PULevelAttributes[_att].Name, value);
		}
	}

	internal class ChangeAttributeGroupSelection : PlantModifyingCommand
	{
		private ProcUnit _pu;
		private string _att;
		private AttributeGroupEntry _newval, _oldval;
		private bool _oldauto, _newauto;

		public ChangeAttributeGroupSelection(ProcUnit pu, string attribute, string value, bool autoselect)
			: base(pu.Parent.Project)
		{
			_pu = pu;
			_att = attribute;
			// The requested entry is looked up by its key in the group's Values. The previous
			// entry and the auto-chosen flag are saved so that Undo restores both together.
			_newval = pu.Attributes.AttributeGroups[attribute].Values[value];
			_oldval = pu.Attributes.AttributeGroups[attribute].Selected;
			_oldauto = pu.AutoChosenPU;
			_newauto = autoselect;
		}

		public override void Execute()
		{
			_pu.Attributes.AttributeGroups[_att].Selected = _newval;
			_pu.AutoChosenPU = _newauto;
		}

		public override void Redo()
		{
			_pu.Attributes.AttributeGroups[_att].Selected = _newval;
			_pu.AutoChosenPU = _newauto;
		}

		public override void Undo()
		{
			_pu.Attributes.AttributeGroups[_att].Selected = _oldval;
			_pu.AutoChosenPU = _oldauto;
		}

		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_CHANGEATTRIBUTEGROUPENTRY", _pu.VisibleName, _pu.Attributes.AttributeGroups[_att].Name, _newval.Name);
		}
	}
}
