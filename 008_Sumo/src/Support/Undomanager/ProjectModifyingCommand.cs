using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;

namespace Sumo.Logic.Projects
{
    /// <summary>
    ///     A Class to encapsule UndoableCommand that modify the project only. It implements InContext()
    /// </summary>
    internal abstract class ProjectModifyingCommand : UndoableCommandBase
    {
        /// <summary>
        ///     The _project is the project we add the command for. (one undo managed per BasicProject)
        /// </summary>
        protected BasicProject _project;

        /// <summary>
        ///     The Constructor
        /// </summary>
        /// <param name="project">The project for which the command is relevant</param>
        public ProjectModifyingCommand(BasicProject project)
        {
            // Undo history is kept per BasicProject, so the command holds the project it was made
            // for.
            _project = project;
        }

        /// <summary>
        ///     Tell if this command should be undone or executed with a ProjectModifyingCommand event
        /// </summary>
        /// <param name="context"> The context sent from the Undomanager.InvokContext(string currentContext) method</param>
        /// <returns>
        ///     True if context is UndoManager.ProjectModifyingCommand and false otherwise.
        /// </returns>
        public override bool InContext(object context)
        {
            // Context is object, so == compares references, and callers must pass the same
            // constant instance. Only the project context matches here, so these commands are left
            // out when the plant context is requested.
            if (context == Constants.UndoManager.ProjectModifyingCommand) { return true; }
            return base.InContext(context);
        }
    }
}
