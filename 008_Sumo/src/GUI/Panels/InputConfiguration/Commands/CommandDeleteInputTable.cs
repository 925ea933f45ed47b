/*
 * Undoable removal of an input table from a process unit and from the ListBox that lists its
 * tables. Execute picks the table by the list's selected name, removes it, deletes its files,
 * unloads it from a loaded model and clears the form. Undo puts the same object back and pushes it
 * to the engine again, and Redo repeats the removal on that stored object. The dated-table count
 * in GSE.Simulate is lowered on each removal and raised on each restore.
 */
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using AlriBex.Support;
using System;
using System.Windows.Forms;

namespace Sumo.GUI.Panels.InputConfiguration.Commands
{
    internal class CommandDeleteInputTable : ProjectModifyingCommand
    {
        ProcUnit _unit;
        ListBox _list;
        DataInputForm _form;
        InputDataTable _deletedTable;


        public CommandDeleteInputTable(ProcUnit unit, ListBox list, DataInputForm form)
            : base(GSE.Project)
        {
            // A null unit means the project's plant-wide unit.
            _unit = (unit != null) ? unit : _project.Plant.Plantwide;
            _list = list;
            _form = form;
            _deletedTable = null;
        }

        public override void Execute()
        {
            String tableName = _list.SelectedItem.ToString();

            if (!String.IsNullOrEmpty(tableName))
            {
                // Find returns the first table with the selected name; if none matches,
                // _deletedTable stays null and Undo and Redo do nothing.
                _deletedTable = _unit.InputData.Find(x => x.Name == tableName);
                if (_deletedTable != null)
                {
                    if (_deletedTable.HasDate)
                    {
                        GSE.Simulate.DecDynamicInputWithDate();
                    }
                    _unit.InputData.Remove(_deletedTable);
                    _list.Items.Remove(_list.SelectedItem);

                    if (!String.IsNullOrEmpty(_deletedTable.Filename))
                    {
                        try
                        {
                            SumoFileHandler.Delete(_deletedTable.Filename);
                        }
                        catch (Exception) { }
                    }
                    if (!String.IsNullOrEmpty(_deletedTable.SaveFilename))
                    {
                        try
                        {
                            SumoFileHandler.Delete(_deletedTable.SaveFilename);
                        }
                        catch (Exception) { }
                    }
                    // This check reads Filename before it is cleared below, so it must stay ahead
                    // of those assignments; a table without a Filename is not unloaded.
                    if (GSE.Engine.IsModelLoaded && !String.IsNullOrEmpty(_deletedTable.Filename))
                    {
                        GSE.Engine.SendCommand(_deletedTable.GetCoreUnloadCommand());
                    }
                    _deletedTable.Filename = String.Empty;
                    _deletedTable.SaveFilename = String.Empty;

                    _form.ClearTable();
                }
            }
        }

        public override void Undo()
        {
            if (_deletedTable != null)
            {
                if (_deletedTable.HasDate)
                {
                    GSE.Simulate.IncDynamicInputWithDate();
                }
                // The table is appended at the end of the unit's list and of the ListBox, not at
                // its former position.
                _unit.InputData.Add(_deletedTable);
                _list.Items.Add(_deletedTable.Name);
                _form.ShowTable(_deletedTable);

                // The table is pushed to the engine with true, as the add and rename commands do.
                _deletedTable.UpdateEngine(_project, GSE.Engine, true);
            }
        }

        public override void Redo()
        {
            if (_deletedTable != null)
            {
                if (_deletedTable.HasDate)
                {
                    GSE.Simulate.DecDynamicInputWithDate();
                }
                _unit.InputData.Remove(_deletedTable);
                // Redo removes the list item by the table's name rather than by the current
                // selection.
                _list.Items.Remove(_deletedTable.Name);
                if (!String.IsNullOrEmpty(_deletedTable.Filename))
                {
                    try
                    {
                        SumoFileHandler.Delete(_deletedTable.Filename);
                    }
                    catch (Exception) { }
                }
                if (!String.IsNullOrEmpty(_deletedTable.SaveFilename))
                {
                    try
                    {
                        SumoFileHandler.Delete(_deletedTable.SaveFilename);
                    }
                    catch (Exception) { }
                }
                if (GSE.Engine.IsModelLoaded && !String.IsNullOrEmpty(_deletedTable.Filename))
                {
                    GSE.Engine.SendCommand(_deletedTable.GetCoreUnloadCommand());
                }
                _deletedTable.Filename = String.Empty;
                _deletedTable.SaveFilename = String.Empty;

                _form.ClearTable();
            }
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate("@TR_INPUTSETUP_LABEL_COMMAND_DELETE_TABLE");
        }
    }
}
