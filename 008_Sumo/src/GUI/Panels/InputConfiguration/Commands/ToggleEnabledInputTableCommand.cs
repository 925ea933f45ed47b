/*
 * Two undoable table commands, one switching a table's Enabled flag and the other its
 * Interpolation type. Each captures the old value at construction, and every apply or revert
 * updates the engine at once.
 */
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    internal class ToggleEnabledInputTableCommand : ProjectModifyingCommand
    {
        InputDataTable _table;
        bool _old, _new;

        public ToggleEnabledInputTableCommand(InputDataTable table, bool value)
            : base(GSE.Project)
        {
            _table = table;
            _new = value;
            _old = table.Enabled;
        }

        /// <summary>
        /// Does nothing when no model is loaded. An enabled table is pushed with
        /// UpdateEngine(false); a disabled one is unloaded, but only if it has a Filename.
        /// </summary>
        protected void UpdateEngine()
        {
            if (GSE.Engine.IsModelLoaded)
            {
                if (_table.Enabled)
                {
                    _table.UpdateEngine(_project, GSE.Engine, false);
                }
                else
                {
                    if (!string.IsNullOrEmpty(_table.Filename))
                    {
                        GSE.Engine.SendCommand(_table.GetCoreUnloadCommand());
                    }
                }
            }
        }

        public override void Execute()
        {
            _table.Enabled = _new;
            UpdateEngine();
        }

        public override void Redo()
        {
            _table.Enabled = _new;
            UpdateEngine();
        }

        public override void Undo()
        {
            _table.Enabled = _old;
            UpdateEngine();
        }

        public override string Message()
        {
            // The message chooses the enable or disable text from the new value.
            return LanguageSupport.Instance().Translate(_new ? "@TR_DATAINPUT_UNDO_ENABLE" : "@TR_DATAINPUT_UNDO_DISABLE", _table.Name);
        }

        /// <summary>
        /// Claims GSE.InputSetup as its context; others defer to the base class.
        /// </summary>
        public override bool InContext(object context)
        {
            if (context == GSE.InputSetup)
            {
                return true;
            }
            else
            {
                return base.InContext(context);
            }
        }

    }

    /// <summary>
    /// Changes the interpolation type and pushes the table to the given engine with false; unlike
    /// the toggle command, no IsModelLoaded check is made here.
    /// </summary>
    internal class ChangeInputInterpolationCommand : ProjectModifyingCommand
    {
        InputDataTable _table;
        InterpolationType _old, _new;
        Sumo.Engine.ProtoEngine _engine;

        public ChangeInputInterpolationCommand(InputDataTable table, InterpolationType type,
            Sumo.Engine.ProtoEngine engine, BasicProject project)
            : base(project)
        {
            _table = table;
            _new = type;
            _old = table.Interpolation;
            _engine = engine;
        }

        public override void Execute()
        {
            _table.Interpolation = _new;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override void Redo()
        {
            _table.Interpolation = _new;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override void Undo()
        {
            _table.Interpolation = _old;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_DATAINPUT_UNDO_CHANGEINTERPOLATION", _table.Name);
        }
    }
}
