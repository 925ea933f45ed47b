/*
 * Undoable commands for the model configuration panel: changing the gas phase string, changing a
 * global parameter, setting a per-unit override of a parameter, and removing that override. Each
 * command captures the old value when it is constructed, applies the new value in Execute and
 * Redo, and restores the old value in Undo. The parameter commands then push the change to a
 * loaded engine through Parameter.GetCoreCommand. When the parent is a SumoFinalTableView, they
 * also sync the parameter's View and refresh the table. The local commands use a _recompile flag
 * to decide between sending a single engine command and reporting a plant change.
 */
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using UndoManager = Sumo.Support.DataManipulation.Constants.UndoManager;
using System.Collections.Generic;
using Sumo.GUI.Basic.TableViews;
using Sumo.Engine;
using Sumo.Support;
using Sumo.Logic.Models;
using static Sumo.Logic.Projects.V1.BasicProject;

namespace Sumo.GUI.Panels.ModelConfiguration.Commands
{
    internal class ChangeGasPhaseCommand : PlantModifyingCommand
    {
        private string _oldvalue, _newvalue;
        private WorkingTable _table;

        public ChangeGasPhaseCommand(WorkingTable table, string newvalue) : base(table.Project)
        {
            _oldvalue = table.GasPhase;
            _newvalue = newvalue;
            _table = table;
        }

        public override void Execute()
        {
            _table.GasPhase = _newvalue;
        }

        public override void Redo()
        {
            _table.GasPhase = _newvalue;
        }

        public override void Undo()
        {
            _table.GasPhase = _oldvalue;
        }

        public override string Message()
        {
            // The translation key is built from the new value upper-cased, so every gas phase
            // value needs its own key.
            return LanguageSupport.Instance().Translate("@TR_MODELSETUP_UNDO_GASPHASE_" + _newvalue.ToUpperInvariant());
        }

    }

    internal class ChangeGlobalParameterCommand : ProjectModifyingCommand
    {
        private Parameter _param;
        private string _oldval;
        private double _newval;
        private object _parent;
        private ProtoEngine _engine;
        private Logic.Models.Model _model;

        public ChangeGlobalParameterCommand(BasicProject project, Logic.Models.Model model, Parameter param, double value, object parent, Sumo.Engine.ProtoEngine engine) : base(project)
        {
            _param = param;
            _oldval = param.Value;
            _newval = value;
            _parent = parent;
            _param = param;
            _engine = engine;
            _model = model;
        }

        protected void UpdateEngine()
        {

            GSE.Logger.LogDebug("CORE_COMMUNICATION", "Set parameter value. Known name: '" + _param.SumoName + "'");
            // A parameter with no engine name gets one rebuilt from the model name and symbol. The
            // whole collection is then logged so the gap can be traced.
            if (string.IsNullOrWhiteSpace(_param.SumoName))
            {
                _param.SumoName = "Sumo__Plant__param__" + Sumo.Support.Conversion.HumanToAsciiConversion.Translate(_model.Name + "__" + _param.Symbol, "_");
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Recovered name:" + _param.SumoName);
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "EMPTY PARAMETER NAME");
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Key\tSymbol\tName\tRule\tSumoName\tEnabled");
                foreach (KeyValuePair<string, Parameter> x in _param.Collection.ParameterByKey)
                {
                    GSE.Logger.LogDebug("CORE_COMMUNICATION", string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", x.Key, x.Value.Symbol, x.Value.Name, x.Value.Rule, x.Value.SumoName, x.Value.Disabled ? "-" : "+"));
                }
            }
            if (_engine.IsModelLoaded)
            {
                var str = _param.GetCoreCommand(false);
                // An empty command string means nothing has changed since the last send, so
                // nothing goes to the engine.
                if (!string.IsNullOrEmpty(str))
                {
                    _engine.SendCommand(str);
                    GSE.Logger.LogDebug("CORE_COMMUNICATION", "Command sent");
                    foreach(KeyValuePair<int, ProcUnit> kvp in _project.Plant.Units)
                    {
                        // Units that have other overrides but none for this parameter still hold
                        // their own copy of it in the engine. Each such copy is sent the new
                        // global value. For unit "U1", model "M" and symbol "k", the name before
                        // translation is Sumo__Plant__U1__param__M__k.
                        if (kvp.Value.CustomParameters.Count > 0 && (!kvp.Value.CustomParameters.ContainsKey(_param)))
                        {
                            string sumoname2 = Sumo.Support.Conversion.HumanToAsciiConversion.Translate($"Sumo__Plant__{kvp.Value.CalculatedSumoName}__param__{_model.Name}__{_param.Symbol}", "_");
                            _engine.SendCommand($"set {sumoname2} {_param.Value};");
                        }
                    }
                }
                else
                {
                    GSE.Logger.LogDebug("CORE_COMMUNICATION", "No change since last send");
                }
            }
            else
            {

                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Model is not yet loaded");
            }
        }

