/*
 * Undoable edits of one element of an array parameter's ArrayValues, in two index conventions:
 * SetArrayElementValueCommand takes a zero-based index and also updates an ArrayRow, and
 * SetMatrixElementValueCommand takes a one-based index. Both keep the old element as its stored
 * string and the new one as a double. When the new number equals the default, they write the
 * default's own text. They then rebuild the arrays with CreateArrayValues(false) and, if a model
 * is loaded, send that element's core command. Redo and Undo also refresh any open array views.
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
using System;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    /// <summary>
    /// Edits ArrayValues[index] for a zero-based index and mirrors the value into the given grid
    /// row.
    /// </summary>
    internal class SetArrayElementValueCommand : ProjectModifyingCommand
    {
        private Parameter _param;
        private string _oldval;
        private double _newval;
        private object _parent;
        private object _arrayparent;
        private Engine.ProtoEngine _engine;
        private int _index;
        private ArrayRow _row;

        public SetArrayElementValueCommand(BasicProject project, Parameter param, int index, double value,
            object parent, object arrayparent, Engine.ProtoEngine engine, ArrayRow row)
            : base(project)
        {
            _index = index;
            _param = param;
            // The old value is kept as the stored string, so Undo restores the exact text, whether
            // it was the default or not.
            _oldval = param.ArrayValues[_index];
            _newval = value;
            _parent = parent;
            _arrayparent = arrayparent;
            _param = param;
            _engine = engine;
            _row = row;
        }

        /// <summary>
        /// Sends the element's core command only when a model is loaded and GetCoreCommand returns
        /// a non-empty string; an empty string is logged as no change since the last send.
        /// </summary>
        protected void UpdateEngine()
        {
            GSE.Logger.LogDebug("CORE_COMMUNICATION", "Set array element value. Known name: '" + _param.SumoName + "'");
            if (_engine.IsModelLoaded)
            {
                string cmd = _param.GetCoreCommand(_index);
                if (!String.IsNullOrEmpty(cmd))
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
            // The row gets the raw double first; Undo converts the old string back to a double for
            // the row.
            _row.Value = _newval;
            // A value equal to the numeric default stores DefaultValue itself rather than a
            // reformatted number; with default "1.5" and new value 1.5, the element becomes the
            // DefaultValue string.
            if (_newval == SumoConverter.ToDouble(_param.DefaultValue))
            {
                _param.ArrayValues[_index] = _param.DefaultValue;
            }
            else
            {
                _param.ArrayValues[_index] = SumoConverter.ToString(_newval);
            }
            _param.CreateArrayValues(false);
   

            UpdateEngine();
        }

        /// <summary>
        /// Execute leaves the views alone, so Redo refreshes them after it.
        /// </summary>
        public override void Redo()
        {
            Execute();

            // The array is re-expanded only if the input constants panel currently shows this
            // parameter expanded.
            if (_arrayparent != null && _arrayparent is InputConstantsSetup)
            {
                InputConstantsSetup ics = (_arrayparent as InputConstantsSetup);
                if (ics.ExpandedArray == _param)
                {
                    ics.ExpandArray(_param, _param.View);
                }
            }

            // The table view is refreshed only when the parent is a SumoFinalTableView and the
            // parameter has a View.
            if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
            {
                _param.View.UpdateArrayValues(_param);
                (_parent as SumoFinalTableView).RefreshData();
            }
        }

        public override void Undo()
        {
            _param.ArrayValues[_index] = _oldval;
            _row.Value = SumoConverter.ToDouble(_oldval);
            _param.CreateArrayValues(false);

            if (_arrayparent != null && _arrayparent is InputConstantsSetup)
            {
                InputConstantsSetup ics = (_arrayparent as InputConstantsSetup);
                if (ics.ExpandedArray == _param)
                {
                    ics.ExpandArray(_param, _param.View);
                }
            }

            if (_parent != null && _parent is SumoFinalTableView && _param.View != null)
            {
                _param.View.UpdateArrayValues(_param);
                (_parent as SumoFinalTableView).RefreshData();
                (_parent as SumoFinalTableView).Refresh();
            }
            // The engine is updated last, once the parameter and the views hold the old value.
            UpdateEngine();
        }

        public override string Message()
        {
            // The message shows the index one-based, so index 0 appears as "(1)".
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PARAMETERCHANGE", _param.Name + " (" + (_index + 1).ToString() + ") ");
        }
    }

    /// <summary>
    /// The same edit for a one-based index, with no grid row to update.
    /// </summary>
    internal class SetMatrixElementValueCommand : ProjectModifyingCommand
    {
        private Parameter _param;
        private string _oldval;
        private double _newval;
        private object _parent;
        private Engine.ProtoEngine _engine;
        private int _index;

        public SetMatrixElementValueCommand(BasicProject project, Parameter param, double value,
            object parent, int index, Engine.ProtoEngine engine)
            : base(project)
        {
            _index = index;
            _param = param;
            // The index is one-based: index 3 reads and writes ArrayValues[2] and passes 2 to
            // GetCoreCommand, while the message shows "(3)".
            _oldval = param.ArrayValues[_index-1];
            _newval = value;
            _parent = parent;
            _param = param;
            _engine = engine;
        }

        protected void UpdateEngine()
        {
            GSE.Logger.LogDebug("CORE_COMMUNICATION", "Set array element value. Known name: '" + _param.SumoName + "'");
            if (_engine.IsModelLoaded)
            {
                string cmd = _param.GetCoreCommand(_index-1);
                if (!String.IsNullOrEmpty(cmd))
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
                _param.ArrayValues[_index - 1] = _param.DefaultValue;
            }
            else
            {
                _param.ArrayValues[_index - 1] = SumoConverter.ToString(_newval);
            }
            _param.CreateArrayValues(false);

            UpdateEngine();
        }

        public override void Redo()
        {
            Execute();

            // Refreshes only when the parent is a SumoFinalMatrixTable and the parameter has a
            // View.
            if (_parent != null && _parent is SumoFinalMatrixTable && _param.View != null)
            {
                _param.View.UpdateArrayValues(_param);
                (_parent as SumoFinalMatrixTable).RefreshData();
            }
        }

        public override void Undo()
        {
            _param.ArrayValues[_index - 1] = _oldval;
            _param.CreateArrayValues(false);

            if (_parent != null && _parent is SumoFinalMatrixTable && _param.View != null)
            {
                _param.View.UpdateArrayValues(_param);
                (_parent as SumoFinalMatrixTable).RefreshData();
            }
            UpdateEngine();
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_PARAMETERCHANGE", _param.Name + " (" + _index.ToString() + ") ");
        }
    }
}
