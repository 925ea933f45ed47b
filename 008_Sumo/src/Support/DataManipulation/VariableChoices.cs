/*
 * Holds a two-level list of choices, each group holding secondary choices, filled either by a
 * supplied Fill delegate or from the plant's "Plantwide setup" codes. SelectedIndex picks a group,
 * and a value equal to Choices.Count means the custom text in CustomChoice. ObjectXml saves the
 * selection by symbol and FromXml matches it back against the current Choices, so the list must be
 * filled before FromXml runs.
 */
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using System;
using System.Collections.Generic;

namespace Sumo.Support.DataManipulation {
	internal class VariableChoices {
		private Action<string> _action;

		public bool AllowCustom { get; set; }

		public string CustomChoice { get; set; }

		public List<VariableChoice> Choices { get; private set; }

		public int SelectedIndex { get; set; }

		public string Name { get; set; }

		public string TranslatedName {
			get { return LanguageSupport.Instance().TranslateEntryWithDefault(Name, Name); }
		}

		public BasicProject Project { get; set; }

		public VariableChoices(string name, bool allowcustom, Action<string> action, BasicProject project, Action fill = null) {
			// Fill is set before UpdateToModel runs at the end of the constructor, which would
			// otherwise use the default filling.
			Fill = fill;
			Project = project;
			Name = name;
			AllowCustom = allowcustom;
			_action = action;
			Choices = new List<VariableChoice>();
			Visible = true;
			UpdateToModel();
		}

		public Action Fill { get; set; }

		public bool Visible { get; set; }

		/// <summary>
		/// A null string is ignored; otherwise it is recorded in LastAction before the callback
		/// runs.
		/// </summary>
		public void Action(string str) {
			if (str == null) {
				return;
			}
			LastAction = str;
			_action(str);
		}

		public string LastAction { get; private set; }

		public void UpdateToModel() {
			// A supplied Fill replaces the default filling entirely, which leaves clearing Choices
			// to it.
			if (Fill != null) {
				Fill();
				return;
			}

			IEnumerable<ProcessCodeReader.SumoCode> codes = GSE.UnitExpander.GetCodesFromSystemcode(Project.Plant, "Plantwide setup");
			Choices.Clear();

			VariableChoice lastvc = new VariableChoice("", "");
			foreach (ProcessCodeReader.SumoCode code in codes) {
				string catname = code.GetProperty("$name");
				// Codes are grouped by consecutive $name values; the same name appearing again
				// later starts a new group.
				if (catname != lastvc.Name) {
					lastvc = new VariableChoice(catname, catname);
					Choices.Add(lastvc);
				}

				VariableChoice vc = new VariableChoice(code.GetProperty("Symbol"), code.GetProperty("Name"));
				lastvc.SecondaryChoices.Add(vc);
			}
		}

		public void ObjectXml(IStringBuilder sbuilder, string tab) {
			sbuilder.Append(tab);
			ProjectXmlHelper.StartXmlTag(sbuilder, "variablechoices");
			ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
			ProjectXmlHelper.AddXmlParam(sbuilder, "custom", CustomChoice);
			// Any index at or past Choices.Count is saved as the custom marker.
			if (SelectedIndex < Choices.Count) {
				ProjectXmlHelper.AddXmlParam(sbuilder, "index1", Choices[SelectedIndex].CppSymbol);
				if (Choices[SelectedIndex].SecondaryChoices.Count > 0) {
					ProjectXmlHelper.AddXmlParam(sbuilder, "index2", Choices[SelectedIndex].SecondaryChoices[Choices[SelectedIndex].SecondaryIndex].CppSymbol);
				}
			}
			else {
				ProjectXmlHelper.AddXmlParam(sbuilder, "index1", "!!custom!!");
			}
			sbuilder.Append("/>\n");
		}

		public void FromXml(System.Xml.XmlNode node) {
			CustomChoice = node.ReadParamString("custom", "");
			string index = node.ReadParamString("index1", "!!custom!!");
			string index2 = node.ReadParamString("index2", "");
			if (index == "!!custom!!") {
				SelectedIndex = Choices.Count;
				return;
			}
			bool matchfound = false;
			// Without index2 the loop keeps going, so the last group with a matching symbol is
			// selected; with index2 it stops at the first matching group.
			for (int ix = 0; ix < Choices.Count; ix++) {
				if (Choices[ix].CppSymbol == index) {
					SelectedIndex = ix;
					matchfound = true;
					if (!string.IsNullOrEmpty(index2)) {
						matchfound = false;
						for (int ix2 = 0; ix2 < Choices[ix].SecondaryChoices.Count; ix2++) {
							if (Choices[ix].SecondaryChoices[ix2].CppSymbol == index2) {
								matchfound = true;
								Choices[ix].SecondaryIndex = ix2;
								break;
							}
						}
						break;
					}
				}
			}
			// Unmatched symbols fall back to custom text, preferring index2: index1 "A" with an
			// unmatched index2 "B" gives CustomChoice "B".
			if (!matchfound) {
				SelectedIndex = Choices.Count;
				CustomChoice = string.IsNullOrEmpty(index2) ? index : index2;
			}

		}
	}

	internal class VariableChoice {
		
		public string Name { get; set; }

		public string CppSymbol { get; set; }

		public List<VariableChoice> SecondaryChoices { get; set; }

		public int SecondaryIndex { get; set; }

		public string TranslatedName {
			get { return LanguageSupport.Instance().TranslateEntryWithDefault(Name, Name); }
		}

		public VariableChoice(string cppSumoSymbol, string name) {
			Name = name;
			CppSymbol = cppSumoSymbol;
			SecondaryChoices = new List<VariableChoice>();
		}

		public override string ToString() {
			return TranslatedName;
		}
	}


}
