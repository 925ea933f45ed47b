using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;
using StatusCode = Opc.Ua.StatusCode;

namespace SumoOpc
{
    /// <summary>
    /// A wrapper to provide more convenient calls to the OPC UA API.
    /// </summary>
    public static class OpcUaWrapper
    {
        /// <summary>
        /// Message to return if a non-connected session is used.
        /// </summary>
        private const string SessionErrorMessage = "No OPC connection established.";

        /// <summary>
        /// Connect to an OPC server.
        /// </summary>
        /// <param name="configFile">Path and base name of the OPC UA configuration file without extension.</param>
        /// <param name="serverUrl">OPC server URI including protocol, server address, and port.  E.g. "opc.tcp://localhost:62541/Quickstarts/ReferenceServer"</param>
        public static (IError, WrapperInstance) Connect(string configFile, string serverUrl)
        {
            try
            {
                return RawConnect(configFile, serverUrl, null);
            }
            catch (Exception e)
            {
                var message = e.Message;
                // A failure inside Result arrives as an AggregateException whose own message says
                // little, so the whole inner chain is appended to reach the cause.
                for (var inner = e.InnerException; inner != null; inner = inner.InnerException)
                {
                    message += "\n" + inner.Message;
                }
                return (new WrapperError("Connection error:\n" + message), null);
            }
        }

