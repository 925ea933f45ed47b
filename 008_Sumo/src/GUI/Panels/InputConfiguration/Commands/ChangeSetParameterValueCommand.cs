/*
 * Undoable change of a scalar parameter's value. Execute writes the value, using the DefaultValue
 * text when the number equals the default, and rebuilds the parameter's own arrays when its rule
 * has dimensions. It then sends the core command if a model is loaded and rebuilds the arrays of
 * every parameter listed in Dimensionating. When the parameter has a manipulator, a
 * SetActiveController command is run after the value change and undone before the value is
 * restored.
 */
using Sumo.GUI.Basic.Drawingboards.Commands;
using Sumo.GUI.Basic.TableViews;
using Sumo.GUI.Basic.TableViews.ArrayDescriptors;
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
    internal class ChangeSetParameterValueCommand : ProjectModifyingCommand
    {
        Parameter _param;
        string _oldval;
        double _newval;
        object _parent;
        Sumo.Engine.ProtoEngine _engine;
        SetActiveController _controller;

        public ChangeSetParameterValueCommand(BasicProject project, Parameter param, double value, object parent, Sumo.Engine.ProtoEngine engine)
            : base(project)
        {
            _param = param;
            _oldval = param.Value;
            _newval = value;
            _parent = parent;
            _param = param;
            _engine = engine;

            // With a manipulator and any non-zero value, the value is forced to 1.0 and a
            // SetActiveController command is prepared, provided GetManipulatedUnit returns a unit.
            // For example, 5.0 becomes 1.0, while 0.0 stays 0.0 and gets no controller.
            if (param.Manipulator != null && value != 0.0)
            {
                ProcUnit pu = param.Manipulator.GetManipulatedUnit();
                if (pu != null)
                {
                    _controller = new SetActiveController(project, pu, param.Manipulator.GetManipulatedSymbol(), param.Manipulator);
                    _newval = 1.0;
                }
            }
        }

        protected void UpdateEngine()
        {
            GSE.Logger.LogDebug("CORE_COMMUNICATION", "Set parameter value. Known name: '" + _param.SumoName + "'");
            if (_engine.IsModelLoaded)
            {
                // A blank SumoName only triggers a debug dump of every parameter in the collection
                // (key, symbol, name, rule, SumoName, and + or - for enabled); the command is
                // still built and sent afterwards.
                if (string.IsNullOrWhiteSpace(_param.SumoName))
                {
                    GSE.Logger.LogDebug("CORE_COMMUNICATION", "EMPTY PARAMETER NAME");
                    GSE.Logger.LogDebug("CORE_COMMUNICATION", "Key\tSymbol\tName\tRule\tSumoName\tEnabled");
                    foreach (var k in _param.Collection.ParameterByKey)
                    {
                        GSE.Logger.LogDebug("CORE_COMMUNICATION", string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}",
                         k.Key, k.Value.Symbol, k.Value.Name, k.Value.Rule, k.Value.SumoName, k.Value.Disabled ? "-" : "+"));
                    }
                }
                string cmd = _param.GetCoreCommand(false);
                if (!string.IsNullOrEmpty(cmd))
                {
                    _engine.SendCommand(cmd);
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
            if (_newval == SumoConverter.ToDouble(_param.DefaultValue))
            {
                _param.Value = _param.DefaultValue;
            }
            else
            {
                _param.Value = SumoConverter.ToString(_newval);
            }

            if (_param.Rule.Dimensions.Count > 0)
            {
                _param.CreateArrayValues(true);
            }

            UpdateEngine();

            // Each symbol in Dimensionating is looked up in the collection and its arrays are
            // rebuilt, after the engine update.
            foreach (string v in _param.Dimensionating)
            {
#pragma warning disable Deployment_Rules_202
                _param.Collection.ParameterBySymbol[v].CreateArrayValues(false);
#pragma warning restore Deployment_Rules_202
            }

            // The controller runs last, after the parameter and the engine are updated.
            if (_controller != null)
            {
                _controller.Execute();
            }
        }

        public override void Redo()
        {
            Execute();
            // After Execute, Redo sets the view's value, refreshes the table view, and repeats the
            // array rebuilds.
            if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
            {
                _param.View.Value = _newval;
                (_parent as SumoFinalTableView).RefreshData();
            }

            if (_param.Rule.Dimensions.Count > 0)
            {
                _param.CreateArrayValues(true);
            }
            foreach (string v in _param.Dimensionating)
            {
#pragma warning disable Deployment_Rules_202
                _param.Collection.ParameterBySymbol[v].CreateArrayValues(false);
#pragma warning restore Deployment_Rules_202
            }
        }

        public override void Undo()
        {
            // The controller is undone first, the reverse of the order in Execute.
            if (_controller != null)
            {
                _controller.Undo();
            }
            _param.Value = _oldval;
            if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
            {
                _param.View.Value = SumoConverter.ToDouble(_oldval);
                (_parent as SumoFinalTableView).RefreshData();
                (_parent as SumoFinalTableView).Refresh();
            }
            // Undo sends the old value before rebuilding this parameter's arrays, while Execute
            // rebuilds them before sending.
            UpdateEngine();

            if (_param.Rule.Dimensions.Count > 0)
            {
                _param.CreateArrayValues(true);
            }
            foreach (string v in _param.Dimensionating)
            {
#pragma warning disable Deployment_Rules_202
                _param.Collection.ParameterBySymbol[v].CreateArrayValues(false);
#pragma warning restore Deployment_Rules_202
            }
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PARAMETERCHANGE", _param.Name);
        }
    }
}
