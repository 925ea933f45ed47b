namespace ProcessCodeReader.Constants
{
    /// <summary>
    /// Column names with a meaning of their own.
    /// </summary>
    public class ColumnName
    {
        /// <summary>
        /// The column of the unit conversion tables that marks "conversion factor" rows.
        /// </summary>
        public const string VariableType = "Variable type";
    }
}
