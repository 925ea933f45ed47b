namespace Sumo.GUI.Basic.EquationDefinitions.Commands
{
    #region Imports
    using Sumo.GUI.Basic.EquationDefinitions.Generalized;
    using Sumo.Logic;
    using Sumo.Logic.Projects;
    using Sumo.Logic.Projects.V1;
    using Sumo.Support.Conversion;
    using Sumo.Support.DataManipulation;
    #endregion

    /// <summary>
    /// Command for removing a mark of the tab.
    /// </summary>
    internal class RemoveMarkCommand : PlantModifyingCommand
    {
        /// <summary>
        /// The tab.
        /// </summary>
        private GeneralEquation _tab;

        /// <summary>
        /// The target.
        /// </summary>
        private EqUnitOrPort _target;

        /// <summary>
        /// The Prototype of the mark.
        /// </summary>
        private IEqMark _prototype;

        /// <summary>
        /// Initializes a new instance of the RemoveMarkCommand class
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="target">The target.</param>
        /// <param name="prototype">The prototype.</param>
        /// <param name="tab">The tab.</param>
        public RemoveMarkCommand(BasicProject project, EqUnitOrPort target, IEqMark prototype, GeneralEquation tab)
            : base(project)
        {
            _tab = tab;
            _prototype = prototype;
            _target = target;
        }

        /// <summary>
        /// Gets the mark.
        /// </summary>
        /// <returns>The mark.</returns>
        private IEqMark GetMark()
        {
            // The first mark attached to the target is taken; if none is found, null is returned.
            foreach (IEqMark mark in _tab.Marks[_prototype])
            {
                if (mark.AttachedTo == _target)
                {
                    return mark;
                }
            }

            return null;
        }

        /// <summary>
        /// Executes the command
        /// </summary>
        public override void Execute()
        {
            // Execute assumes a mark for this target exists; if GetMark returns null, Detach
            // throws.
            IEqMark mark = this.GetMark();

            mark.Detach();
            // The mark is detached before it is removed from the collection, the same order
            // ClearMarksCommand uses.
            _tab.Marks[_prototype].Remove(mark);
            _tab.Page.SetupParameters();
        }
        
        /// <summary>
        /// Redoes the command
        /// </summary>
        public override void Redo()
        {
            this.Execute();
        }

        /// <summary>
        /// Undoes the command
        /// </summary>
        public override void Undo()
        {
            // Undo attaches a new clone of the prototype to the target rather than restoring the
            // removed mark object.
            _tab.Marks[_prototype].Add(_prototype.CloneToAttached(_target));
            _tab.Page.SetupParameters();
        }

        /// <summary>
        /// Returns the message to present to the user
        /// </summary>
        /// <returns>The message to present to the user</returns>
        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_MARKREMOVED", _target.Name, _prototype.TranslatedName);
        }

         /// <remarks>
        /// ControlModifyingCommand is special,
        /// it is not associated with any particular control, it affects any control because it scans the entire GUI.
        /// </remarks>
        public override bool InContext(object context)
        {
            if (context == Constants.UndoManager.ControlModifyingCommand)
            {
                return true;
            }

            // The command also matches its target, so a context check on that unit or port
            // includes this removal.
            if (context == _tab || context == _prototype || context == _target)
            {
                return true;
            }

            return base.InContext(context);
        }
    }
}
