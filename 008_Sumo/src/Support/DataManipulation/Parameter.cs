using System;
using System.Collections.Generic;
using System.Linq;
using Sumo.Logic.Plants;
using AlriBex.Support;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.TableViews;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;

namespace Sumo.Support.DataManipulation {
	/// <summary>
	/// One adjustable setting; array parameters keep their elements in ArrayValues and the same
	/// data joined by spaces in Value.
	/// </summary>
	class Parameter {
		private string _name;
		private readonly string[] _nsdelimit = new[] { ".." };
		private string _unit;

		/// <summary>
		/// Initializes a new instance of the <see cref="Parameter"/> class.
		/// </summary>
		public Parameter() {
			ArrayValues = new List<string>();
			ArrayDefaults = new List<string>();
			LastSentValue = string.Empty;
			SumoName = string.Empty;
			Dimensionating = new List<string>();
			Disabled = false;
			ArrayExpandFromBack = 0;
			Comment = "";
			DefaultComment = "";
			CurrentUnit = "!!SystemDefault!!";
		}

		/// <summary>
		/// IDs for following entities must be equal
		/// Defines &lt;PUID&gt;#&lt;ParameterID&gt;#&lt;ArrayIndex&gt;
		/// E.g PU1#P2#2 where P2[2] is an array.
		/// </summary>
		/// <value>The default identifier.</value>
		public string DefaultId { get; set; }

		/// <summary>
		/// Sumo base key. For example "fwtmp_pars"
		/// </summary>
		/// <value>The key.</value>
		public string Key { get; set; }

		/// <summary>
		/// Sumo symbol. For example "DBCPT"
		/// </summary>
		/// <value>The symbol.</value>
		public string Symbol { get; set; }

		/// <summary>
		/// The parameter name as seen in codeviewer/structurebrowser.
		/// </summary>
		/// <value>The name.</value>
		public string Name {
			get { return _name; }
			set { _name = value ?? ""; }
		}

		/// <summary>
		/// Gets or sets the default parameter value.
		/// </summary>
		/// <value>The default value.</value>
		public string DefaultValue { get; set; }

		/// <summary>
		/// Gets or sets the low limit.
		/// </summary>
		/// <value>The low limit.</value>
		public double LowLimit { get; set; }

		/// <summary>
		/// Gets or sets the high limit.
		/// </summary>
		/// <value>The high limit.</value>
		public double HighLimit { get; set; }

		/// <summary>
		/// Gets or sets the parameter unit.
		/// </summary>
		/// <value>The unit for the current value (not constantly updated to the unit selector).</value>
		public string Unit {
			get { return _unit; }
			set { _unit = value ?? ""; }
		}

		/// <summary>
		/// Gets or sets the currently selected unit. &lt;SystemDefault&gt; uses the system default.
		/// </summary>
		/// <value>The current unit.</value>
		public string CurrentUnit { get; set; }

		/// <summary>
		/// Gets or sets the decimals.
		/// </summary>
		/// <value>The decimals.</value>
		public int Decimals { get; set; }

		/// <summary>
		/// Used for checking when revert default.
		/// </summary>
		/// <value>The default decimals.</value>
		public int DefaultDecimals { get; set; }

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		public string Value { get; set; }

		/// <summary>
		/// Parameter value when simulation mode (simulationmode = 1). Required for comparison purposes. Pascal module is significantabeout simulating same values, and changes for simulation mode!
		/// </summary>
		/// <value>The scenario value.</value>
		public string ScenarioValue { get; set; }

		/// <summary>
		/// Gets or sets the default comment.
		/// </summary>
		/// <value>The default comment.</value>
		public string DefaultComment { get; set; }

		/// <summary>
		/// Gets or sets the comment.
		/// </summary>
		/// <value>The comment.</value>
		public string Comment { get; set; }

		/// <summary>
		/// Gets or sets the name of the unexpanded.
		/// </summary>
		/// <value>The name of the unexpanded.</value>
		public string UnexpandedName { get; set; }

		/// <summary>
		/// Gets or sets the symbol before expansion.
		/// </summary>
		/// <value>The symbol before expansion.</value>
		public string SymbolBeforeExpansion { get; set; }

		/// <summary>
		/// A parameter rule.
		/// </summary>
		/// <value>The rule.</value>
		public Rule Rule { get; set; } = new Rule();

		/// <summary>
		/// Gets or sets the last value sent to the core engine.
		/// </summary>
		/// <value>The last sent value.</value>
		public string LastSentValue { get; set; }

