/*
 * Base for undoable commands that act on one output tab: it binds the command to the current
 * global project and treats that tab as an extra context in which the command applies.
 */
using Sumo.Logic.Projects;

namespace Sumo.GUI.Charts.Tables.Commands
{
    abstract class OutputTabModifyingCommand : ProjectModifyingCommand
    {
        protected OutputTab _tab;

        public OutputTabModifyingCommand(OutputTab tab)
            : base(GSE.Project)
        {
            _tab = tab;
        }

        public override bool InContext(object context)
        {
            // Compares by reference, so only the very tab object this command was built with
            // matches; any other context is left to the base class.
            return ((object)_tab == context) || base.InContext(context);
        }
    }
}
