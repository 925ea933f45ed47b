namespace Sumo.Plugins.OpcUa
{
  /// <summary>
  /// One choice of a mapping combo box: the stored code and the name shown and written to the CSV.
  /// </summary>
  class ComboItem
  {
    public int Value { get; set; }
    public string DisplayName { get; set; }
  }
}