		/// <summary>
		/// Indicates that the value is out of valid range.
		/// </summary>
		/// <value><c>true</c> if errorous; otherwise, <c>false</c>.</value>
		public bool Errorous { get; set; }

		/// <summary>
		/// Depreciated!  Tableview the parameter is shown on (only if the parameter is visible on a <see cref="TableView"/>).
		/// </summary>
		/// <value>The view.</value>
		public TableViewParameter View { get; set; }

		/// <summary>
		/// Gets or sets the name of the sumo. Could be used for core communications.
		/// </summary>
		/// <value>The name of the sumo.</value>
		public string SumoName { get; set; }

		/// <summary>
		/// Gets or sets the original name.
		/// Eg, non-expanded name. For example, Â±§DFR(PU1) = tre
		/// Maps to Â±§DFR
		/// </summary>
		/// <value>The original name.</value>
		public string OriginalName { get; set; }

		/// <summary>
		/// Used (at least) in ShowCode functionality, where dynamic code containing expanded symbol names are shown to the user.
		/// </summary>
		/// <value>The expanded symbol.</value>
		public string ExpSymbol { get; set; }

		/// <summary>
		/// The parameter table (if any).
		/// </summary>
		/// <value>The table.</value>
		public ParameterTable Table { get; set; }

		/// <summary>
		/// The parameter collection the param is assigned to.
		/// </summary>
		/// <value>The collection.</value>
		public ParameterCollection Collection { get; set; }

		/// <summary>
		/// If this parameter was cloned for a new ProcUnit, contains the reference to original parameter and ProcUnit.
		/// Usage: Check every of these items for parameter!
		/// - If type of parameter references a parameter, check it, and process matched params to link.
		/// </summary>
		/// <value>The cloned from.</value>
		public ParamCloneInfo ClonedFrom { get; set; }

		/// <summary>
		/// Parameter value in array, if it is an array parameter.
		/// NOTE ==> Value = joined Array.
		/// </summary>
		/// <value>The values.</value>
		public List<string> ArrayValues { get; private set; }

		/// <summary>
		/// The defaults used when the user modifies array dimension. Used when expanding array and elements will be set to defaults. This is in sync to array values.
		/// </summary>
		/// <value>The values.</value>
		public List<string> ArrayDefaults { get; private set; }

		/// <summary>
		/// The parameter array length.
		/// </summary>
		/// <value>The length of the array.</value>
		public int ArrayLength { get; set; }

		/// <summary>
		/// The parameter this one depends on.
		/// </summary>
		/// <value>The dimensionating.</value>
		public List<string> Dimensionating { get; private set; }

		/// <summary>
		/// Indicates how the excessive uneditable array elements hit the back of the array when array is expanded.
		/// </summary>
		/// <value>The array expand from back.</value>
		public int ArrayExpandFromBack { get; set; }

