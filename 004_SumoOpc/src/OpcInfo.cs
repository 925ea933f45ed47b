namespace SumoOpc
{
    /// <summary>
    /// Data structure describing a collection of nodes to read or write.
    /// </summary>
    public struct OpcInfo
    {
        /// <summary>
        /// List of OPC identifiers to read or write.
        /// </summary>
        public string[] Identifiers;
        /// <summary>
        /// Value to write or returned read value.
        /// </summary>
        public object[] Values;
        /// <summary>
        /// Error status code after read or write operation.
        /// </summary>
        public uint[] StatusCodes;
    }
}