        public override void Execute()
        {
            // A value equal to the default is stored as the exact default string rather than
            // reformatted. String comparisons against DefaultValue, such as the one in
            // ChangeGlobalModelCommand, then treat it as unchanged.
            if (_newval == AlriBex.Support.SumoConverter.ToDouble(_param.DefaultValue))
            {
                _param.Value = _param.DefaultValue;
            }
            else
            {
                _param.Value = AlriBex.Support.SumoConverter.ToString(_newval);
            }
            UpdateEngine();
        }

        public override void Redo()
        {
            Execute();
            // Only Redo and Undo update the View value; Execute leaves the view as it is.
            if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
            {

                _param.View.Value = _newval;
                ((SumoFinalTableView)_parent).RefreshData();
            }
        }

        public override void Undo()
        {
            _param.Value = _oldval;
            if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
            {
                _param.View.Value = AlriBex.Support.SumoConverter.ToDouble(_oldval);
                ((SumoFinalTableView)_parent).RefreshData();
                ((SumoFinalTableView)_parent).Refresh();
            }
            UpdateEngine();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PARAMETERCHANGE", _param.Name);
        }
    }

    internal class ChangeLocalParameterCommand : ProjectModifyingCommand
    {
        private Parameter _parentparam, _param;
        private string _oldval;
        private double _newval;
        private object _parent;
        private ProtoEngine _engine;
        private ProcUnit _pu;
        private bool _recompile;

        public ChangeLocalParameterCommand(BasicProject project, ProcUnit pu, Parameter parentparam, double value, object parent, Sumo.Engine.ProtoEngine engine) : base(project)
        {
            _parentparam = parentparam;
            _pu = pu;
            // Null marks that the unit had no override for this parameter before this command.
            _oldval = pu.CustomParameters.ContainsKey(_parentparam) ? pu.CustomParameters[_parentparam].Value : null;
            _newval = value;
            _parent = parent;
            _engine = engine;
            // A new override adds a variable the loaded engine does not have yet. Such a command
            // therefore reports a plant change instead of sending a set command.
            _recompile = _oldval == null;
        }

        protected void UpdateEngine()
        {
            GSE.Logger.LogDebug("CORE_COMMUNICATION", "Set parameter value. Known name: '" + _param.SumoName + "'");
            if (_engine.IsModelLoaded)
            {
                var str = _param.GetCoreCommand(false);
                if (!string.IsNullOrEmpty(str))
                {
                    _engine.SendCommand(str);
                    GSE.Logger.LogDebug("CORE_COMMUNICATION", "Command sent");
                }
                else
                {
                    GSE.Logger.LogDebug("CORE_COMMUNICATION", "No change since last send");
                }
            }
            else
            {

                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Model is not yet loaded");
            }
        }

        public override void Execute()
        {
            // The first override for this parameter on this unit is a clone of the global
            // parameter. It gets a unit-specific engine name built from the unit's full name, the
            // global model name and the symbol.
            if (!_pu.CustomParameters.ContainsKey(_parentparam))
            {
                _pu.CustomParameters[_parentparam] = _parentparam.Clone(_pu);
                _pu.CustomParameters[_parentparam].SumoName = Sumo.Support.Conversion.HumanToAsciiConversion.Translate($"Sumo__Plant__{_pu.GetFullName()}__param__{_project.Plant.GlobalModel.Name}__{_parentparam.Symbol}", "_");
            }
            // _param is assigned only here, so UpdateEngine and Undo depend on Execute having run
            // first.
            _param = _pu.CustomParameters[_parentparam];

            if (_newval == AlriBex.Support.SumoConverter.ToDouble(_param.DefaultValue))
            {
                _param.Value = _param.DefaultValue;
            }
            else
            {
                _param.Value = AlriBex.Support.SumoConverter.ToString(_newval);
            }

            if (!_recompile)
            {
                UpdateEngine();
            }
        }

