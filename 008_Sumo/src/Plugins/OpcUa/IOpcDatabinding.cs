/*
 * Read-only view of binding state. It exposes connection and error flags, a start time and three
 * IReadOnlyList type lists. The input and output mappings are returned as List instances, which
 * callers can modify.
 */
using System;
using System.Collections.Generic;

namespace Sumo.Plugins.OpcUa
{
    interface IOpcDatabinding
    {
        bool IsConnected { get; }
        bool IsDisconnected { get; }
        bool HasMappingError { get; }
        DateTime StartTime { get; }
        IReadOnlyList<ComboItem> IOTypes { get; }
        IReadOnlyList<ComboItem> SumoTypes { get; }
        IReadOnlyList<ComboItem> OpcTypes { get; }
        List<VariableMapping> OutputMappings { get; }
        List<VariableMapping> InputMappings { get; }
    }
}
