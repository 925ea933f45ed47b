using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AlriBex.Support;
using Sumo.Logic.Plants;
using Sumo.Logic.Models;
using Sumo.Logic.Projects.V1;
using ProcessCodeReader;
using ProcessCodeTranslator;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using Sumo.Support.DataManipulation;
using Sumo.GUI.Basic.EquationDefinitions;

namespace Sumo.Translation 
{
	class UnitExpander
	{
		#region Fields
		private readonly AlriBex.Support.Lock _translatorLock=new AlriBex.Support.Lock();

		// Translator that is used to expand process codes.
		private ITranslateProcessCode _translator;
		#endregion
		
		#region Properties
		/// <summary>
		/// A singleton process code translator.
		/// </summary>
		public ITranslateProcessCode Translator
		{
			get
			{
				return _translator;
			}
		} 
		#endregion
 
		#region Methods
		/// <summary>
		/// Refreshes the process code expander translator with given project and process code library paths.
		/// </summary>
		public void RefreshExpander(BasicProject project)
		{
			HashSet<string> paths = new HashSet<string>();
			foreach (AlriBex.Support.ProcessCodeInfo pci in GSE.Settings.ProcessCodes)
			{
				if (pci.Active)
				{
					paths.Add(pci.Path);
				}
			}
			if (project != null)
			{
				paths.Add(project.ProjectDataPath);
			}

			// Active library paths plus the project's data path, without duplicates. The
			// translator is replaced as a whole.
			_translator = ProcessCodeTranslator.Translator.CreateWithoutSystemCode(paths, GSE.ProcessCode);
		}

		/// <summary>
		/// Converts an array element id into an index. Ids with a dash count from the back of the array
		/// and give zero or negative indices. Badly formed back indices give int.MaxValue.
		/// </summary>
		/// <param name="elementID">The element id.</param>
		/// <returns>The element index.</returns>
		private static int IndexFromElementID(string elementID)
		{
			// No dash means a front index: "3" gives 3, and text that does not parse gives 0. With
			// a dash, "-2" gives -2 and "-0" gives 0, which is the last element. A back part that
			// does not parse gives int.MaxValue, which callers treat as bad indexing.
			int dash = elementID.IndexOf('-');
			if (dash < 0)
			{
				return SumoConverter.ToInt(elementID, 0);
			}
			elementID = elementID.Substring(dash + 1);
			int index = SumoConverter.ToInt(elementID, -1);
			if (index < 0)
			{
				return int.MaxValue;
			}
			return -index;
		}

		/// <summary>
		/// Expands sumo code for a given working table and process unit. Note that it uses the system code too.
		/// </summary>
		/// <param name="expression">The expression to be expanded.</param>
		/// <param name="table">The table which determines the plant-wide settings to use in expansion.</param>
		/// <param name="pu">The unit to determine the process unit-specific settings.</param>
		/// <returns>
		/// The expanded production definitions.
		/// </returns>
		public IList<SumoCode> ExpandExpression(string expression, WorkingTable table, ProcUnit pu = null)
		{
			var id = new ExpanderCacheID(table, pu, "true");
			// Sumocode lines
			SumoCode codeLine = new SumoCode();
			codeLine.SetProperty("Symbol", expression);

			IList<SumoCode> expansion = null;

			ProcessCodeLexer.ExpansionStatus status = ProcessCodeLexer.ExpansionStatus.None;
			_translatorLock.Protect(
				()=>{
				status = _translator.ExpandSymbol(codeLine, "MODEL", table.GlobalModel.Name, new ProcessCodeLexer.Rule("", id.Attributes, id.Handlings), ref expansion);
				});

			// A line with nothing to expand (None) is returned as the single input line.
			if (status == ProcessCodeLexer.ExpansionStatus.None)
			{
				expansion = new List<SumoCode>();
				expansion.Add(codeLine);
			}
			return expansion;
		}

		/// <summary>
		/// Expands sumo code to determine the display name from the given symbol and name. E.g. "!$name!: $expSymbol$".
		/// </summary>
		/// <returns>
		/// The expanded production definition.
		/// </returns>
		public IList<SumoCode> ExpandName(string symbol, string name, WorkingTable table, ProcUnit pu = null)
		{
			var id = new ExpanderCacheID(table, pu, "true");
			// Sumocode lines
			SumoCode codeLine = new SumoCode();
			codeLine.SetProperty("Symbol", "MODEL.Translation.Symbol");
			codeLine.SetProperty("Name", name);
			codeLine.SetProperty("$expSymbol", symbol);

			IList<SumoCode> expansion = null;

			_translatorLock.Protect(
				() =>
				{
					try
					{
						// The symbol is passed as the set of properties to expand. A GUI-friendly
						// error is logged and gives a null result.
						expansion = _translator.ExpandProperties(codeLine, "MODEL", table.GlobalModel.Name, new ProcessCodeLexer.Rule("", id.Attributes, id.Handlings), new HashSet<string>() { symbol });
					}
					catch (Utl.GUIFriendlyException ex)
					{
						GSE.Logger.LogException(ex);
						GSE.Logger.LogError("EXCEPTION", ex.DataToString());
					}
				});
			return expansion;
		}