        public override void Redo()
        {
            Execute();
            if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
            {

                _param.View.Value = _newval;
                ((SumoFinalTableView)_parent).RefreshData();
            }
        }

        public override void Undo()
        {
            _param.Value = _oldval;
            if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
            {
                _param.View.Value = (_oldval==null)?AlriBex.Support.SumoConverter.ToDouble(_param.DefaultValue):AlriBex.Support.SumoConverter.ToDouble(_oldval);
                ((SumoFinalTableView)_parent).RefreshData();
                ((SumoFinalTableView)_parent).Refresh();
            }
            // A new override is undone by flagging the plant as modified; an existing one is reset
            // in the engine directly.
            if(_recompile)
            {
                _project.OnPlantModified();
            }
            else
            UpdateEngine();
            // The override is removed only after the view and engine steps, since both still read
            // _param.
            if(_oldval==null)
            {
                _pu.CustomParameters.Remove(_parentparam);
            }
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PARAMETERCHANGE", _parentparam.Name);
        }
        public override bool InContext(object context)
        {
            if (_recompile && context == UndoManager.PlantModifyingCommand)
            { return true; }
            return base.InContext(context);
        }
    }

    internal class RemoveLocalParameterCommand : ProjectModifyingCommand
    {
        private Parameter _parentparam,_param;
        private string _oldvalue;
        private object _parent;
        private ProtoEngine _engine;
        private ProcUnit _pu;
        private bool _recompile;

        public RemoveLocalParameterCommand(BasicProject project, ProcUnit pu, Parameter parentparam, object parent, Sumo.Engine.ProtoEngine engine) : base(project)
        {
            // The indexer requires the unit to already have an override for parentparam.
            _param = pu.CustomParameters[parentparam];
            _parentparam = parentparam;
            _pu = pu;
            _oldvalue = pu.CustomParameters[parentparam].Value;
            _parent = parent;
            _engine = engine;
            _recompile = _pu.CustomParameters.Count == 0;
        }

        protected void UpdateEngine(string value)
        {
            // The removed override object is reused to address the unit's engine variable. Its
            // name is rebuilt and its Value replaced before the command is generated.
            _param.SumoName = Sumo.Support.Conversion.HumanToAsciiConversion.Translate($"Sumo__Plant__{_pu.GetFullName()}__param__{_project.Plant.GlobalModel.Name}__{_parentparam.Symbol}", "_");
            _param.Value = value;
            GSE.Logger.LogDebug("CORE_COMMUNICATION", "Set parameter value. Known name: '" + _param.SumoName + "'");
            
            if (_engine.IsModelLoaded)
            {
                var str = _param.GetCoreCommand(false);
                if (!string.IsNullOrEmpty(str))
                {
                    _engine.SendCommand(str);
                    GSE.Logger.LogDebug("CORE_COMMUNICATION", "Command sent");
                }
                else
                {
                    GSE.Logger.LogDebug("CORE_COMMUNICATION", "No change since last send");
                }
            }
            else
            {
                GSE.Logger.LogDebug("CORE_COMMUNICATION", "Model is not yet loaded");
            }
        }

        public override void Execute()
        {
            _pu.CustomParameters.Remove(_parentparam);
            // After removal, the unit's engine variable is set to the global parameter's current
            // value.
            UpdateEngine(_parentparam.Value);
        }

        public override void Redo()
        {
            Execute();
            if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
            {

                ((SumoFinalTableView)_parent).RefreshData();
            }
        }

        public override void Undo()
        {
            _param.Value = _oldvalue;
            // The same override object is reinserted, so any View bound to it still refers to it.
            _pu.CustomParameters[_parentparam] = _param;
            if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
            {
                _param.View.Value = (_oldvalue==null)?AlriBex.Support.SumoConverter.ToDouble(_param.DefaultValue):AlriBex.Support.SumoConverter.ToDouble(_oldvalue);
                ((SumoFinalTableView)_parent).RefreshData();
                ((SumoFinalTableView)_parent).Refresh();
            }
            
            
            UpdateEngine(_oldvalue);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PARAMETERCHANGE", _parentparam.Name);
        }


        public override bool InContext(object context)
        {
            // When _recompile is set, this command also matches a context equal to the project's
            // plant.
            if (_recompile && context == _project.Plant)
            { return true; }
            return base.InContext(context);
        }
    }
}