		/// <summary>
		/// Makes fixed dimension for parameter, like P[4 flash], <=> ArrayFixedElements = 4.
		/// The final dimension count will then maximum of <tt>ArrayFixedElements;Static(name);</tt> value, or this number, used for all array operations like <c>CreateArrayValues()</c>.
		/// </summary>
		/// <value>The array fixed elements.</value>
		public int ArrayFixedElements { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the specified value can be set in the simulator tab.
		/// </summary>
		/// <value><c>true</c> if available on simulate tab; otherwise, <c>false</c>.</value>
		public bool AvailableOnSimulateTab { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to drop this parameter from expanded units.
		/// </summary>
		/// <value><c>true</c> if [drop on expand]; otherwise, <c>false</c>.</value>
		public bool DropOnExpand { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to skip this parameter, eg. use explicit case to feed values in ControlCenter.
		/// </summary>
		/// <value><c>true</c> if disabled; otherwise, <c>false</c>.</value>
		public bool Disabled { get; set; }

		public IEqMarkOwner Manipulator { get; set; }

		/// <summary>
		/// Gets the final value. If <see cref="ScenarioValue"/> is defined, and parameter allows scenario values (AvailableOnSimulateTab), it is used, otherwise normal value is used.
		/// </summary>
		/// <returns>Finalized value.</returns>
		public string GetFinalizedValue() {
			// A scenario value is used only for parameters offered on the simulate tab; an empty
			// one falls back to Value.
			if (AvailableOnSimulateTab && !string.IsNullOrEmpty(ScenarioValue)) {
				return ScenarioValue;
			}
			return Value;
		}

		public string GetFinalizedUnit() {
			string unit = Unit;
			if (Collection == null || Collection.OwnerUnit == null) {
				return unit;
			}
			// Only units containing "Vunit" need the owner's MV and CV units substituted; a unit
			// without an owner is returned as is.
			if (!unit.Contains("Vunit")) {
				return unit;
			}
			unit = unit.Replace("MVunit", Collection.OwnerUnit.MVUnit);
			unit = unit.Replace("CVunit", Collection.OwnerUnit.CVUnit);
			return new UnitCalculator(unit).ToString();
		}

		/// <summary>
		/// Creates the array defaults.
		/// </summary>
		public void CreateArrayDefaults() {
			if (Rule.Dimensions.Count == 0) {
				return;
			}
			ArrayDefaults.Clear();
			int arrl = 1;
			try {
				// The first dimension names another parameter whose value is the length; if it is
				// missing or not an integer, the length falls back to 1 and the error is logged.
				arrl = Convert.ToInt32(Collection.ParameterBySymbol[Rule.Dimensions[0]].Value);
			}
			catch (Exception ex) {
				GSE.Logger.LogException(ex);
				arrl = 1;
			}
			for (int ix = 0; ix < arrl; ix++) {
				ArrayDefaults.Add(DefaultValue);
			}
		}

		/// <summary>
		/// Gets the default value for array element index, considering <see cref="ArrayExpandFromBack"/>
		/// </summary>
		public string GetDefaultValueForArrayElementIndex(int index) {
			// The last ArrayExpandFromBack elements take their defaults counted from the end; e.g.
			// length 5, from-back 2, four defaults: index 4 takes default 3 and index 3 takes
			// default 2.
			if (ArrayExpandFromBack >= ArrayLength - index) {
				return ArrayDefaults[ArrayDefaults.Count - (ArrayLength - index)];
			}
			// Front elements use the default at the same index while it is outside the back part;
			// anything beyond falls back to DefaultValue.
			if ((ArrayDefaults.Count - ArrayExpandFromBack) > index) {
				return ArrayDefaults[index];
			}
			return DefaultValue;
		}

		/// <summary>
		/// Creates new array if needed.
		/// </summary>
		/// <param name="reparse">if set to <c>true</c> [reparse] the array.</param>
		public void CreateArrayValues(bool reparse = false) {
			if (Rule.Dimensions.Count == 0) {
				return;
			}
			int arrl = 1;
			try {
				arrl = Convert.ToInt32(Collection.ParameterBySymbol[Rule.Dimensions[0]].Value);
			}
			catch (Exception ex) {
				GSE.Logger.LogException(ex);
				arrl = 1;
			}

			if (reparse) {
				ArrayValues.Clear();
				// Both spaces and semicolons separate elements, and empty entries are dropped.
				string[] items = Value.Trim().Split(" ;".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				ArrayValues.AddRange(items);
			}

			ArrayLength = arrl;
			if (arrl != ArrayValues.Count) {
				List<string> ftr = new List<string>();
				List<string> srcs = new List<string>();
				srcs.AddRange(ArrayValues);
				int srccnt = ArrayValues.Count;
				// On resize, the last ArrayExpandFromBack elements stay at the end and the front
				// is kept or cut; e.g. 4 values a b c d, from-back 1, new length 6 gives a b c
				// default default d.
				int end = arrl - ArrayExpandFromBack;
				int targ = srccnt - ArrayExpandFromBack;
				ArrayValues.Clear();
				if (srccnt > 0) {
					for (int ix = srccnt - ArrayExpandFromBack; ix < srccnt; ix++) {
						//Get back part ArrayExpandFromBack elements
						ftr.Add(srcs[ix]);
					}
					for (int ix = 0; ix < end; ix++) {
						//Get front part data
						if (ix < targ) {
							ArrayValues.Add(srcs[ix]);
						}
						else {
							break;
						}
					}
				}
				// Growing fills the gap with defaults before the back part is appended again.
				while (ArrayValues.Count < arrl - ftr.Count) {
					ArrayValues.Add(GetDefaultValueForArrayElementIndex(ArrayValues.Count));
				}
				ArrayValues.AddRange(ftr);
			}

			Value = "";
			int ct = 0;
			foreach (string a in ArrayValues) {
				ct++;
				string val = SumoConverter.ToString(SumoConverter.ToDouble(a));
				Value += " " + val;
				if (ct >= arrl) {
					break;
				}
			}
			// Removes the leading space. With no elements Value stays empty.
			Value = Value.Length > 0 ? Value.Substring(1) : Value;

			// A loaded engine always gets the full value, even if it is unchanged.
			if (GSE.Engine.IsModelLoaded) {
				GSE.Engine.SendCommand(GetCoreCommand(true));
			}

			if (View != null) {
				View.UpdateArrayValues(this);
			}
		}

		/// <summary>
		/// Determines whether this instance is default.
		/// </summary>
		/// <param name="checkEverything">Determines if all settings including comment, unit and decimals needs to be default.</param>
		/// <returns></returns>
		public bool IsDefault(bool checkEverything = true) {
			if (checkEverything) {
				if (Comment != DefaultComment) {
					return false;
				}
				if (Decimals != DefaultDecimals) {
					return false;
				}
				if (CurrentUnit != "!!SystemDefault!!") {
					return false;
				}
			}

			// Parameters on the simulate tab never count as default, so they are always saved.
			if (AvailableOnSimulateTab) {
				return false;
			}

			if (Rule.Dimensions.Count == 0) {
				return Value == DefaultValue;
			}

			// Arrays are compared element by element with the defaults for their positions, not
			// through Value.
			for (int ix = 0; ix < ArrayValues.Count; ix++) {
				if (ArrayValues[ix] != GetDefaultValueForArrayElementIndex(ix)) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Gets the core command for setting this parameter.
		/// </summary>
		/// <param name="forcevalue">If set to true, parameter value gets passed even if last sent value would be same (defaults to false).</param>
		/// <returns></returns>
		public string GetCoreCommand(bool forcevalue = false) {
			// The first call treats the default as already sent, so an unchanged default produces
			// no command.
			if (string.IsNullOrEmpty(LastSentValue)) {
				LastSentValue = DefaultValue;
			}
			if (forcevalue || LastSentValue != Value) {
				LastSentValue = Value;
				// An empty string means there is nothing to send.
				return "set " + SumoName + " " + Value + ";";
			}
			return "";
		}

		/// <summary>
		/// Sends value of one array element to sumo.
		/// </summary>
		public string GetCoreCommand(int index) {
			// Records the whole joined Value as sent, even though only one element goes out.
			LastSentValue = Value;
			return "set " + SumoName + "(" + index + ") " + ArrayValues[index] + ";";
		}

		/// <summary>
		/// Clones this parameter, that is, copies all properties for a new parameter.
		/// </summary>
		/// <returns><c>New parameter object = clone</c></returns>
		public Parameter Clone(ProcUnit targetUnit) {
			Parameter np = new Parameter();
			np.ArrayDefaults.AddRange(ArrayDefaults);
			np.ArrayExpandFromBack = ArrayExpandFromBack;
			np.ArrayFixedElements = ArrayFixedElements;
			np.ArrayLength = ArrayLength;
			np.ArrayValues.AddRange(ArrayValues);
			np.AvailableOnSimulateTab = AvailableOnSimulateTab;
			// The clone has no collection, table, view or engine name; the caller must attach it
			// before arrays can be sized or values sent.
			np.Collection = null;
			np.Decimals = Decimals;
			np.DefaultDecimals = DefaultDecimals;
			np.DefaultValue = DefaultValue;
			np.Dimensionating.AddRange(Dimensionating);
			np.Disabled = Disabled;
			np.Errorous = Errorous;
			np.HighLimit = HighLimit;
			np.Key = Key;
			np.LowLimit = LowLimit;
			np.Name = Name;
			// The Rule object is shared with the source, not copied, so re-parsing one changes
			// both.
			np.Rule = Rule;
			np.SumoName = "";
			np.Symbol = Symbol;
			np.Table = null;
			np.Unit = Unit;
			np.Value = Value;
			np.View = null;
			np.Comment = Comment;
			np.DefaultComment = DefaultComment;
			// Records where the clone came from, so references to the original parameter can be
			// linked to the new unit.
			np.ClonedFrom = new ParamCloneInfo(this, targetUnit);
			np.OriginalName = OriginalName;
			np.ExpSymbol = ExpSymbol;

			return np;
		}

		public override string ToString() {
			return string.Format("Parameter: {0} = {1} {2} Rule: {3}", Symbol, Value, Unit, Rule);
		}
	}

	class ParamCloneInfo {
		public Parameter Parameter;
		public ProcUnit ProcUnit;

		public ParamCloneInfo(Parameter p, ProcUnit pUnit) {
			Parameter = p;
			ProcUnit = pUnit;
		}
	}

}