		/// <summary>
		/// Updates the process unit code into the process unit object.
		/// </summary>
		/// <param name="pu">Process unit.</param>
		public void UpdateUnitCode(WorkingTable table, ProcUnit pu)
		{
			// A unit whose valid models include "!-none-!" has no code. The same check guards the
			// parameter update.
			if (pu.Shared.ValidModels.Contains("!-none-!"))
			{
				// If there is no valid model, there can be no unit code.
				return;
			}
			// Only the table's own plant-wide unit expands plant-wide code. Other plant-wide units
			// are skipped.
			if (table.IsPlantwide(pu) && table.Plantwide != pu)
			{
				return;
			}
			
			try
			{
				// Lock order is the unit's CodeLock first, then the translator lock. Other callers
				// here take them in the same order.
				pu.CodeLock.Protect(
				()=>
				{
					var id = new ExpanderCacheID(table, pu, "true");

					// Plant-wide code is expanded from the project's plant-wide file on every call
					// and bypasses the cache below.
					if (pu == table.Plantwide)
					{
						IList<SumoCode> L = null;
						_translatorLock.Protect(
							()=>
							{
								L = _translator.ExpandPlantwide(table.Project.GetPlantWideCodeFilePathInvariant(), "MODEL", table.GlobalModel.Name, "Code", id.Attributes, id.Handlings);
							});
						pu.Code.Clear();
						foreach (SumoCode sc in L)
						{
							// A code line falls back to Outputs when it has no Symbol. Lines with
							// neither are skipped.
							string s = sc.GetProperty("Symbol");
							if (string.IsNullOrEmpty(s))
							{
								s = sc.GetProperty("Outputs");
							}
							if (!string.IsNullOrEmpty(s))
							{
								var cp = new CodePiece();
								cp.Symbol = s;
								cp.Unit = sc.GetProperty("Unit");
								pu.Code.Add(cp);
							}
						}
						return;
					}
					// If the model, settings and unit have not changed since the last expansion,
					// the existing code is kept and only the hit count is raised.
					if (ExpanderCacheID.SameId(id, pu.CodeExpanderCacheID))
					{
						pu.CodeExpanderCacheHit++;
						return;
					}
					else
					{
						pu.CodeExpanderCacheID = id;
						pu.CodeExpanderCacheHit = 0;
					}

					// Parse the process code file...
					Utl.GroupedList<SumoCode> sumoCodeList = null;

					_translatorLock.Protect(
						() =>
						{
							sumoCodeList = _translator.ExpandProcessUnitCode(pu.Shared.CompName, "MODEL", pu.Parent.GlobalModel.Name, id.Attributes, id.Handlings);
						});
					pu.Code.Clear();
					foreach (SumoCode sc in sumoCodeList.GetRange("Code"))
					{
						string seembol = sc.GetProperty("Symbol");
						if (string.IsNullOrEmpty(seembol))
						{
							seembol = sc.GetProperty("Outputs");
						}
						if (!string.IsNullOrEmpty(seembol))
						{
							var cp = new CodePiece();
							cp.Symbol = seembol;
							cp.Unit = sc.GetProperty("Unit");
							pu.Code.Add(cp);
						}
					}
				});
			}
			catch (Utl.GUIFriendlyException ex)
			{
				GSE.Logger.LogException(ex);
				GSE.Logger.LogError("EXCEPTION", ex.DataToString());
				
				// On failure the code is cleared so a partial expansion is not left behind. The
				// cache id was already stored, though, so an unchanged id will not retry.
				pu.Code.Clear();
				SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_SMTERROR", LanguageSupport.Instance().Translate(ex.LangEntry, ex.GetLangParams())),
						   LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception ex)
			{
				GSE.Logger.LogException(ex);

				pu.Code.Clear();
				SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_SMTERROR", ex.Message),
						   LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Updates plantwide process code - equations and options.
		/// </summary>
		/// <param name="table"></param>
		public void UpdatePlantwideParameters(WorkingTable table)
		{
			// Nothing is expanded while the project is closing.
			if (GSE.ClosingProject)
			{
				return;
			}
			if (table.GlobalModel.Name == "none")
			{
				return;
			}
			try
			{
				table.Plantwide.ParameterLock.Protect(
				()=>
				{
					// A throwaway unit built from the first process-code setting only serves to
					// form a cache id for the table. This needs at least one configured process
					// code.
					ProcUnit pu = new ProcUnit(new SharedPUData(GSE.Settings.ProcessCodes[0]));
					pu.Parent = table;
					ExpanderCacheID id = new ExpanderCacheID(table, pu, "true");
					
					IList<SumoCode> L = null;
					_translatorLock.Protect(
						() =>
						{
							L = _translator.ExpandPlantwide(table.Project.GetPlantWideCodeFilePathInvariant(), "MODEL", table.GlobalModel.Name, "Parameters", id.Attributes, id.Handlings);
						});

					table.Plantwide.Parameters = UpdateParameterCollection(table.Plantwide.Parameters, L, "Plantwide");

					#region clear SRTextension, HRTextension and FlowDepGas parameter and table collections 
					// The SRT, HRT and flow-dependent collections are rebuilt on each call from
					// the equation pages below.
					table.SRTUnit.Parameters.ParameterByKey.Clear();
					table.SRTUnit.Parameters.ParameterBySymbol.Clear();
					table.SRTUnit.Parameters.ParameterByCppSymbol.Clear();
					table.SRTUnit.Parameters.Tables.Clear();

					table.HRTUnit.Parameters.ParameterByKey.Clear();
					table.HRTUnit.Parameters.ParameterBySymbol.Clear();
					table.HRTUnit.Parameters.ParameterByCppSymbol.Clear();
					table.HRTUnit.Parameters.Tables.Clear();

					table.FlowDepUnit.Parameters.ParameterByKey.Clear();
					table.FlowDepUnit.Parameters.ParameterBySymbol.Clear();
					table.FlowDepUnit.Parameters.ParameterByCppSymbol.Clear();
					table.FlowDepUnit.Parameters.Tables.Clear(); 
					#endregion

					foreach (GeneralEquationTab page in GSE.PlantWide.GetEquationPages())
					{
						if (page.Chart.Parameters.Rows.Count > 0 && page.Chart.ExportsParameters)
						{
							page.Chart.Parameters.Owner.Tables.Add(page.Chart.Parameters);
						    foreach (Parameter row in page.Chart.Parameters.Rows)
							{
								if (row.Disabled) continue;
								// Disabled rows are not registered. The C++ lookup key is the
								// symbol converted to ASCII with "_" as the replacement.
								row.Collection.ParameterByCppSymbol[HumanToAsciiConversion.Translate(row.Symbol, "_")] = row;
								row.Collection.ParameterByKey[row.Key] = row;
								row.Collection.ParameterBySymbol[row.Symbol] = row;
							}
						}
					}
				}
				);
			}
			catch (Utl.GUIFriendlyException ex)
			{
				GSE.Logger.LogException(ex);
				GSE.Logger.LogError("EXCEPTION", ex.DataToString());

				// After an error, the plant-wide parameters are rebuilt from an empty list, which
				// leaves the earlier ones present but disabled.
				table.Plantwide.Parameters = UpdateParameterCollection(table.Plantwide.Parameters, new List<SumoCode>(), table.Plantwide.Name);
				SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_SMTERROR", LanguageSupport.Instance().Translate(ex.LangEntry, ex.GetLangParams())),
						   LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception ex)
			{
				GSE.Logger.LogException(ex);

				table.Plantwide.Parameters = UpdateParameterCollection(table.Plantwide.Parameters, new List<SumoCode>(), table.Plantwide.Name);
				SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_SMTERROR", ex.Message),
						   LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Gets codes from the given systemcode sheet. Useful for loading e.g. network topology basecases.
		/// </summary>
		/// <param name="table">Standard working table.</param>
		/// <param name="sheet">The sheet to search from.</param>
		/// <returns>A list of sumo code objects.</returns>
		public IEnumerable<SumoCode> GetCodesFromSystemcode(WorkingTable table, string sheet)
		{
			IEnumerable<SumoCode> lst = null;
			_translatorLock.Protect(
			()=>{
					ExpanderCacheID id = new ExpanderCacheID(table, null, "true");
					lst = _translator.GetSystemCodeExpanded(sheet, "MODEL", table.GlobalModel.Name, id.Attributes, id.Handlings);
					// The preprocessor is reset on each system-code read, while the translator
					// lock is still held.
					_translator.SetPreprocessor(new DefaultPreProcessor());
				});

			return lst;
		}

		/// <summary>
		/// Updates parameters for a process unit.
		/// </summary>
		/// <param name="table"></param>
		/// <param name="pu"></param>
		public void UpdateUnitParameters(WorkingTable table, ProcUnit pu)
		{
			// Update plantwide parameters
			if (table.IsPlantwide(pu))
			{
				UpdatePlantwideParameters(table);
				return;
			}

			if (pu.Shared.ValidModels.Contains("!-none-!"))
			{
				// If there is no valid model, there can be no unit code.
				return;
			}

			pu.ParameterLock.Protect(
			()=>{
					ExpanderCacheID id = new ExpanderCacheID(table, pu, "true");

					// Parameters are skipped when nothing in the cache id has changed.
					if (ExpanderCacheID.SameId(id, pu.ParameterExpanderCacheID))
					{
						pu.ParameterExpanderCacheHit++;
						return;
					}
					else
					{
						pu.ParameterExpanderCacheID = id;
						pu.ParameterExpanderCacheHit = 0;
					}
					// A unit that is not valid for the model keeps its parameters only as disabled
					// entries.
					if (!pu.IsValidForModel)
					{
						pu.Parameters = UpdateParameterCollection(pu.Parameters, new List<SumoCode>(), pu.Name);
						return;
					}
					Utl.GroupedList<SumoCode> result = null;

					_translatorLock.Protect(
						() =>
						{
							try
							{
								result = _translator.ExpandProcessUnitParameters(pu.VisibleName, pu.Shared.CompName, "MODEL", pu.Parent.GlobalModel.Name, id.Attributes, id.Handlings);
								pu.Parameters = UpdateParameterCollection(pu.Parameters, result.GetRange("Parameters"), pu.Name);
								pu.CALLEMEXError = false;
							}
							catch (Utl.GUIFriendlyException ex)
							{
								GSE.Logger.LogException(ex);
								GSE.Logger.LogError("EXCEPTION", ex.DataToString());
								pu.CALLEMEXError = true;
								pu.Parameters = UpdateParameterCollection(pu.Parameters, new List<SumoCode>(), pu.Name);
								SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_SMTERROR", LanguageSupport.Instance().Translate(ex.LangEntry, ex.GetLangParams())),
										   LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
							}
							catch (Exception ex)
							{
								GSE.Logger.LogException(ex);
								pu.CALLEMEXError = true;
								pu.Parameters = UpdateParameterCollection(pu.Parameters, new List<SumoCode>(), pu.Name);
								SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_SMTERROR", ex.Message),
										   LanguageSupport.Instance().Translate("@ERROR_PROCESSCODE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
							}
							
						});
				});
		}

		/// <summary>
		/// Returns the given sheet for given process unit.
		/// </summary>
		/// <param name="pu">The process unit.</param>
		/// <param name="sheet">The sheet name.</param>
		/// <returns>A list of sumo code objects.</returns>
		public IList<SumoCode> GetSheet(WorkingTable table, ProcUnit pu, string sheet)
		{
			ExpanderCacheID id = new ExpanderCacheID(table, pu, "true");

			return _translatorLock.Protect(
				()=>
				{
					try
					{
						return _translator.ExpandProcessUnit(pu.Shared.CompName, "MODEL", pu.Parent.GlobalModel.Name, sheet, id.Attributes, id.Handlings);
					}
					catch (Exception)
					{
						throw;
					}
				});
		}

		/// <summary>
		/// Updates parameters for a model.
		/// </summary>
		/// <param name="m"></param>
		public void UpdateModelParameters(Model m)
		{
			IList<SumoCode> lst = null;
			// The "none" model has no parameters and its collection is left as it is.
			if (m.Name == "none")
			{
				return;
			}
			_translatorLock.Protect(
				() =>
				{
					_translator.AddModelWithCheck("MODEL", m.Name);
					lst = _translator.GetModelCode(m.Name, "Parameters");
				});

			m.Parameters = UpdateParameterCollection(m.Parameters, lst, m.Name);
		}


		/// <summary>
		/// Extracts the array default id from the given code container. It will collect all element and interval type
		/// definitions, and will call for head interval definition where all indexing piggybacks.
		/// </summary>
		/// <param name="sc">The code line in which to search array definitions.</param>
		/// <param name="blameName">Name to blame in case of indexing errors.</param>
		/// <param name="symbol">Symbol to blame in case of indexing errors.</param>
		/// <returns></returns>
		static string GetArrayDefaultId(SumoCode sc, string blameName, string symbol)
		{
			// Builds the default id as "front|head|back". Front holds the values for indices
			// 1..lastIdx, head is the default taken from a reversed interval, and back holds the
			// values for firstIdx..0. For example, elements 1 and 2 set to "a" and "b", a head
			// default "x" and element -0 set to "z" give "a;b|x|z". Indices missing from dic are
			// skipped, not padded, so a gap shifts the later values left.
			Dictionary<int, string> dic = new Dictionary<int, string>();
			string headDefault = "";
			int lastIdx = 0; // To extend the array to match lastly defined element
			int firstIdx = 1; // To extend the array to match firstly defined element

			foreach (string key in sc.PropertyNames)
			{
				string k = key.ToLowerInvariant();
				Match m;
				
				m = Constants.ParameterTables.ArrayHeaderIntervalRegex.Match(k);
				if (m != null && m.Success)
				{
					int first = IndexFromElementID(m.Groups[2].Value);
					int last = IndexFromElementID(m.Groups[3].Value);
					if (first == int.MaxValue || last == int.MaxValue)
					{
						TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, string.Format("{0}  {1} has bad indexing", symbol, key), "-", Logic.Projects.BasicErrorTypes.Warning));
						continue;
					}
					// A forward interval fills first..last-1, because the end is exclusive: first
					// 1 and last 3 fill indices 1 and 2. lastIdx still grows to last, so index 3
					// is listed only if some element sets it. An interval with last < first is
					// read as the head default instead.
					if (last >= first)
					{
						if (last > lastIdx)
						{
							lastIdx = last;
						}
						for (int i = first; i < last; ++i)
						{
							dic[i] = sc.GetProperty(key);
						}
					}
					else
					{
						headDefault = sc.GetProperty(key);
					}
				}

				m = Constants.ParameterTables.ArrayHeaderTailIntervalRegex.Match(k);
				if (m != null && m.Success)
				{
					int first = IndexFromElementID(m.Groups[2].Value);
					int last = IndexFromElementID(m.Groups[3].Value);
					if (first == int.MaxValue || last == int.MaxValue)
					{
						TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, string.Format("{0}  {1} has bad indexing", symbol, key), "-", Logic.Projects.BasicErrorTypes.Warning));
						continue;
					}
					if (first < firstIdx)
					{
						firstIdx = first;
					}
					// Tail intervals only move firstIdx down. Any positive indices they write are
					// still listed only up to lastIdx.
					for (int i = first; i < last; ++i)
					{
						dic[i] = sc.GetProperty(key);
					}
				}

				m = Constants.ParameterTables.ArrayHeaderElementRegex.Match(k);
				if (m != null && m.Success)
				{
					int elem = IndexFromElementID(m.Groups[2].Value);
					// The value is stored before the bad-index check, so a bad id leaves an entry
					// under int.MaxValue. The loops below never read that entry.
					dic[elem] = sc.GetProperty(key);
					if (elem == int.MaxValue)
					{
						TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, string.Format("{0} has bad indexing", symbol), "-", Logic.Projects.BasicErrorTypes.Warning));
					}
					else
					{
						// A back element (0 or below) lowers firstIdx, and a front element (above
						// 0) raises lastIdx. Together they set how far the two loops below reach.
						if (elem <= 0 && elem <= firstIdx)
						{
							firstIdx = elem;
						}
						if (elem > 0 && elem >= lastIdx)
						{
							lastIdx = elem;
						}
					}
				}
			}
			List<string> upwards = new List<string>();
			List<string> downwards = new List<string>();