        /// <summary>
        /// Connect to an OPC server.
        /// </summary>
        /// <param name="configFile">Path and base name of the OPC UA configuration file without extension.</param>
        /// <param name="serverUrl">OPC server URI including protocol, server address, and port.  E.g. "opc.tcp://localhost:62541/Quickstarts/ReferenceServer"</param>
        /// <param name="messageCallback">Optional, but should be provided to initialize a message dialog.</param>
        public static (IError, WrapperInstance) ConnectVerbose(string configFile, string serverUrl, Action<string> messageCallback)
        {
            try
            {
                // Same as Connect, except the callback also installs the message dialog and turns
                // off silent config loading.
                return RawConnect(configFile, serverUrl, messageCallback);
            }
            catch (Exception e)
            {
                var message = e.Message;
                for (var inner = e.InnerException; inner != null; inner = inner.InnerException)
                {
                    message += "\n" + inner.Message;
                }
                return (new WrapperError("Connection error:\n" + message), null);
            }
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        /// <param name="winst">Initialized session object.</param>
        public static IError Close(this WrapperInstance winst)
        {
            // A null session means Connect failed or never ran.
            if (winst.Session is null)
            {
                return new WrapperError(SessionErrorMessage);
            }
            else
            {
                var result = winst.Session.Close();
                // A bad close status is reported but the instance keeps its session and browse
                // data.
                if (StatusCode.IsBad(result))
                {
                    return new WrapperError("Session close error: " + result.Code.ToString());
                }
            }

            return null;  // no error
        }

        /// <summary>
        /// Recursively browses nodes starting at the specified node and returns the node paths found.
        /// </summary>
        /// <param name="winst">Initialized session object.</param>
        /// <param name="identifier">OPC node where the recursive browse starts.</param>
        /// <returns>An error object and a list of node paths.</returns>
        public static (IError, BrowseInfo) Browse(this WrapperInstance winst, string identifier)
        {
            if (winst.Session is null)
            {
                return (new WrapperError(SessionErrorMessage), default);
            }

            try
            {
                // On success the instance's BrowseData is replaced, so identifiers from an earlier
                // browse that are missing now will no longer resolve.
                return (null, RawBrowse(winst, identifier));
            }
            catch (Exception e)
            {
                var message = e.Message;
                for (var inner = e.InnerException; inner != null; inner = inner.InnerException)
                {
                    message += "\n" + inner.Message;
                }
                return (new WrapperError("Browse error:\n" + message), default);
            }
        }

        /// <summary>
        /// Read the values for the specified identifiers.
        /// </summary>
        /// <param name="winst">Initialized session object.</param>
        /// <param name="opcInfo">Information needed to read the data.</param>
        /// <returns>Error or null.</returns>
        public static IError Read(this WrapperInstance winst, OpcInfo opcInfo)
        {
            if (winst.Session is null)
            {
                return new WrapperError(SessionErrorMessage);
            }

            // An empty request returns before any server call. Otherwise Browse must have run
            // first, and Values and StatusCodes must be at least as long as Identifiers. The
            // arrays are shared with the caller even though the struct is copied, so results land
            // in them.
            if (opcInfo.Identifiers == null || opcInfo.Identifiers.Length == 0)
            {
                return null;
            }

            try
            {
                RawRead(winst, opcInfo);
                return null;
            }
            catch (Exception e)
            {
                var message = e.Message;
                for (var inner = e.InnerException; inner != null; inner = inner.InnerException)
                {
                    message += "\n" + inner.Message;
                }
                return new WrapperError("Read error:\n" + message);
            }
        }

        /// <summary>
        /// Writes the indicated values to the server.
        /// </summary>
        /// <param name="winst">Initialized session object.</param>
        /// <param name="opcInfo">Identifiers and values to write.</param>
        /// <returns>Error or null.</returns>
        public static IError Write(this WrapperInstance winst, OpcInfo opcInfo)
        {
            if (winst.Session is null)
            {
                return new WrapperError(SessionErrorMessage);
            }

            if (opcInfo.Identifiers == null || opcInfo.Identifiers.Length == 0)
            {
                return null;
            }

            try
            {
                RawWrite(winst, opcInfo);
                return null;
            }
            catch (Exception e)
            {
                var message = e.Message;
                for (var inner = e.InnerException; inner != null; inner = inner.InnerException)
                {
                    message += "\n" + inner.Message;
                }
                return new WrapperError("Write error:\n" + message);
            }
        }

        /// <summary>
        /// Supports writing "String" into parameters with more alternative data types.
        /// </summary>
        /// <param name="winst">Initialized session object.</param>
        /// <param name="opcInfo">Identifiers and values to write.</param>
        /// <returns>Error or null.</returns>
        public static IError WriteString(this WrapperInstance winst, OpcInfo opcInfo)
        {
            if (winst.Session is null)
            {
                return new WrapperError(SessionErrorMessage);
            }

            if (opcInfo.Identifiers == null || opcInfo.Identifiers.Length == 0)
            {
                return null;
            }

            try
            {
                // Conversion replaces elements in the caller's Values array, and this happens
                // before any write. A value that fails to convert, such as "300" for a Byte node,
                // throws here, and then nothing in the batch is written.
                ConvertValues(winst, opcInfo);

                RawWrite(winst, opcInfo);

                return null;
            }
            catch (Exception e)
            {
                var message = e.Message;
                for (var inner = e.InnerException; inner != null; inner = inner.InnerException)
                {
                    message += "\n" + inner.Message;
                }
                return new WrapperError("Write error:\n" + message);
            }
        }

        /// <summary>
        /// Helper method to translate strings to more specific types.
        /// </summary>
        /// <param name="winst">Initialized session object.</param>
        /// <param name="opcInfo">Identifier and values to convert.</param>
        static void ConvertValues(WrapperInstance winst, OpcInfo opcInfo)
        {
            // Identifiers not found in BrowseData keep their value unchanged, and RawWrite later
            // marks them BadNodeIdUnknown. Nodes typed Invalid also pass through unchanged.
            for (int i = 0; i < opcInfo.Identifiers.Length; i++)
            {
                var identifier = opcInfo.Identifiers[i];
                if (winst.BrowseData.TryGetValue(identifier, out var nodeInfo))
                {
                    switch (nodeInfo.DataType)
                    {
                        case DataType.Double:
                            // Convert.ToX parses strings with the current culture and turns a null
                            // value into 0 or false rather than throwing.
                            opcInfo.Values[i] = Convert.ToDouble(opcInfo.Values[i]);
                            break;
                        case DataType.Single:
                            opcInfo.Values[i] = Convert.ToSingle(opcInfo.Values[i]);
                            break;
                        case DataType.SByte:
                            opcInfo.Values[i] = Convert.ToSByte(opcInfo.Values[i]);
                            break;
                        case DataType.Byte:
                            opcInfo.Values[i] = Convert.ToByte(opcInfo.Values[i]);
                            break;
                        case DataType.Int16:
                            opcInfo.Values[i] = Convert.ToInt16(opcInfo.Values[i]);
                            break;
                        case DataType.UInt16:
                            opcInfo.Values[i] = Convert.ToUInt16(opcInfo.Values[i]);
                            break;
                        case DataType.Int32:
                            opcInfo.Values[i] = Convert.ToInt32(opcInfo.Values[i]);
                            break;
                        case DataType.UInt32:
                            opcInfo.Values[i] = Convert.ToUInt32(opcInfo.Values[i]);
                            break;
                        case DataType.Int64:
                            opcInfo.Values[i] = Convert.ToInt64(opcInfo.Values[i]);
                            break;
                        case DataType.UInt64:
                            opcInfo.Values[i] = Convert.ToUInt64(opcInfo.Values[i]);
                            break;
                        case DataType.Boolean:
                            // Convert.ToBoolean accepts only "True" or "False" text in any case,
                            // not "1" or "0".
                            opcInfo.Values[i] = Convert.ToBoolean(opcInfo.Values[i]);
                            break;
                        case DataType.String:
                            // already a string, don't do anything
                            break;
                        case DataType.DateTime:
                            // A null value throws here, which aborts the whole write.
                            opcInfo.Values[i] = Convert.ToDateTime(opcInfo.Values[i].ToString());
                            break;
                        case DataType.UtcTime:
                            // Text with no time zone is parsed as local time and shifted to UTC.
                            // If parsing fails the original string is left in place and written as
                            // a string.
                            if (DateTime.TryParse(opcInfo.Values[i].ToString(), out var dt))
                            {
                                opcInfo.Values[i] = dt.ToUniversalTime();
                            }
                            break;
                            // missing Opc.Ua.DataTypeIds.ByteString, Char, DiagnosticInfo, ExpandedNodeId, Guid, IntegerId, LocalizedText, NodeId, Number, QualifiedName, StatusCode, Structure, Time, Variant, XmlElement
                    }
                }
            }
        }

        /// <summary>
        /// Does the specified status code represent a bad condition that must be handled?
        /// </summary>
        /// <param name="code">Status code.</param>
        /// <returns>The value of <see cref="Opc.Ua.StatusCode.IsBad(uint)"/>.</returns>
        public static bool IsBadStatus(uint code) => StatusCode.IsBad(new StatusCode(code));

        /// <summary>
        /// Convenience call to <see cref="StatusCode.ToString()"/>.
        /// </summary>
        /// <param name="code">Status code.</param>
        /// <returns>The value of <see cref="StatusCode.ToString()"/> with the given status code.</returns>
        public static string StatusText(uint code) => new StatusCode(code).ToString();



        static (IError, WrapperInstance) RawConnect(string configFile, string serverUrl, Action<string> messageCallback)
        {
            if (messageCallback != null)
            {
                // MessageDlg is static on ApplicationInstance. It stays set for later connections,
                // including ones made without a callback.
                ApplicationInstance.MessageDlg = new SimpleMessageDlg(messageCallback);
            }

            // Silent mode is used only when there is no callback to report to. Result blocks and
            // wraps any failure, which Connect then unpacks.
            var config = ApplicationInstance.LoadAppConfig(messageCallback == null, configFile, ApplicationType.Client, null, true, null).Result;

            if (config is null)
            {
                return (new WrapperError("Application configuration error."), null);
            }

            config.SecurityConfiguration.RejectSHA1SignedCertificates = false;
            config.SecurityConfiguration.MinimumCertificateKeySize = 1024;

            var endpointDescription = new EndpointDescription(serverUrl)
            {
                SecurityMode = MessageSecurityMode.None,
                SecurityPolicyUri = "http://opcfoundation.org/UA/SecurityPolicy#None"
            };

            var endpointConfiguration = EndpointConfiguration.Create(config);
            var endpoint = new ConfiguredEndpoint(null, endpointDescription, endpointConfiguration);
            // Session timeout in milliseconds: 60 * 60 * 1000 = 3,600,000, which is one hour.
            var session = Session.Create(config, endpoint, true, "mojito", 60 * 60 * 1000, null, null).Result;

            return (null, new WrapperInstance() { Session = session });
        }

        static BrowseInfo RawBrowse(WrapperInstance winst, string identifier)
        {
            // NodeClassMask 0 returns every node class. HierarchicalReferences with subtypes
            // follows Organizes, HasComponent, HasProperty and similar references.
            var browser = new Browser(winst.Session)
            {
                BrowseDirection = BrowseDirection.Forward,
                ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences,
                IncludeSubtypes = true,
                NodeClassMask = 0,
                ContinueUntilDone = false
            };

            var allNodes = new List<NodeInfo>();
            var browseInfo = new BrowseInfo() { Unbrowsable = new List<string>() };

            // start at root and browse recursively
            var root = new NodeInfo()
            {
                Path = "",
                Id = string.IsNullOrEmpty(identifier) ? ObjectIds.ObjectsFolder : new NodeId(identifier, 2),
                DataType = DataType.Invalid,
                NodeClass = NodeClass.Object,
                ValueRank = ValueRanks.Any
            };

            // The root has an empty path, so it is never added to the results; only its
            // descendants are. A non-empty identifier is taken as a string id in namespace index
            // 2.
            BrowseNode(root);

            // identify data types
            var valuesToRead = new ReadValueIdCollection(allNodes.Count);
            foreach (var node in allNodes)
            {
                valuesToRead.Add(new ReadValueId { NodeId = node.Id, AttributeId = Attributes.DataType });
            }

            // One Read covers every node. Results come back in request order, so index i matches
            // allNodes. Nodes without a DataType attribute return a null value and stay Invalid.
            winst.Session.Read(null, 0, TimestampsToReturn.Neither, valuesToRead, out var results, out var diag);
            Debug.Assert(results.Count == allNodes.Count);
            for (int i = 0; i < allNodes.Count; i++)
            {
                var node = allNodes[i];
                var result = results[i];
                if (result.Value != null)
                {
                    // Only the exact built-in ids are recognised. A subtype, for example Duration
                    // under Double, maps to Invalid.
                    node.DataType = ConvertDataType(result.Value as NodeId);
                }
            }

            // identify value ranks
            foreach (var value in valuesToRead)
            {
                // Reusing the same collection with only the attribute changed keeps the result
                // indices aligned with allNodes.
                value.AttributeId = Attributes.ValueRank;
            }
            winst.Session.Read(null, 0, TimestampsToReturn.Neither, valuesToRead, out results, out diag);
            for (int i = 0; i < allNodes.Count; i++)
            {
                var node = allNodes[i];
                var result = results[i];
                if (result.Value != null)
                {
                    node.ValueRank = Convert.ToInt32(result.Value);
                }
            }

            // update the BrowseInfo object
            browseInfo.Identifiers = new string[allNodes.Count];
            browseInfo.DataTypes = new DataType[allNodes.Count];
            browseInfo.ArrayFlags = new bool[allNodes.Count];

            // and the association (path => NodeInfo)
            winst.BrowseData = new Dictionary<string, NodeInfo>(allNodes.Count);
            for (int i = 0; i < allNodes.Count; i++)
            {
                var node = allNodes[i];
                // Two siblings with the same display name produce the same path. The dictionary
                // keeps the later one, while Identifiers lists both.
                winst.BrowseData[node.Path] = node;
                browseInfo.Identifiers[i] = node.Path;
                browseInfo.DataTypes[i] = node.DataType;
                // A ValueRank of 0 or more means one or more dimensions, e.g. 1 for a
                // one-dimensional array. Negative ranks, e.g. -1 for Scalar, give false.
                browseInfo.ArrayFlags[i] = node.ValueRank >= 0;
            }

            return browseInfo;


            void BrowseNode(NodeInfo currentNode)
            {
                // only add node if it has a non-empty path, the path to each node
                // will build through successive calls to BrowseNode.
                if (!string.IsNullOrEmpty(currentNode.Path))
                {
                    allNodes.Add(currentNode);
                }

                // Browse hierarchy
                ReferenceDescriptionCollection references = null;
                try
                {
                    references = browser.Browse(currentNode.Id);
                }
                catch (Exception e)
                {
                    // A failed browse is recorded and its subtree skipped, and the walk continues.
                    // For the root the recorded path is empty.
                    browseInfo.Unbrowsable.Add(e.Message + ": " + currentNode.Path);
                    references = new ReferenceDescriptionCollection();
                }

                foreach (var reference in references)
                {
                    // convert reference to lightweight structure
                    var node = new NodeInfo()
                    {
                        Id = (NodeId)reference.NodeId,
                        NodeClass = reference.NodeClass,
                        DataType = DataType.Invalid
                    };

                    if (string.IsNullOrEmpty(currentNode.Path))
                    {
                        node.Path = reference.DisplayName.Text;
                    }
                    else
                    {
                        // Paths join display names with ".", e.g. "Plant" then "Pump1" gives
                        // "Plant.Pump1", which is also the key used by Read and Write.
                        node.Path = currentNode.Path + "." + reference.DisplayName.Text;
                    }

                    // recursively browse the new node
                    BrowseNode(node);
                }
            }
        }

        static void RawRead(WrapperInstance winst, OpcInfo opcInfo)
        {
            var nodesToRead = new ReadValueIdCollection(opcInfo.Identifiers.Length);
            // the position of each identifier read; one the server doesn't have gets its own bad status
            var found = new List<int>(opcInfo.Identifiers.Length);
            for (int i = 0; i < opcInfo.Identifiers.Length; i++)
            {
                if (winst.BrowseData.TryGetValue(opcInfo.Identifiers[i], out var nodeInfo))
                {
                    found.Add(i);
                    nodesToRead.Add(new ReadValueId()
                    {
                        NodeId = nodeInfo.Id,
                        AttributeId = Attributes.Value
                    });
                }
                else
                {
                    opcInfo.Values[i] = null;
                    // Unknown identifiers are answered locally and are never sent to the server.
                    opcInfo.StatusCodes[i] = StatusCodes.BadNodeIdUnknown;
                }
            }

            winst.Session.Read(null, 0, TimestampsToReturn.Neither, nodesToRead, out var valuesRead, out var diag);

            Debug.Assert(found.Count == valuesRead.Count, "The number of identifiers found should match the number of results.");
            for (int i = 0; i < valuesRead.Count; i++)
            {
                // Results are in request order, so found[i] puts each value back at its caller
                // position.
                opcInfo.Values[found[i]] = valuesRead[i].Value;
                opcInfo.StatusCodes[found[i]] = valuesRead[i].StatusCode.Code;
            }
        }

        static void RawWrite(WrapperInstance winst, OpcInfo opcInfo)
        {
            var nodesToWrite = new WriteValueCollection(opcInfo.Identifiers.Length);
            // the position of each identifier written; one the server doesn't have gets its own bad status
            var found = new List<int>(opcInfo.Identifiers.Length);
            for (int i = 0; i < opcInfo.Identifiers.Length; i++)
            {
                var identifier = opcInfo.Identifiers[i];
                if (winst.BrowseData.TryGetValue(identifier, out var nodeInfo))
                {
                    found.Add(i);
                    nodesToWrite.Add(new WriteValue()
                    {
                        NodeId = nodeInfo.Id,
                        AttributeId = Attributes.Value,
                        Value = { Value = opcInfo.Values[i] }
                    });
                }
                else
                {
                    // Values[i] is left untouched for unknown identifiers; only the status is set.
                    opcInfo.StatusCodes[i] = StatusCodes.BadNodeIdUnknown;
                }
            }

            winst.Session.Write(null, nodesToWrite, out var results, out var diag);

            Debug.Assert(found.Count == results.Count, "The number of identifiers found should match the number of results.");
            for (int i = 0; i < results.Count; i++)
            {
                opcInfo.StatusCodes[found[i]] = results[i].Code;
            }
        }

        internal static DataType ConvertDataType(NodeId dataType)
        {
            // builtin types
            if (dataType == null) return DataType.Invalid;
            if (dataType == DataTypeIds.Boolean) return DataType.Boolean;
            if (dataType == DataTypeIds.SByte) return DataType.SByte;
            if (dataType == DataTypeIds.Byte) return DataType.Byte;
            if (dataType == DataTypeIds.Int16) return DataType.Int16;
            if (dataType == DataTypeIds.UInt16) return DataType.UInt16;
            if (dataType == DataTypeIds.Int32) return DataType.Int32;
            if (dataType == DataTypeIds.UInt32) return DataType.UInt32;
            if (dataType == DataTypeIds.Int64) return DataType.Int64;
            if (dataType == DataTypeIds.UInt64) return DataType.UInt64;
            // OPC UA Float is the 32-bit type, hence Single.
            if (dataType == DataTypeIds.Float) return DataType.Single;
            if (dataType == DataTypeIds.Double) return DataType.Double;
            if (dataType == DataTypeIds.String) return DataType.String;
            if (dataType == DataTypeIds.DateTime) return DataType.DateTime;
            if (dataType == DataTypeIds.UtcTime) return DataType.UtcTime;
            // missing Opc.Ua.DataTypeIds.ByteString, Char, DiagnosticInfo, ExpandedNodeId, Guid, IntegerId, LocalizedText, NodeId, Number, QualifiedName, StatusCode, Structure, Time, Variant, XmlElement

            return DataType.Invalid;// unknown
        }
    }
}
