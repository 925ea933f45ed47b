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
    /// Command for a sum.
    /// </summary>
    internal class ModifyEqSumCommand : PlantModifyingCommand
    {
        /// <summary>
        /// The sum.
        /// </summary>
        private EqSum _sum;

        /// <summary>
        /// The new elements.
        /// </summary>
        private List<IEqElement> _new;

        /// <summary>
        /// The old elements.
        /// </summary>
        private List<IEqElement> _old;

        /// <summary>
        /// Initializes a new instance of the ModifyEqSumCommand class.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="sum">The sum.</param>
        /// <param name="lnew">The new elements.</param>
        /// <param name="lold">The old elements.</param>
        public ModifyEqSumCommand(BasicProject project, EqSum sum, List<IEqElement> lnew, List<IEqElement> lold)
            : base(project)
        {
            this._sum = sum;
            // The lists are copied, so later edits to the caller's lists do not alter what execute
            // or undo restores.
            this._new = lnew.ToList();
            this._old = lold.ToList();
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute()
        {
            // Unlike ModifyEqListCommand, this command raises no change notification after
            // swapping the elements.
            _sum.Elements.Clear();
            _sum.Elements.AddRange(_new);
        }
        
        /// <summary>
        /// Redoes the command.
        /// </summary>
        public override void Redo()
        {
            _sum.Elements.Clear();
            _sum.Elements.AddRange(_new);
        }

        /// <summary>
        /// Undoes the command.
        /// </summary>
        public override void Undo()
        {
            _sum.Elements.Clear();
            // Undo puts back the elements exactly as they were copied when the command was built.
            _sum.Elements.AddRange(_old);
        }

        /// <summary>
        /// Returns the message to present to the user.
        /// </summary>
        /// <returns>The message to present to the user.</returns>
        public override string Message()
        {
            return LanguageSupport.Instance().Translate("--modify eq sum--");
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