			for (int i = 1; i <= lastIdx; i++)
			{
				if (dic.ContainsKey(i)) upwards.Add(dic[i]);
			}
			for (int i = firstIdx; i <= 0; i++)
			{
				if (dic.ContainsKey(i)) downwards.Add(dic[i]);
			}
			return string.Format("{0}|{1}|{2}", string.Join(";", upwards), headDefault, string.Join(";", downwards));
		}

		/// <summary>
		/// Returns a hash value for this Sumo code.
		/// </summary>
		/// <param name="o">Sumo code</param>
		/// <returns>Hash value for </returns>
		public static string GetSumoCodeHash(SumoCode o)
		{
			StringBuilder hashWorker = new StringBuilder();
			List<string> keys = new List<string>(5);
			foreach (string s in o.PropertyNames)
			{
				// Properties starting with "$" (name, adv, info, original, expSymbol) are left out
				// of the hash. Changing them keeps a parameter's identity, so its user value is
				// kept.
				if (s.StartsWith("$"))
				{
					continue;
				}
				keys.Add(s);
			}
			// Keys are sorted so the property order does not change the hash. Only the values go
			// into the hashed text, each followed by ";;".
			keys.Sort();
			foreach (string s in keys)
			{
				hashWorker.Append(o.GetProperty(s) + ";;");
			}
			return DConv.MD5ofString(hashWorker.ToString());
		}

