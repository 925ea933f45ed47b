using System.Collections.Generic;

namespace SumoOpc
{
    /// <summary>
    /// Data structure representing the result of a browse operation.
    /// </summary>
    public struct BrowseInfo
    {
        /// <summary>
        /// OPC identifier path (strings);  also keys into the internal dictionary.
        /// </summary>
        public string[] Identifiers;

        /// <summary>
        /// Data type of the respective elements of <see cref="Identifiers"/>.
        /// </summary>
        public DataType[] DataTypes;

        /// <summary>
        /// True if the respective ID is a columnar (array) type.
        /// </summary>
        public bool[] ArrayFlags;

        /// <summary>
        /// List of communication failures during the browse operation.
        /// </summary>
        public List<string> Unbrowsable;
    }
}
