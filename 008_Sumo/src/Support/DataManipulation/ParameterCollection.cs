using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using AlriBex.Support;
using System.Collections.Generic;
using System.Xml;

namespace Sumo.Support.DataManipulation {
	/// <summary>
	/// Holds the parameters of one unit, indexed three ways (key, symbol, and the symbol translated
	/// with HumanToAsciiConversion), plus the named tables that group them for display.
	/// </summary>
	class ParameterCollection {
		/// <summary>
		/// Gets or sets the tables.
		/// </summary>
		/// <value>The tables.</value>
		public List<ParameterTable> Tables { get; private set; }

		/// <summary>
		/// Gets or sets the parameter by Symbol.
		/// </summary>
		/// <value>The parameter.</value>
		public Dictionary<string, Parameter> ParameterBySymbol { get; private set; }

		/// <summary>
		/// Gets or sets the parameter by key.
		/// </summary>
		/// <value>The parameter.</value>
		public Dictionary<string, Parameter> ParameterByKey { get; private set; }

		/// <summary>
		/// Gets or sets the parameter by C++ symbol.
		/// </summary>
		/// <value>The parameter.</value>
		public Dictionary<string, Parameter> ParameterByCppSymbol { get; private set; }

		/// <summary>
		/// Gets or sets the name of the collection.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the owner unit.
		/// </summary>
		/// <value>The owner unit.</value>
		public ProcUnit OwnerUnit { get; set; }

		/// <summary>
		/// Adds the specified parameter.
		/// </summary>
		/// <param name="p">The parameter.</param>
		/// <param name="active">if set to <c>true</c> the parameter is also registered by symbol and added to its table.</param>
		public void Add(Parameter p, bool active = true) {
			// Every parameter is reachable by key, even an inactive one; only active parameters
			// get a symbol entry and a table row.
			ParameterByKey[p.Key] = p;
			if (!active)
				return;

			// A later parameter with the same symbol replaces the earlier one in both symbol maps,
			// but the table row below keeps the first one added.
			ParameterBySymbol[p.Symbol] = p;
			ParameterByCppSymbol[HumanToAsciiConversion.Translate(p.Symbol, "_")] = p;

			// The table dictionary guards against adding the same symbol twice to Rows, so
			// re-adding a parameter leaves the row order unchanged.
			if (p.Table != null && !p.Table.Table.ContainsKey(p.Symbol)) {
				p.Table.Rows.Add(p);
				p.Table.Table.Add(p.Symbol, p);
			}
		}

		/// <summary>
		/// Returns a parameter table with the given name.
		/// If necessary, creates a new one.
		/// </summary>
		/// <param name="name">The name of the table.</param>
		/// <param name="createIfNeeded">if set to <c>true</c> create the table if it does not exist.</param>
		/// <returns>The parameter table, or <c>null</c> if not exists and create is <c>false</c>.</returns>
		public ParameterTable GetParameterTable(string name, bool createIfNeeded = true) {
			// Linear search by exact, case-sensitive name; the first match wins.
			foreach (ParameterTable p in Tables) {
				if (p.Name == name) {
					return p;
				}
			}

			// A created table is appended, so tables keep the order in which their names were
			// first requested.
			if (createIfNeeded) {
				ParameterTable p = new ParameterTable(this);
				p.Name = name;
				Tables.Add(p);
				return p;
			}

			return null;
		}

		/// <summary>
		/// Parameters collection constructor.
		/// </summary>
		public ParameterCollection(ProcUnit owner, string name) {
			Tables = new List<ParameterTable>();
			ParameterBySymbol = new Dictionary<string, Parameter>();
			ParameterByKey = new Dictionary<string, Parameter>();
			ParameterByCppSymbol = new Dictionary<string, Parameter>();
			Name = name;
			OwnerUnit = owner;
		}

