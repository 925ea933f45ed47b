/*
 * Undoable command that switches the display unit of one output row in a table tab, keeping the
 * unit the row had before so it can be put back.
 */
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.Tables.Commands
{
    class ChangeUnitCommand : OutputTabModifyingCommand
    {
        string _new;
        string _old;
        OutputRow _row;

        public ChangeUnitCommand(TableTab tab, OutputRow row, string newunit)
            : base(tab)
        {
            _new = newunit;
            // The old unit is read when the command is built, so Undo restores the unit the row
            // had at construction time, not at Execute time.
            _old = row.CurrentUnit;
            _row = row;
        }

        public override void Execute()
        {
            _row.CurrentUnit = _new;
        }

        public override void Undo()
        {
            _row.CurrentUnit = _old;
        }

        public override void Redo()
        {
            // Same as Execute; the row itself stores the unit, so nothing else needs to be redone.
            _row.CurrentUnit = _new;
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_TABLE_COMMAND_UNIT_CHANGE");
        }
    }
}
