/*
 * Undoable command that marks a target unit or port in a general equation. Execute clones the
 * prototype mark attached to the target, files the clone under that prototype in the tab's mark
 * lists and refreshes the page's parameters. Undo detaches and removes that clone, then refreshes
 * again. The command reports itself relevant to the tab, the prototype, the mark, the target or
 * the generic control-modifying context.
 */
using System.Collections.Generic;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.Support.Undomanager;
using Sumo.Support.Conversion;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Logic;

namespace Sumo.GUI.Basic.EquationDefinitions.Commands
{
    class AddMarkCommand : PlantModifyingCommand
    {
        #region fields

        GeneralEquation _tab;
        EqUnitOrPort _target;
        IEqMark _mark;
        IEqMark _prototype;
        #endregion fields

        public AddMarkCommand(BasicProject project, EqUnitOrPort target, IEqMark prototype, GeneralEquation tab)
            : base(project)
        {
            _tab = tab;
            _prototype = prototype;
            _target = target;
        }

        public override void Execute()
        {
            // Redo reruns this, so each redo makes a new clone; _mark always holds the latest one,
            // which is the one Undo removes.
            _mark = _prototype.CloneToAttached(_target);
            _tab.Marks[_prototype].Add(_mark);
            _tab.Page.SetupParameters();
        }

        public override void Redo()
        {
            Execute();
        }

        public override void Undo()
        {
            _mark.Detach();
            _tab.Marks[_prototype].Remove(_mark);
            _tab.Page.SetupParameters();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_ELEMENTMARKED", _target.Name,_prototype.TranslatedName);
        }

        public override bool InContext(object context)
        {
            if (context == Sumo.Support.DataManipulation.Constants.UndoManager.ControlModifyingCommand)
                return true;
            if (context == _tab || context == _prototype || context == _mark || context == _target)
                return true;

            return base.InContext(context);
        }
    }
}
