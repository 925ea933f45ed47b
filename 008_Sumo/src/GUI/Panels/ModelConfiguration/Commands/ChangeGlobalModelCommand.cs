/*
 * Switches a plant table's global model as an undoable command and carries tuned values over to
 * it. Execute and Redo install the new model first. They then copy values from the old model, read
 * from ModelPalette by name, into the new model by matching symbol. Per-unit overrides stored
 * under the old model's name are copied the same way. Undo only puts the old model back.
 */
using Sumo.Logic.Models;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using System.Collections.Generic;


namespace Sumo.GUI.Panels.ModelConfiguration.Commands
{
    internal class ChangeGlobalModelCommand : PlantModifyingCommand
    {
        private Model _old, _new;
        private WorkingTable _table;

        public ChangeGlobalModelCommand(BasicProject project, WorkingTable table, Model oldModel, Model newModel) : base(project)
        {
            _table = table;
            _old = oldModel;
            _new = newModel;
        }

        private void CopyModelParameters(string from)
        {

            //model params
            foreach (Parameter p in ModelPalette.Instance().GetModel(from).Parameters.ParameterByKey.Values)
            {
                // Only non-default values are copied, and only when the new model has a parameter
                // with the same symbol. Symbols unique to either model are skipped.
                if (p.Value != p.DefaultValue && _table.GlobalModel.Parameters.ParameterBySymbol.ContainsKey(p.Symbol))
                {
                    Parameter target = _table.GlobalModel.Parameters.ParameterBySymbol[p.Symbol];
                    target.Value = p.Value;
                    target.View = null;
                }
            }
            //local model params

            foreach (ProcUnit pu in _table.Units.Values)
            {
                // CustomModelParameters is keyed by model name, so only overrides recorded under
                // the old model's name are carried over.
                if (pu.CustomModelParameters.ContainsKey(from))
                {
                    foreach (KeyValuePair<Parameter, Parameter> k in pu.CustomModelParameters[from])
                    {
                        if (_table.GlobalModel.Parameters.ParameterBySymbol.ContainsKey(k.Key.Symbol))
                        {
                            Parameter target = _table.GlobalModel.Parameters.ParameterBySymbol[k.Key.Symbol];
                            // A unit with no override for this parameter first gets a clone bound
                            // to it, then the value is written.
                            if (!pu.CustomParameters.ContainsKey(target))
                            {
                                pu.CustomParameters[target] = target.Clone(pu);
                            }
                            pu.CustomParameters[target].Value = k.Value.Value;
                        }
                    }
                }
            }

        }

        public override void Execute()
        {
            // The new model must be set first, because CopyModelParameters writes into
            // _table.GlobalModel.
            _table.GlobalModel = _new;
            CopyModelParameters(_old.Name);
        }

        public override void Redo()
        {

            _table.GlobalModel = _new;
            CopyModelParameters(_old.Name);
        }


        public override void Undo()
        {
            // Values already copied into the new model and unit overrides are not reverted.
            _table.GlobalModel = _old;
        }


        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_GLOBALMODELCHANGE", _new.Name, _old.Name);
        }

        public override bool InContext(object context)
        {
            if (context == Support.DataManipulation.Constants.UndoManager.ModelModifyingCommand)
            {
                return true;
            }
            return base.InContext(context);
        }


    }

}
