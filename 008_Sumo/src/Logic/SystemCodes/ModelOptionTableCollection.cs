/*
 * Holds every model option table from the system code's model options sheet and keeps their
 * selections consistent. LoadSheet builds the tables and rows, then parses rules and conditions
 * once all tables exist. Init stores the project and runs a first SelectionChanged inside an undo
 * group. SelectionChanged repeats MakeYourChoice over all tables until none changes. SpecialValue
 * passes some label clicks on to listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sumo.Support.DataManipulation;
using ProcessCodeReader;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using Sumo.Logic.Projects.V1;
using AlriBex.Support;
using Sumo.Support.Logging;

namespace Sumo.Logic.SystemCodes
{
	class ModelOptionTableCollection
	{
		/// <summary>
		/// Commands run by MakeYourChoice call SelectionChanged again. This flag makes those nested
		/// calls return at once, and the outer loop's next pass picks up their changes.
		/// </summary>
		bool _collectionMessingWithTables = false;

		public Dictionary<string, ModelOptionTable> Tables { get; private set; }
		public List<ModelOptionTable> List { get; private set; }

		public BasicProject Project { get { return _project; } }
		BasicProject _project;

		public void Ev_SpecialValue(string specialvalue)
		{
			SpecialValue.Invoke(this, new StringEventArgs(specialvalue));
		}

		public Event<StringEventArgs> SpecialValue = new Event<StringEventArgs>(true);


		public ModelOptionTableCollection()
		{
			Tables = new Dictionary<string, ModelOptionTable>();
			List = new List<ModelOptionTable>();
		}

		public void SelectionChanged()
		{
			if ( _collectionMessingWithTables) return;
			_collectionMessingWithTables = true;
			bool repeat = true;
			int counter = 0;
			while( repeat)
			{
				repeat = false;
				foreach(ModelOptionTable table in List)
					repeat |= table.MakeYourChoice();
				counter++;
				// At most 51 passes run before the error is logged, shown to the user, and the
				// loop stops.
				if ( counter > 50)
				{
					GSE.Logger.LogError( "GUI_OPERATION", "Inconvergent model options");
					SumoMessageBox.Show("Sumo was unable to apply your choice correctly due to an error in the systemcode.xlsx file. See log for details.",
						"Systemcode error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
					break;
				}
			}
			_collectionMessingWithTables = false;
		}

		public void Init(BasicProject project)
		{
			_project = project;
			UndoManager.Instance.BeginGroupCommandExecution( new GroupCommand());
			SelectionChanged();
			UndoManager.Instance.FinishGroupCommandExecution();

			UndoManager.Instance.DropUndoCommand(null);
		}

		public void LoadSheet(IList<SumoCode> lst)
		{
			foreach( SumoCode sc in lst)
			{
				ModelOptionParameter mop = new ModelOptionParameter();
				mop.Symbol = sc.GetProperty( "Symbol");
				mop.Value = sc.GetProperty( "Value");
				mop.Name = sc.GetProperty( "Name");
				mop.Rule = DConv.ToSafeString( sc.GetProperty( "Rule"), "");
				mop.Condition = DConv.ToSafeString( sc.GetProperty( "Condition"), "");
				// Rows that share a "$name" go into the same table in sheet order.
				string tableName = sc.GetProperty( "$name");
				if ( Tables.ContainsKey( tableName) == false)
				{
					ModelOptionTable table = new ModelOptionTable();
					table.Name = tableName;
					table.Owner = this;
					Tables[tableName] = table;
					List.Add(table);
					// The status label is created only on a table's first row, when "$info"
					// contains ShowIndicator.
					string addinfo = sc.GetProperty("$info");
					if ( !string.IsNullOrEmpty(addinfo) && addinfo.Contains("ShowIndicator"))
						table.StatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
				}
				mop.Table = Tables[tableName];
				Tables[tableName].Rows.Add(mop);
				// With a duplicate symbol, the later row replaces the earlier one in Table, but
				// both stay in Rows.
				Tables[tableName].Table[mop.Symbol] = mop;
			}
			// Parsing waits until every table exists, because conditions refer to other tables.
			foreach( ModelOptionTable moptable in List)
				foreach( ModelOptionParameter modeloption in moptable.Rows)
				{
					modeloption.ParseRules();
					modeloption.ParseConditions();
					// A default option whose value is "model X" sets the default model to "X". The
					// offset 6 is the length of "model ".
					if ( modeloption.Rule_Default && modeloption.Value.ToLowerInvariant().StartsWith("model "))
						GSE.DefaultModel_SystemCode = modeloption.Value.Substring(6).Trim();
				}
		}
	}
}