		/// <summary>
		/// Updates the parameter collection for a given list of sumo codes. It will update the original collection
		/// if parameter already existed, or create a new one if there wasn't parameter with that name.
		/// </summary>
		/// <param name="original">The original collection. Previous values are conserved if a matching parameter is found.</param>
		/// <param name="lst">The list of sumo codes to base the parameters upon.</param>
		/// <param name="blameName">Name of the party to blame about the parameters. Normally model or unit name.</param>
		/// <returns>The new parameter list.</returns>
		public static ParameterCollection UpdateParameterCollection(ParameterCollection original, IList<SumoCode> lst, string blameName)
		{
			// Builds a fresh collection. Old parameters are found through original.ParameterByKey
			// and removed from it as they are reused, so whatever is left at the end is the set
			// that no longer appears in the code.
			ParameterCollection pc = new ParameterCollection(original.OwnerUnit, original.Name);

			const string nameKey = "$name";
			const string advKey = "$adv";
			const string originalKey = "$original";
			const string infoKey = "$info";

			List<ArrayElementProxy> arrayElements = new List<ArrayElementProxy>();

			List<Parameter> keyParameters = new List<Parameter>();
			foreach (SumoCode sc in lst)
			{
				// Get the parameter. If it did not exist in original, create new.
				string name = DConv.ToSafeString(sc.GetProperty(nameKey),"");

				ParameterTable pt = pc.GetParameterTable(name, true);
				pt.MarkedAdvanced = sc.GetProperty(advKey) != null;
				pt.Rule_Matrix = (DConv.ToSafeString(sc.GetProperty(infoKey),"").Contains("GUI(Matrix)"));
				pt.Info = DConv.ToSafeString(sc.GetProperty(infoKey), "");
				string symbol = sc.GetProperty("Symbol");

				string symbolHash = GetSumoCodeHash(sc);


				Parameter param = null;
				// if there was an old parameter, we want to use that. E.g. to preserve values
				bool hashMatch = true;
				// A parameter whose code hash is unchanged is reused. It is still rebuilt as a new
				// one unless its default id is unchanged or the user has edited its value.
				// hashMatch is true when a new Parameter must be created.
				if (original.ParameterByKey.ContainsKey(symbolHash))
				{
					param = original.ParameterByKey[symbolHash];
					param.Symbol = symbol;

					string def = sc.GetProperty("Default");
					string definitionArrayId;
					if (def == null)
					{
						definitionArrayId = GetArrayDefaultId(sc, blameName, symbol);
					}
					else
					{
						// A scalar default goes through a double and back, so "1.0" and "1" give
						// the same id and do not count as a changed definition.
						definitionArrayId = SumoConverter.ToString(SumoConverter.ToDouble(def));
					}
					param.Dimensionating.Clear();
					if (param.DefaultId == definitionArrayId || !param.IsDefault(false))
					{
						// The definition is unchanged or the user has changed the value, so the old parameter is kept.
						// Its default definition is updated if it changed.
						if (param.DefaultId != definitionArrayId)
						{
							param.DefaultId = definitionArrayId;
							param.DefaultValue = def;
							param.CreateArrayDefaults();
							param.View = null;
						}
						hashMatch = false;
					}
						param.Disabled = false;
						// Removed from original whether it is kept or rebuilt, so it is not
						// disabled again by the loop over leftovers.
						original.ParameterByKey.Remove(param.Key);
				}
				if (hashMatch)
				{
					Match m = Constants.ParameterTables.ArrayElementRegex.Match(symbol);
					// An element-style index found after the start of the symbol is rejected here,
					// before a parameter is created.
					if (m != null && m.Success && m.Index > 0)
					{
						TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, string.Format("{0} indexing is no longer supported", symbol), "-", Logic.Projects.BasicErrorTypes.Warning));
						continue;
					}
					param = new Parameter();
					param.Symbol = symbol;
					param.Key = symbolHash;
					// Default takes priority over Value. A numeric default is normalised the same
					// way as for reused parameters, so later DefaultId comparisons match. With no
					// default, the parameter is an array and its id comes from the indexed
					// headers.
					param.DefaultValue = sc.GetProperty("Default");
					if (param.DefaultValue == null)
					{
						param.DefaultValue = sc.GetProperty("Value");
					}
					if (param.DefaultValue != null)
					{
						param.DefaultValue = SumoConverter.ToString(SumoConverter.ToDouble(param.DefaultValue));
						param.DefaultId = param.DefaultValue;
					}
					else
					{
						param.DefaultId = GetArrayDefaultId(sc, blameName, symbol);
					}
					param.DefaultDecimals = param.Decimals = SumoConverter.ToInt(sc.GetProperty("Decimals"), -1);
					param.Disabled = false;
					param.Errorous = false;
					param.DefaultComment = param.Comment = DConv.ToSafeString(sc.GetProperty("Principle/comment"), "");
					// Missing limits fall back to double.MaxValue and double.MinValue, which means
					// the value is unbounded.
					param.HighLimit = SumoConverter.ToDouble(sc.GetProperty("High limit"), double.MaxValue);
					param.LowLimit = SumoConverter.ToDouble(sc.GetProperty("Low limit"), double.MinValue);
					param.Name = sc.GetProperty("Name");
					param.Rule.ParseRules(DConv.ToSafeString(sc.GetProperty("Rule"), ""));
					param.SymbolBeforeExpansion = sc.GetProperty(originalKey);
					param.OriginalName = sc.GetProperty("$originalName");
					param.ExpSymbol = sc.GetProperty("$expSymbol");
					param.Unit = sc.GetProperty("Unit");
					// Default id does not list variables which are within process unit conditionals as they may not be dimensionating.
					if (param.DefaultValue == null)
					{

						// Array element values are only queued here. They are applied after all
						// parameters exist, because the array sizes come from CreateArrayDefaults
						// and the dimensionating links.
						foreach (string key in sc.PropertyNames)
						{
							string k = key.ToLowerInvariant();

							m = Constants.ParameterTables.ArrayHeaderIntervalRegex.Match(k);
							if (m != null && m.Success)
							{
								int first = IndexFromElementID(m.Groups[2].Value);
								int last = IndexFromElementID(m.Groups[3].Value);
								if (first == int.MaxValue || last == int.MaxValue)
								{
									TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, string.Format("{0}  {1} has bad indexing", symbol, key), "-", Logic.Projects.BasicErrorTypes.Warning));
									continue;
								}
								if (last >= first)
								{
									for (int i = first; i < last; ++i)
									{
										ArrayElementProxy procy = new ArrayElementProxy();
										procy.OriginalSymbol = string.Format("{0}  {1}", param.Symbol, key);
										procy.Symbol = param.Symbol;
										procy.Index = i;
										procy.Value = sc.GetProperty(key);
										arrayElements.Add(procy);
									}
								}
								else
								{
									// Interval default value
									param.DefaultValue = sc.GetProperty(key);
								}
							}

							m = Constants.ParameterTables.ArrayHeaderTailIntervalRegex.Match(k);
							if (m != null && m.Success)
							{
								int first = IndexFromElementID(m.Groups[2].Value);
								int last = IndexFromElementID(m.Groups[3].Value);
								if (first == int.MaxValue || last == int.MaxValue)
								{
									TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, string.Format("{0}  {1} has bad indexing", symbol, key), "-", Logic.Projects.BasicErrorTypes.Warning));
									continue;
								}
								for (int i = first; i < last; ++i)
								{
									ArrayElementProxy procy = new ArrayElementProxy();
									procy.OriginalSymbol = string.Format("{0}  {1}", param.Symbol, key);
									procy.Symbol = param.Symbol;
									procy.Index = i;
									procy.Value = sc.GetProperty(key);
									arrayElements.Add(procy);
								}
							}

							m = Constants.ParameterTables.ArrayHeaderElementRegex.Match(k);
							if (m != null && m.Success)
							{
								string indexString = m.Groups[2].Value;
								ArrayElementProxy procy = new ArrayElementProxy();
								procy.OriginalSymbol = param.Symbol + "  " + key;
								procy.Symbol = param.Symbol;
								procy.Index = IndexFromElementID(indexString);
								procy.Value = sc.GetProperty(key);
								if (procy.Index == int.MaxValue)
								{
									TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, string.Format("{0} has bad indexing", procy.OriginalSymbol), "-", Logic.Projects.BasicErrorTypes.Warning));
									continue;
								}
								arrayElements.Add(procy);
							}
						}
					}
					// A new parameter starts at its default, so IsDefault is true until the user
					// edits it.
					param.Value = param.DefaultValue;
				}

				param.Collection = pc;
				param.Table = pt;
				// int.MinValue means the rule gave no key-parameter order.
				if (param.Rule.KeyParameter > int.MinValue)
				{
					keyParameters.Add(param);
				}
				// When a symbol appears twice, the first one wins. The later one is reported and
				// dropped, but it can already be in keyParameters.
				if (pc.ParameterBySymbol.ContainsKey(param.Symbol))
				{
					TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, string.Format("{0} appears twice in {1}'s parameters",param.Symbol,blameName), "-", Logic.Projects.BasicErrorTypes.Warning));
					continue;
				}
				pc.Add(param, true);
			}

			// Parameters no longer produced by the code are kept in a disabled state so their
			// values survive, unless they are marked DropOnExpand.
			foreach (KeyValuePair<string,Parameter> entry in original.ParameterByKey)
			{
				if (entry.Value.DropOnExpand) continue;
				entry.Value.Disabled = true;
				pc.Add(entry.Value, false);
			}

			// Initialize dimensionating arrays...
			foreach (Parameter p in pc.ParameterBySymbol.Values)
			{
				if (!p.Rule.IsArray())
				{
					continue;
				}

				try
				{
					if (p.ArrayDefaults.Count == 0)
					{ // This should never happen
						p.CreateArrayDefaults();
					}
					// Links each array to the parameter named by its first dimension. If that
					// symbol is missing, the lookup throws and the error is only logged.
					Parameter p2 = pc.ParameterBySymbol[p.Rule.Dimensions[0]];
					if (!p2.Dimensionating.Contains(p.Symbol))
					{
						p2.Dimensionating.Add(p.Symbol);
					}
				}
				catch (Exception ex)
				{
					GSE.Logger.LogException(ex);
				}
			}

			// Now specify the element values for arrays
			foreach (ArrayElementProxy ep in arrayElements)
			{
				if (!pc.ParameterBySymbol.ContainsKey(ep.Symbol))
				{
					TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, string.Format("{0} does not refer to an existing array in {1}",ep.OriginalSymbol,blameName), "-", Logic.Projects.BasicErrorTypes.Warning));
					continue;
				}
				Parameter p = pc.ParameterBySymbol[ep.Symbol];
				// A positive index counts from the front and is 1-based, so index 3 writes
				// ArrayDefaults[2]. ArrayFixedElements becomes the highest front index set.
				if (ep.Index > 0)
				{
					// From front
					if (ep.Index > p.ArrayDefaults.Count)
					{
						TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, string.Format("{0} indexes outside of the referred array in {1}", ep.OriginalSymbol, blameName), "-", Logic.Projects.BasicErrorTypes.Warning));
						continue;
					}
					p.ArrayDefaults[ep.Index - 1] = ep.Value;
					if (p.ArrayFixedElements < ep.Index)
					{ // There cannot be a gap between the fixed elements,
						// And there cannot be a fixed element if there is an index gap.
						p.ArrayFixedElements = ep.Index;
					}
					continue;
				}
				else
				{
					// From back
					if (-ep.Index >= p.ArrayDefaults.Count)
					{ // 0 means last element of the array.
						TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, string.Format("{0} indexes outside of the referred array in {1}", ep.OriginalSymbol, blameName), "-", Logic.Projects.BasicErrorTypes.Warning));
						continue;
					}
					p.ArrayDefaults[p.ArrayDefaults.Count - 1 + ep.Index] = ep.Value;
					if (p.ArrayExpandFromBack < -ep.Index + 1)
					{
						p.ArrayExpandFromBack = -ep.Index + 1;
					}
					continue;
				}
			}



			// Then update the value collections from the defaults, because their sizes were all probably altered...
			foreach (Parameter p in pc.ParameterBySymbol.Values)
			{
				if (!p.Rule.IsArray())
				{
					continue;
				}
				// Values are rebuilt from the defaults. Passing true keeps user-changed values
				// where DefaultValue differs from Value.
				p.CreateArrayValues(p.DefaultValue != p.Value);
				// Fixed front and back elements need at least this many slots. For example, 2
				// front plus 1 back needs a length of 3, so the dimensionating parameter's low
				// limit is raised to 3.
				int arrayLength = p.ArrayFixedElements + p.ArrayExpandFromBack;
				string dimSymbol = p.Rule.Dimensions.FirstOrDefault();
				Parameter dim = dimSymbol != null && pc.ParameterBySymbol.ContainsKey(dimSymbol) ? pc.ParameterBySymbol[dimSymbol] : null;
				if (p.ArrayDefaults.Count < arrayLength)
				{
					TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, string.Format("{0} has {1} fixed elements, but it's default size is {2} in {3}", p.Symbol, arrayLength, p.ArrayDefaults.Count, blameName), "-", Logic.Projects.BasicErrorTypes.Warning));
					continue;
				}
				else if (dim != null && dim.LowLimit < arrayLength)
				{
					//Try to correct this. This can mean that the dimensionating parameter is e.g. hidden and is not found
					// in the plotter.
					dim.LowLimit = arrayLength;
					if (!dim.Rule.Constant)
					{
						TextBroadcaster.Broadcast(blameName, new SumoMessage(SumoMessageCategory.Initialization, string.Format("{0} has {1} fixed element, but {2} is not enforces this in {3}",p.Symbol,arrayLength, dim.Symbol , blameName), "-", Logic.Projects.BasicErrorTypes.Warning));
					}
				}
			}

			if (keyParameters.Count > 0)
			{
				// Key parameters get their own table, sorted by their key order and always shown
				// first.
				keyParameters.Sort(new KeyParameterComparer());
				ParameterTable pt = new ParameterTable(pc);
				pt.Name = LanguageSupport.Instance().Translate("Key parameters");
				pt.MarkedAdvanced = false;
				pc.Tables.Insert(0, pt);
				foreach (Parameter p in keyParameters)
				{
					pt.Rows.Add(p);
					pt.Table[p.Symbol] = p;
				}
			}

			return pc;
		}
		#endregion
	}
}
