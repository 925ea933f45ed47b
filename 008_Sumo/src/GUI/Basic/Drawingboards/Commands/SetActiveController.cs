/*
 * An undoable command that chooses which controller is active for one parameter symbol of a
 * process unit. The constructor records the active flag of every owner that ControlData lists for
 * that symbol. Execute clears all of them and activates the new one, Undo restores the recorded
 * flags, and both then rebuild the parameters view.
 */
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using System.Collections.Generic;

namespace Sumo.GUI.Basic.Drawingboards.Commands
{
    class SetActiveController : ProjectModifyingCommand
    {
        protected Dictionary<IEqMarkOwner, bool> _oldData = new Dictionary<IEqMarkOwner,bool>();
        protected IEqMarkOwner _newActive;
        protected string _symbol;
        protected ProcUnit _pu;
        public SetActiveController(BasicProject project, ProcUnit pu, string param, IEqMarkOwner active):
            base(project)
        {
            _pu = pu;
            _symbol = param;
            _newActive = active;
            foreach (var o in _pu.ControlData.Get(_symbol))
            {
                _oldData[o] = o.GetActive();
            }
        }

        public override void Execute()
        {
            foreach (var o in _pu.ControlData.Get(_symbol))
            {
                o.SetActive(false);
            }
            // A null value leaves the symbol with no active controller; Message shows it as "-".
            if (_newActive != null)
            {
                _newActive.SetActive(true);
            }
            GSE.InputConstants.stv_parameters.Reconstruct();
        }

        public override void Undo()
        {
            foreach (var o in _oldData)
            {
                o.Key.SetActive(o.Value);
            }
            GSE.InputConstants.stv_parameters.Reconstruct();
        }

        public override void Redo()
        {
            // Reruns Execute, which reads the current owner list again instead of using the
            // snapshot.
            Execute();
        }

        public override string Message()
        {
            string name;
            if(_newActive == null) 
            {
                name = "-";
            }
            else 
            {
                name = _newActive.GetBlameName();
            }
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_SETACTIVECONTROLLER",name);
        }
    }
}
