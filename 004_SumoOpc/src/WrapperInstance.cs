/*
 * Carries a client session and the path-to-node map that the latest browse filled.
 */
using System.Collections.Generic;
using Opc.Ua.Client;

namespace SumoOpc
{
    /// <summary>
    /// Managed session handle.
    /// </summary>
    public sealed class WrapperInstance
    {
        internal Session Session { get; set; }
        internal Dictionary<string, NodeInfo> BrowseData { get; set; }
    }
}
