namespace Sumo.Plugins.OpcUa
{
  /// <summary>
  /// One row of the mapping CSV: a simulation variable and the OPC tag it is exchanged with. The type
  /// fields hold ComboItem values; -1 is the "&lt;Invalid&gt;" entry of each list.
  /// </summary>
  class VariableMapping
  {
    public int IOType { get; set; } = -1;
    public string SumoName { get; set; } = "";
    public int SumoType { get; set; } = -1;
    public string SumoUnit { get; set; } = "";
    public string OpcTag { get; set; } = "";
    public int OpcType { get; set; } = -1;
    public string OpcUnit { get; set; } = "";
    public bool IsArray { get; set; }
    public double Scaling { get; set; } = 1.0;
    public double Offset { get; set; }
    public string Comment { get; set; } = "";
    /// <summary>
    /// The last exchange's error for this row, or null.
    /// </summary>
    public string Error { get; set; }

    /// <summary>
    /// The CSV header, in the column order SaveMappings writes.
    /// </summary>
    public static string CsvColumnHeader()
    {
      return "IO,IOType,SumoName,SumoType,SumoUnit,OpcTag,OpcType,OpcUnit,IsArray,Scaling,Offset,Comment";
    }
  }
}
