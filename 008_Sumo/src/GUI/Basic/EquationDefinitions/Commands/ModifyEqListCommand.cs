namespace Sumo.GUI.Basic.EquationDefinitions.Commands
{
    #region Imports
    using System.Collections.Generic;
    using System.Linq;
    using Sumo.GUI.Basic.EquationDefinitions.Generalized;
    using Sumo.Logic;
    using Sumo.Logic.Projects;
    using Sumo.Logic.Projects.V1;
    using Sumo.Support.Conversion;
    using Sumo.Support.DataManipulation;
    #endregion

    /// <summary>
    /// Command for a list.
    /// </summary>
    internal class ModifyEqListCommand : PlantModifyingCommand
    {
        /// <summary>
        /// The sum.
        /// </summary>
        private EqList _sum;

        /// <summary>
        /// The new elements.
        /// </summary>
        private List<EqUnitOrPort> _new;

        /// <summary>
        /// The old elements.
        /// </summary>
        private List<EqUnitOrPort> _old;

        /// <summary>
        /// Initializes a new instance of the ModifyEqListCommand class.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="sum">The sum.</param>
        /// <param name="lnew">The new elements.</param>
        /// <param name="lold">The old elements.</param>
        public ModifyEqListCommand(BasicProject project, EqList sum, List<EqUnitOrPort> lnew, List<EqUnitOrPort> lold)
            : base(project)
        {
            this._sum = sum;
            // The lists are copied, so later edits to the caller's lists do not change what
            // execute or undo restores.
            this._new = lnew.ToList();
            this._old = lold.ToList();
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute()
        {
            // The elements are replaced in place, so anything holding a reference to the Elements
            // list sees the change.
            _sum.Elements.Clear();
            _sum.Elements.AddRange(_new);
            // TargetChanged gets the list that was replaced, so listeners can compare the old and
            // new contents; undo passes the new list in the same role.
            _sum.TargetChanged.Invoke(_sum, _old);
        }
        
        /// <summary>
        /// Redoes the command.
        /// </summary>
        public override void Redo()
        {
            _sum.Elements.Clear();
            _sum.Elements.AddRange(_new);
            _sum.TargetChanged.Invoke(_sum, _old);
        }

        /// <summary>
        /// Undoes the command.
        /// </summary>
        public override void Undo()
        {
            _sum.Elements.Clear();
            _sum.Elements.AddRange(_old);
            _sum.TargetChanged.Invoke(_sum, _new);
        }

        /// <summary>
        /// Returns the message to present to the user.
        /// </summary>
        /// <returns>The message to present to the user.</returns>
        public override string Message()
        {
            // The key is passed as it stands, so the message depends on what the translator
            // returns for it.
            return LanguageSupport.Instance().Translate("--modify eq list--");
        }

        public override bool InContext(object context)
        {
            if (context == _sum)
            {
                return true;
            }

            return base.InContext(context);
        }
    }
}
