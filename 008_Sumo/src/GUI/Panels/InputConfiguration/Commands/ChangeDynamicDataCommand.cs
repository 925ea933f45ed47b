/*
 * Undoable commands that change one property of an input data table, or add a table to a process
 * unit, and then push the table to the engine through InputDataTable.UpdateEngine. Each command
 * reads the old value in its constructor, so it must be built before anything else changes the
 * table. Execute and Redo apply the new value, and Undo puts the captured one back. The add
 * command also keeps the unit's input list and the simulation's count of dated tables
 * (Inc/DecDynamicInputWithDate) in step with whether the table is present. Message returns
 * translated undo text filled with the table name.
 */
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using AlriBex.Support;
using System;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    /// <summary>
    /// Switches cyclic replay of the table on or off; Message picks the on or off text from the new
    /// value.
    /// </summary>
    internal class ChangeCycleActiveCommand : ProjectModifyingCommand
    {
        InputDataTable _table;
        bool _old, _new;
        Sumo.Engine.ProtoEngine _engine;

        public ChangeCycleActiveCommand(InputDataTable table, bool cycle,
            Sumo.Engine.ProtoEngine engine, BasicProject project)
            : base(project)
        {
            _table = table;
            _new = cycle;
            // The previous state is read here, at construction, so Undo restores what the table
            // had when the command was created, not when it was executed.
            _old = table.Cycle;
            _engine = engine;
        }

        public override void Execute()
        {
            _table.Cycle = _new;
            // UpdateEngine is called with false here and in the two cycle commands below, while
            // the rename and add commands pass true.
            _table.UpdateEngine(_project, _engine, false);
        }

        public override void Redo()
        {
            _table.Cycle = _new;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override void Undo()
        {
            _table.Cycle = _old;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate(_new ? "@TR_DATAINPUT_UNDO_SETCYCLE" : "@TR_DATAINPUT_UNDO_NOCYCLE", _table.Name);
        }
    }

    /// <summary>
    /// Sets the cycle start in milliseconds, with the same capture-and-reapply pattern as the cycle
    /// switch above.
    /// </summary>
    internal class ChangeCycleStartCommand : ProjectModifyingCommand
    {
        InputDataTable _table;
        long _old, _new;
        Sumo.Engine.ProtoEngine _engine;

        public ChangeCycleStartCommand(InputDataTable table, long time,
            Sumo.Engine.ProtoEngine engine, BasicProject project)
            : base(project)
        {
            _table = table;
            _new = time;
            _old = table.CycleStartMs;
            _engine = engine;
        }

        public override void Execute()
        {
            _table.CycleStartMs = _new;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override void Redo()
        {
            _table.CycleStartMs = _new;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override void Undo()
        {
            _table.CycleStartMs = _old;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_DATAINPUT_UNDO_CHANGECYCLESTART", _table.Name);
        }
    }

    /// <summary>
    /// Sets the cycle length in milliseconds, following the same pattern.
    /// </summary>
    internal class ChangeCycleTimeCommand : ProjectModifyingCommand
    {
        InputDataTable _table;
        long _old, _new;
        Sumo.Engine.ProtoEngine _engine;

        public ChangeCycleTimeCommand(InputDataTable table, long time,
            Sumo.Engine.ProtoEngine engine, BasicProject project)
            : base(project)
        {
            _table = table;
            _new = time;
            _old = table.CycleTimeMs;
            _engine = engine;
        }

        public override void Execute()
        {
            _table.CycleTimeMs = _new;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override void Redo()
        {
            _table.CycleTimeMs = _new;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override void Undo()
        {
            _table.CycleTimeMs = _old;
            _table.UpdateEngine(_project, _engine, false);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_DATAINPUT_UNDO_CHANGECYCLETIME", _table.Name);
        }
    }

    /// <summary>
    /// Renames a table; unlike the cycle commands it always works on GSE.Project and GSE.Engine
    /// rather than on ones passed in.
    /// </summary>
    internal class ChangeDynamicDataNameCommand : ProjectModifyingCommand
    {
        InputDataTable _table;
        String _old, _new;

        public ChangeDynamicDataNameCommand(InputDataTable table, String value)
            : base(GSE.Project)
        {
            _table = table;
            _new = value;
            _old = table.Name;
        }

        /// <summary>
        /// Deletes the files named by Filename and SaveFilename when they are set; any exception
        /// from a deletion is swallowed, so a missing or locked file does not stop the rename.
        /// </summary>
        void DeleteTable()
        {
            if (!String.IsNullOrEmpty(_table.Filename))
            {
                try
                {
                    SumoFileHandler.Delete(_table.Filename);
                }
                catch (Exception) { }
            }
            if (!String.IsNullOrEmpty(_table.SaveFilename))
            {
                try
                {
                    SumoFileHandler.Delete(_table.SaveFilename);
                }
                catch (Exception) { }
            }
        }

        public override void Execute()
        {
            // Files are deleted before the name changes, and UpdateEngine then runs with true;
            // Undo follows the same order with the old name.
            DeleteTable();
            _table.Name = _new;
            _table.UpdateEngine(_project, GSE.Engine, true);
        }

        public override void Redo()
        {
            DeleteTable();
            _table.Name = _new;
            _table.UpdateEngine(_project, GSE.Engine, true);
        }

        public override void Undo()
        {
            DeleteTable();
            _table.Name = _old;
            _table.UpdateEngine(_project, GSE.Engine, true);
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_DATAINPUT_UNDO_NAMECHANGE", _table.Name);
        }

        /// <summary>
        /// Claims GSE.InputSetup as its context; any other context falls back to the base rule.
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
    /// Adds a table to a process unit's input data under a generated name, and reverts by swapping
    /// whole list snapshots.
    /// </summary>
    internal class AddDynamicDataTableCommand : ProjectModifyingCommand
    {
        InputDataTable _table;
        ProcUnit _pu;

        /// <summary>
        /// Copies of the unit's InputData taken in Execute, one before the add and one after it;
        /// Redo and Undo restore the list from these instead of adding or removing a single item.
        /// </summary>
        System.Collections.Generic.List<InputDataTable> _old, _new;

        public AddDynamicDataTableCommand(InputDataTable table, ProcUnit pu, BasicProject project)
            : base(project)
        {
            _table = table;
            _old = new System.Collections.Generic.List<InputDataTable>();
            _new = new System.Collections.Generic.List<InputDataTable>();
            // A null unit means the project's plant-wide unit.
            _pu = (pu != null) ? pu : project.Plant.Plantwide;
        }

        /// <summary>
        /// Returns the first of "Table1", "Table2", ... that no table in lst uses. With Table1 and
        /// Table3 present, i = 1 is rejected and i = 2 gives Table2; an empty list gives Table1.
        /// The match is exact and case-sensitive.
        /// </summary>
        private String SelectTablename(System.Collections.Generic.List<InputDataTable> lst)
        {
            Int32 i = 0;
            bool allowed = false;
            String result = "";
            while (!allowed)
            {
                ++i;
                allowed = true;
                result = "Table" + i.ToString();
                foreach (var v in lst)
                {
                    if (v.Name == result)
                    {
                        allowed = false;
                        break;
                    }
                }
            }
            return result;
        }

        public override void Execute()
        {
            // The generated name replaces any name the table had, and it is chosen before the
            // table joins the list, so it cannot clash with the table itself.
            _table.Name = SelectTablename(_pu.InputData);
            _old.AddRange(_pu.InputData);
            _table.Owner = _pu;
            _pu.InputData.Add(_table);
            // Taken after the add, so this snapshot holds the new table at its end.
            _new.AddRange(_pu.InputData);

            _table.UpdateEngine(_project, GSE.Engine, true);
            // The simulation counts dated tables; the count is raised here and in Redo and lowered
            // in Undo, so these three must stay paired.
            if (_table.HasDate)
            {
                GSE.Simulate.IncDynamicInputWithDate();
            }
        }

        /// <summary>
        /// UpdateEngine runs with false before the list is restored from the after-add snapshot.
        /// </summary>
        public override void Redo()
        {
            _table.UpdateEngine(_project, GSE.Engine, false);
            _pu.InputData.Clear();
            _pu.InputData.AddRange(_new);

            if (_table.HasDate)
            {
                GSE.Simulate.IncDynamicInputWithDate();
            }
        }

        /// <summary>
        /// Reverses Execute: lowers the dated-table count, unloads the table from a loaded model
        /// and removes its files, then restores the before-add snapshot.
        /// </summary>
        public override void Undo()
        {
            if (_table.HasDate)
            {
                GSE.Simulate.DecDynamicInputWithDate();
            }

            // Unloading and file deletion happen only when a model is loaded; otherwise Filename
            // and SaveFilename are left unchanged. Deletion errors are ignored.
            if (GSE.Engine.IsModelLoaded)
            {
                GSE.Engine.Core.CSumo_Command_Send(_table.GetCoreUnloadCommand());
                if (!String.IsNullOrEmpty(_table.SaveFilename))
                {
                    try
                    {
                        SumoFileHandler.Delete(_table.SaveFilename);
                    }
                    catch (Exception) { }
                }
                if (!String.IsNullOrEmpty(_table.Filename))
                {
                    try
                    {
                        SumoFileHandler.Delete(_table.Filename);
                    }
                    catch (Exception) { }
                }
                _table.Filename = String.Empty;
                _table.SaveFilename = String.Empty;
            }

            // Clear plus AddRange keeps the same list object, so anything holding a reference to
            // InputData sees the restored contents.
            _pu.InputData.Clear();
            _pu.InputData.AddRange(_old);


        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_DATAINPUT_UNDO_ADDTABLE", _table.Name);
        }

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
}