		/// <summary>
		/// Updates the parameters from XML node.
		/// </summary>
		/// <param name="node">The node.</param>
		public void UpdateParametersFromXMLNode(XmlNode node, BasicProjectErrorManager errors, string blamename) {
			// Entries are looked up by symbol, so the "key" attribute in the XML holds the symbol,
			// not Parameter.Key.
			Dictionary<string, Parameter> pa = ParameterBySymbol;

			foreach (XmlNode n in node.ChildNodes) {
				if (n.Name == "parameter") {
					string key = n.ReadParamString("key", "");
					string val = n.ReadParamString("value", "");
					string comment = n.ReadParamString("comment", null);
					// A missing unit attribute falls back to "!!SystemDefault!!", the same marker
					// that IsDefault treats as an unchanged unit.
					string unit = n.ReadParamString("unit", "!!SystemDefault!!");
					// -1 means the attribute is absent; the parameter then keeps its current
					// Decimals.
					int decims = n.ReadParamInt("decimals", -1);
					// A node with an empty value but child nodes is a group whose children each
					// carry their own key and value; only the value is read from them.
					if (string.IsNullOrEmpty(val) && n.ChildNodes.Count > 0) {
						foreach (XmlNode n2 in n.ChildNodes) {
							string ckey = n2.ReadParamString("key", "");
							string cval = n2.ReadParamString("value", "");
							if (!pa.ContainsKey(ckey)) {
								errors.AddError(BasicErrorTypes.Warning
									, LanguageSupport.Instance().Translate("@PROJECTISSUE_PARAMETER_SUMOSYMBOLMISSING", ckey, blamename, cval)
									, LanguageSupport.Instance().Translate("@PROJECTISSUE_PARAMETER_SUMOSYMBOLMISSING_SUGGESTION"), 5);
								// An unknown child symbol is reported as a warning and skipped, so
								// one bad entry does not stop the others from loading.
								continue;
							}
							pa[ckey].Value = cval;
						}
						continue;
					}

					if (!pa.ContainsKey(key)) {
						// An unknown symbol is first offered to the plugin converter, which may
						// map it onto current parameters; a warning is raised only if the
						// converter declines.
						if (!Plugins.PluginList.PUConverter.SetParameter(pa, key, val, errors, blamename, comment, unit)) {
							errors.AddError(BasicErrorTypes.Warning,
								LanguageSupport.Instance().Translate("@PROJECTISSUE_PARAMETER_SUMOSYMBOLMISSING", key, blamename, val),
								LanguageSupport.Instance().Translate("@PROJECTISSUE_PARAMETER_SUMOSYMBOLMISSING_SUGGESTION"), 5);
						}
						continue;
					}

					// An empty or whitespace value leaves the current value untouched, yet unit,
					// decimals and comment below are still applied.
					if (!string.IsNullOrWhiteSpace(val)) {
						if (pa[key].Rule.ScalarType == ScalarType.Real) {
							if (pa[key].Rule.Dimensions.Count > 0)
							{
								string[] l = val.Split(' ');
								List<string> elements = new List<string>(l.Length);

								foreach (string s in l) {
									elements.Add(SumoConverter.ToString(SumoConverter.ToDouble(s, 0d)));
								}

								pa[key].Value = string.Join(" ", elements);
							}
							else {
								pa[key].Value = SumoConverter.ToString(SumoConverter.ToDouble(val));
							}
						}
						else {
							pa[key].Value = val;
						}
					}
					// The saved unit is applied only if it can be converted from the parameter's
					// base unit; otherwise the current unit stays as it was.
					if (UnitConverter.MasterInstance.CanConvert(pa[key].Unit, unit)) {
						pa[key].CurrentUnit = unit;
					}

					if (decims >= 0) {
						pa[key].Decimals = decims;
					}
					if (comment != null) {
						pa[key].Comment = comment;
					}

				}
			}

			// Runs after all values are read, because an array length comes from another
			// parameter's value that may appear later in the XML.
			foreach (KeyValuePair<string, Parameter> p in ParameterBySymbol) {
				// Reparsing rebuilds ArrayValues from the loaded Value string and resizes it to
				// its dimension.
				p.Value.CreateArrayValues(true);
			}
		}

		/// <summary>
		/// Adds the parameter set in XML format as string.
		/// </summary>
		/// <param name="sbuilder">The string builder.</param>
		/// <param name="tab">The tab.</param>
		public void ObjectXml(IStringBuilder sbuilder, string tab) {
			sbuilder.Append(tab);
			ProjectXmlHelper.StartXmlTag(sbuilder, "parameterset");
			ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
			sbuilder.Append(">\n");
			foreach (KeyValuePair<string, Parameter> p in ParameterBySymbol) {
				// Only changed parameters are written; disabled and drop-on-expand ones are never
				// saved.
				if (!p.Value.Disabled && !p.Value.DropOnExpand && !p.Value.IsDefault()) {
					sbuilder.Append(tab + "  ");

					ProjectXmlHelper.StartXmlTag(sbuilder, "parameter");
					ProjectXmlHelper.AddXmlParam(sbuilder, "key", p.Key);
					// The value attribute is left out when only unit, decimals or comment differ,
					// so loading keeps the current default value.
					if (!p.Value.IsDefault(false)) {
						ProjectXmlHelper.AddXmlParam(sbuilder, "value", p.Value.Value);
					}
					ProjectXmlHelper.AddXmlParam(sbuilder, "unit", p.Value.CurrentUnit);
					ProjectXmlHelper.AddXmlParam(sbuilder, "decimals", p.Value.Decimals.ToString());
					// The comment is written only if it differs from the default, mirroring the
					// null check on load.
					if (p.Value.Comment != p.Value.DefaultComment) {
						ProjectXmlHelper.AddXmlParam(sbuilder, "comment", p.Value.Comment);
					}
					sbuilder.Append("/>\n");
				}
			}
			sbuilder.Append(tab);
			ProjectXmlHelper.CloseXmlTag(sbuilder, "parameterset");
		}
	}
}
