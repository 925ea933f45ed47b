/*
 * Holds one process model: a proxy built from a file path that is parsed on demand into
 * parameters, state variables and a pH flag, and then written to and read back from project XML.
 * LoadModel does the parsing and EnsureLoaded guards it with the Loaded flag. ObjectXML has
 * ModelPalette load the model before it writes the name, file hash and parameters.
 */
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.SystemCodes;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Sumo.Logic.Models
{
	class Model : IComparable
	{
		/// <summary>
		/// Only a successful load from a non-empty path sets this. The empty-path "none" branch
		/// returns true but leaves it false, so EnsureLoaded repeats that cheap branch on every
		/// call.
		/// </summary>
		public bool Loaded = false;
		public bool pHModel = false;
		public string Name { get; set; }
		public string Category { get; set; }
		public ParameterCollection Parameters { get; set; }
		public StateVariableTable StateVariables { get; private set; }
		public string ProxyForFile { get; set; }
		public string ExcelFile { get; set; }
		public Model Original { get; set; }
		public List<Model> Clones { get; private set; }
		public bool SavedFlag { get; set; }
		public string MD5Check { get; set; }
		public ProcessCodeInfo ProcessCodeInfo { get; set; }

		public Model()
		{
			Parameters = null;
			Original = null;
			SavedFlag = false;
			Clones = new List<Model>();
			MD5Check = "";
			ProcessCodeInfo = null;
		} //constructor

		#region ILoadable Members
		public bool EnsureLoaded()
		{
			if (Loaded) {
				return true;
			}
			return LoadModel(ProxyForFile);
		} //EnsureLoaded

		public bool LoadModel(string path)
		{
			try {
				if (string.IsNullOrEmpty(path)) {
					Name = "none";
					StateVariables = new StateVariableTable();
					return true;
				} else {
					// The file's MD5 hash is kept in MD5Check, and ObjectXML writes it out as the
					// md5check attribute.
					MD5Check = DConv.MD5ofFile(path);

					// Each load from a file replaces any earlier parameters with a fresh
					// collection.
					Parameters = new ParameterCollection(null, "Model Parameters");
					ProcessCodeReader.SourceCode sourceCode = GSE.ProcessCode.GetSourceCode(path);

					StateVariables = StateVariableTable.LoadSheet(sourceCode.GetCode("Components"));
					// LoadSheet returns null both for an empty Components list and for a duplicate
					// symbol, so either case leaves an empty table rather than null.
					if (StateVariables == null) {
						StateVariables = new StateVariableTable();
					}
					// True when the source has at least one "pH" code entry.
					pHModel = sourceCode.GetCode("pH").Count != 0;

					Loaded = true;
				}
			} catch (Utl.GUIFriendlyException ex) {
				GSE.Logger.LogException(ex);
				GSE.Logger.LogError("EXCEPTION", ex.DataToString());
				Loaded = false;
				return false;
			} catch (Exception ex) {
				GSE.Logger.LogException(ex);
				Loaded = false;
				return false;
			}
			return true;
		} //LoadModel
		#endregion

		#region IXMLSavable Members
		public void ObjectXML(IStringBuilder sbuilder, string tab)
		{
			ModelPalette.Instance().EnsureLoad(this);
			sbuilder.Append(tab);
			ProjectXmlHelper.StartXmlTag(sbuilder, "model");
			ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
			ProjectXmlHelper.AddXmlParam(sbuilder, "md5check", MD5Check);
			// Closes the opening tag after its attributes. The parameters follow, indented two
			// spaces deeper.
			sbuilder.Append(">\n");
			Parameters.ObjectXml(sbuilder, tab + "  ");
			sbuilder.Append(tab);
			ProjectXmlHelper.CloseXmlTag(sbuilder, "model");
			SavedFlag = true;
		} //ObjectXML

		public void FromXML(XmlNode node, BasicProjectErrorManager errors)
		{
			// we need to process separately all parameter tables, because they may intersect between different models
			foreach (XmlNode pNode in node.ChildNodes) {
				// State variable nodes are skipped, and every other child is passed to Parameters
				// together with this model's name.
				if (pNode.Name == "statevariable") {
					continue;
				}
				Parameters.UpdateParametersFromXMLNode(pNode, errors, Name);
			}
		} //FromXML

		#endregion

		#region IComparable Members
		public int CompareTo(object obj)
		{
			// Every comparison returns 0, so any two models compare as equal.
			return 0;
		} //CompareTo

		public override string ToString()
		{
			return "Model: " + Name;
		} //ToString
		#endregion
	} //Model
}
