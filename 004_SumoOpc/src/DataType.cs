namespace SumoOpc
{
    /// <summary>
    /// A bare-bones representation of types from <see cref="Opc.Ua.DataTypeIds"/>.
    /// </summary>
    public enum DataType { Invalid = -1, Double = 0, Single, SByte, Byte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Boolean, String, DateTime, UtcTime }
}
