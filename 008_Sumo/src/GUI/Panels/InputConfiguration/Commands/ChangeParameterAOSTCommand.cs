/*
 * Undoable switch of a parameter's AvailableOnSimulateTab flag that keeps
 * GSE.Simulate.ParameterSelection in step: true adds the parameter together with its unit and
 * model, and false removes it. The old flag is read at construction, and Undo reapplies it the
 * same way.
 */
using Sumo.GUI.Basic.Drawingboards.Commands;
using Sumo.Logic.Models;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using SumoOpc;
using AlriBex.Support;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    internal class ChangeParameterAOSTCommand : ProjectModifyingCommand
    {
        Parameter _param;
        bool _oldval, _newval;

        Model _model;
        ProcUnit _unit;

        public ChangeParameterAOSTCommand(Model model, ProcUnit pu, Parameter param, bool aost)
            : base(GSE.Project)
        {
            _param = param;
            _oldval = param.AvailableOnSimulateTab;
            _newval = aost;
            _param = param;

            _model = model;
            _unit = pu;
        }

        /// <summary>
        /// Remove gets only the parameter, while Add also needs the unit and model captured in the
        /// constructor.
        /// </summary>
        void RefreshParameterSelection(bool val)
        {
            if (val)
            {
                GSE.Simulate.ParameterSelection.Add(_unit, _model, _param);
            }
            else
            {
                GSE.Simulate.ParameterSelection.Remove(_param);
            }
        }

        public override void Execute()
        {
            _param.AvailableOnSimulateTab = _newval;
            RefreshParameterSelection(_newval);
        }

        /// <summary>
        /// Redo is exactly Execute.
        /// </summary>
        public override void Redo()
        {
            Execute();
        }

        public override void Undo()
        {
            _param.AvailableOnSimulateTab = _oldval;
            RefreshParameterSelection(_oldval);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate(_newval ? "@TR_GUI_UNDO_PARAMETERAOSTCHANGE_ON" : "@TR_GUI_UNDO_PARAMETERAOSTCHANGE_OFF", _param.Name);
        }

    }
}
