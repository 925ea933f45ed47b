using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Panels.InputConfiguration
{
	/// <summary>
	/// An item of the parameter-table list boxes; the list shows the table's translated name.
	/// </summary>
	internal class ParameterTableEntry
	{
		public ParameterTable Table { get; private set; }

		public ParameterTableEntry(ParameterTable table)
		{
			Table = table;
		}

		public override string ToString()
		{
			return Table.TranslatedName;
		}
	}
}
