using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;

namespace Sumo.Logic.Projects
{
    /// <summary>
    ///     A Class to encapsule UndoableCommand that modify plant. It implements InContext(object context)
    /// </summary>
    internal abstract class PlantModifyingCommand : UndoableCommandBase
    {
        /// <summary>
        ///     The _project is the project we add the command for. (one undo managed per BasicProject)
        /// </summary>
        protected BasicProject _project;

        /// <summary>
        ///     The constructor.
        /// </summary>
        /// <param name="project"></param>
        public PlantModifyingCommand(BasicProject project)
        {
            // Undo history is kept per BasicProject, so the command holds the project it was made
            // for.
            _project = project;
        }
        /// <summary>
        ///     Tell if this command should be undone or executed with a PlantModifyingCommand event
        /// </summary>
        /// <param name="context"> The context sent from the Undomanager.InvokContext(string currentContext) method</param>
        /// <returns>
        ///     True if context is UndoManager.PlantModifyingCommand and false otherwise.
        /// </returns>
        public override bool InContext(object context)
        {
            // Context is object, so == compares references, and callers must pass the same
            // constant instance. Plant edits also match the project context, so they are included
            // whenever project-modifying commands are selected.
            if (context == Constants.UndoManager.PlantModifyingCommand || context == Constants.UndoManager.ProjectModifyingCommand) { return true; }
            return base.InContext(context);
        }
    }
}
