namespace Sumo.GUI.Basic.EquationDefinitions.Commands
{
    #region Imports
    using System.Collections.Generic;
    using Sumo.GUI.Basic.EquationDefinitions.Generalized;
    using Sumo.Logic;
    using Sumo.Logic.Projects;
    using Sumo.Logic.Projects.V1;
    using Sumo.Support.Conversion;
    using Sumo.Support.DataManipulation;
    #endregion
    
    /// <summary>
    /// Command for clearing the marks of the tab.
    /// </summary>
    internal class ClearMarksCommand : PlantModifyingCommand
    {
        /// <summary>
        /// The tab.
        /// </summary>
        private GeneralEquation _tab;

        /// <summary>
        /// The prototype of the mark.
        /// </summary>
        private IEqMark _prototype;

        /// <summary>
        /// The elements before clearing the marks.
        /// </summary>
        private List<EqUnitOrPort> _elements = new List<EqUnitOrPort>();

        /// <summary>
        /// Initializes a new instance of the ClearMarksCommand class
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="prototype">The prototype.</param>
        /// <param name="tab">The tab.</param>
        public ClearMarksCommand(BasicProject project, IEqMark prototype, GeneralEquation tab)
            : base(project)
        {
            _tab = tab;
            _prototype = prototype;
        }

        /// <summary>
        /// Executes the command
        /// </summary>
        public override void Execute()
        {
            // The list is rebuilt on every run, so a redo records the elements marked at that
            // moment, not those from the first execute.
            _elements.Clear();
            // Only the marks stored under this prototype are touched; marks of other prototypes on
            // the same tab stay as they are.
            foreach (IEqMark mark in _tab.Marks[_prototype])
            {
                // The attached element is recorded before Detach, so undo can still find it
                // afterwards.
                _elements.Add(mark.AttachedTo);
                mark.Detach();
            }
            
            // The marks are cleared only after the loop, because removing them from the collection
            // while it is being enumerated would throw.
            _tab.Marks[_prototype].Clear();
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
            foreach (EqUnitOrPort element in _elements)
            {
                // Undo adds fresh clones of the prototype rather than the detached marks, so the
                // restored marks are new objects.
                _tab.Marks[_prototype].Add(_prototype.CloneToAttached(element));
            }
            // Parameters are set up again after the marks change, both here and in Execute, so the
            // page matches the restored marks.
            _tab.Page.SetupParameters();
        }

        /// <summary>
        /// Returns the message to present to the user
        /// </summary>
        /// <returns>The message to present to the user</returns>
        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_MARKSCLEARED", _prototype.TranslatedName);
        }

         /// <remarks>
        /// ControlModifyingCommand is special,
        /// it is not associated with any particular control, it affects any control because it scans the entire GUI.
        /// </remarks>
        public override bool InContext(object context)
        {
            // Matching the ControlModifyingCommand context ties this command to every control,
            // which fits because the parameter set-up affects the whole page.
            if (context == Constants.UndoManager.ControlModifyingCommand)
            {
                return true;
            }

            if (context == _tab || context == _prototype)
            {
                return true;
            }

            return base.InContext(context);
        }
    }
}
