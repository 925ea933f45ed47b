using System.Collections.Generic;
using Sumo.Support.Conversion;
using AlriBex.Support;

namespace Sumo.Support.DataManipulation {
	#region Classes

	/// <summary>
	/// A parameter table. Contains Parameter collection, which have rulesets to determine what type of dimensions they have.
	/// </summary>
	class ParameterTable {
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; set; }

		/// <summary>
		/// Name acts as the translation key and is also the fallback when no translation exists.
		/// </summary>
		public string TranslatedName {
			get {
				return LanguageSupport.Instance().TranslateEntryWithDefault(Name, Name);
			}
		}

		/// <summary>
		/// If true, Rules add way of adjusting table with matrix dimensioning (AxB)
		/// </summary>
		public bool Rule_Matrix { get; set; }

		/// <summary>
		/// Table general info.
		/// </summary>
		public string Info { get; set; }

		/// <summary>
		/// Gets the table.
		/// </summary>
		/// <value>The table.</value>
		public Dictionary<string, Parameter> Table { get; private set; }

		/// <summary>
		/// Gets a row collection that clients can edit.
		/// </summary>
		public List<Parameter> Rows { get; private set; }

		/// <summary>
		/// Used for advanced parameter tables if any, i.e. for default strategies for azeotropic columns. 
		/// </summary>
		public bool MarkedAdvanced { get; set; }

		/// <summary>
		/// Gets the owner collection for this table.
		/// </summary>
		/// <value>The owner.</value>
		public ParameterCollection Owner { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterTable"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		public ParameterTable(ParameterCollection owner) {
			Owner = owner;
			Table = new Dictionary<string, Parameter>();
			Rows = new List<Parameter>();
			Rule_Matrix = false;
			Info = "";
		}
	}

	#endregion
}
