namespace Sumo.GUI.Panels.InputConfiguration
{
	/// <summary>
	/// The table and cell last shown for a unit class, restored when a unit of that class is
	/// selected again.
	/// </summary>
	internal class StoredTableDate
	{
		public string Name { get; set; }
		public int Row { get; set; }
		public int Column { get; set; }
	}
}
