/*
 * Holds one browsed node: its dotted display-name path, server node id, node class, mapped data
 * type and value rank.
 */
using Opc.Ua;

namespace SumoOpc
{




    /// <summary>
    /// Lightweight data structure.
    /// </summary>
    public class NodeInfo
    {
        public string Path;
        public NodeId Id;
        public NodeClass NodeClass;
        public DataType DataType;
        public int ValueRank;
        public bool IsScalar => ValueRank == ValueRanks.Scalar;
        public override string ToString() => Path;
    }
}
