/*
 * Reads a model's state variables from its "Components" process-code entries into a table that
 * keeps both file order and lookup by symbol. It also decides each variable's effective handling.
 */
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.SystemCodes;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using AlriBex.Support;
using System.Collections.Generic;

namespace Sumo.Logic.Models
{
	class StateVariable
	{
		public string Symbol { get; set; }
		public string Name { get; set; }
		public string Phase { get; set; }
		public string Handling { get; set; }
		public ModelOptionParameter HandlingSet { get; set; }

		public string CurrentHandling(WorkingTable table)
		{
			// Gas-phase variables (Phase "G") take the table's GasPhase setting unless that
			// setting is "default". All other variables keep their own Handling.
			if (table.GasPhase == "default" || Phase != "G") {
				return Handling;
			}
			return table.GasPhase;
		} //CurrentHandling
	} //StateVariable

	class StateVariableTable
	{
		private const string xmlTag = "statevariabletable";

		public Dictionary<string, StateVariable> Table { get; private set; }

		public List<StateVariable> Rows { get; private set; }

		public StateVariableTable()
		{
			Rows = new List<StateVariable>();
			Table = new Dictionary<string, StateVariable>();
		} //StateVariableTable

		public static StateVariableTable LoadSheet(IList<ProcessCodeReader.SumoCode> lst)
		{
			// An empty list returns null, and LoadModel then substitutes an empty table.
			if (lst.Count == 0) {
				return null;
			}
			StateVariableTable svt = new StateVariableTable();
			foreach (var code in lst) {
				StateVariable sv = new StateVariable();
				sv.Symbol = code.GetProperty("Symbol");
				sv.Name = code.GetProperty("Name");
				sv.Handling = code.GetProperty("Handling");
				sv.Phase = code.GetProperty("Phase");
				// A repeated symbol reports an error and discards the whole table by returning
				// null, not just the duplicate row.
				if (svt.Table.ContainsKey(sv.Symbol)) {
					TextBroadcaster.Broadcast(svt, new SumoMessage(
						SumoMessageCategory.Initialization,
						LanguageSupport.Instance().Translate("ERROR_MODELSETUP_SVDUPLICATE", sv.Symbol),
						LanguageSupport.Instance().Translate("ERROR_MODELSETUP_SVDUPLICATE_SUGGESTION"),
						BasicErrorTypes.Error
						));
					return null;
				}
				// Rows keeps the file order, while Table gives lookup by exact, case-sensitive
				// symbol.
				svt.Rows.Add(sv);
				svt.Table[sv.Symbol] = sv;
			}
			return svt;
		} //LoadSheet
	} //StateVariableTable
} //Sumo.Logic.Models
