/*
 * Parses semicolon-separated rule text into array dimension names, a key index, a static name,
 * flags and a scalar type; ParseRules resets every field first, so a Rule can be parsed again
 * without keeping old values.
 */
using System;
using System.Collections.Generic;
using Sumo.Logic.Plants;
using System.Text.RegularExpressions;
using AlriBex.Support;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.TableViews;

namespace Sumo.Support.DataManipulation {
	///<summary>Determines the scalar type of the parameter list</summary>
	internal enum ScalarType { Real, Bool, Int, Dimension, String }

	class Rule {
		public List<string> Dimensions = new List<string>();
		public string OriginalText = "";
		public bool PlusOne;
		public string Static = "";
		public bool Constant;
		/// <summary>
		/// Int32.MinValue means no key( item was given or its number failed to parse.
		/// </summary>
		public int KeyParameter = Int32.MinValue;
		public ScalarType ScalarType;

		public Rule() {
			
		}

		public void ParseRules(string rule) {
			Dimensions.Clear();
			KeyParameter = Int32.MinValue;
			OriginalText = rule;
			PlusOne = false;
			Constant = false;
			Static = "";
			ScalarType = ScalarType.Real;
			
			if (string.IsNullOrEmpty(rule)) {
				return;
			}

			string[] rules = rule.Split(';');
			for (int i = 0; i < rules.Length; i++) {
				rules[i] = rules[i].Trim();
				// Items matching the array pattern only add a dimension name; all other items go
				// through the key(, static( and keyword checks.
				Match m = Constants.ParameterTables.ArrayRegex.Match(rules[i]);
				if (m != null && m.Success) {
					Dimensions.Add(m.Groups[1].Value);
				}
				else {
					if (rules[i].ToLowerInvariant().StartsWith("key("))
					{
						// Drops the four-character prefix and every closing bracket: "key(3)"
						// becomes "3", giving 3.
						rules[i] = rules[i].Substring(4).Replace(")", "").Trim();
						KeyParameter = SumoConverter.ToInt(rules[i], Int32.MinValue);
					}

					if (rules[i].ToLowerInvariant().StartsWith("static("))
					{
						rules[i] = rules[i].Substring(7).Replace(")", "").Trim();
						Static = rules[i].ToUpperInvariant();
					}

					// Keywords match case-insensitively and unknown items are ignored; when
					// several items set ScalarType or Static, the last one in the text wins.
					switch (rules[i].Trim().ToLowerInvariant()) {
						default:
							break;
						case "constant":
							Constant = true;
							break;
						case "dimension":
							ScalarType = ScalarType.Dimension;
							Static = "DIMENSION";
							break;
						case "plusone":
							PlusOne = true;
							break;
						case "boolean":
							ScalarType = ScalarType.Bool;
							break;
						case "integer":
							ScalarType = ScalarType.Int;
							break;
						case "string":
							ScalarType = ScalarType.String;
							break;
					}
				}
			}

		}

		public bool IsArray() {
			return Dimensions.Count > 0;
		}

		public override string ToString() {
			return OriginalText;
		}
	}

}
