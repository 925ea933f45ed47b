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
    /// Command for dropping an port or unit into a dropArea.
    /// </summary>
    internal class SetTargetEqDropAreaCommand : PlantModifyingCommand
    {
        /// <summary>
        /// The tab.
        /// </summary>
        private GeneralEquation _tab;

        /// <summary>
        /// The new information.
        /// </summary>
        private EqUnitOrPort _target;

        /// <summary>
        /// The old information.
        /// </summary>
        private EqUnitOrPort _oldtarget;

        /// <summary>
        /// The drop area.
        /// </summary>
        private EqDropArea _droparea;

        /// <summary>
        /// Initializes a new instance of the SetTargetEqDropAreaCommand class
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="target">The target.</param>
        /// <param name="droparea">The drop area.</param>
        /// <param name="tab">The tab of the dropArea.</param>
        public SetTargetEqDropAreaCommand(BasicProject project, EqUnitOrPort target, EqDropArea droparea, GeneralEquation tab)
            : base(project)
        {
            _tab = tab;
            _target = target;
            // The previous target is read when the command is built, so it must be created before
            // the drop area changes.
            _oldtarget = droparea.Target;
            _droparea = droparea;
        }

        /// <summary>
        /// Executes the command
        /// </summary>
        public override void Execute()
        {
            // A null target empties the drop area; Message reports this as cleared.
            _droparea.Target = _target;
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
            // Undo may restore null when the drop area was empty before.
            _droparea.Target = _oldtarget;
        }

        /// <summary>
        /// Returns the message to present to the user
        /// </summary>
        /// <returns>The message to present to the user</returns>
        public override string Message()
        {
            // A null target means the area was cleared, so the message uses the cleared key, which
            // does not need the target's name.
            if (_target != null)
            {
                return LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_DROPPED", _droparea.Name, _target.Name);
            }
            else
            {
                return LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_CLEARED", _droparea.Name);
            }
        }

        public override bool InContext(object context)
        {
            // Unlike the mark commands, this command does not match the ControlModifyingCommand
            // context.
            if (context == _tab || context == _target || context == _droparea)
            {
                return true;
            }

            return base.InContext(context);
        }
    }
}
