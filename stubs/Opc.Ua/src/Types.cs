// Replacement for the OPC UA client library's Opc.Ua types that 004_SumoOpc uses (no OPC UA package
// is served). Only the members 004 calls; node ids and codes keep the numbers of the OPC UA standard.
using System.Collections.Generic;

namespace Opc.Ua
{
    public class ApplicationConfiguration
    {
        public SecurityConfiguration SecurityConfiguration { get; } = new SecurityConfiguration();
        internal string ApplicationName { get; set; }
    }

    public class SecurityConfiguration
    {
        public bool RejectSHA1SignedCertificates { get; set; }
        public ushort MinimumCertificateKeySize { get; set; }
    }

    public enum ApplicationType { Client = 1 }

    public enum MessageSecurityMode { None = 1 }

    public interface ICertificatePasswordProvider { }

    public interface IUserIdentity { }

    public class EndpointDescription
    {
        public EndpointDescription(string url) { EndpointUrl = url; }
        internal string EndpointUrl { get; }
        public MessageSecurityMode SecurityMode { get; set; }
        public string SecurityPolicyUri { get; set; }
    }

    public class EndpointConfiguration
    {
        public static EndpointConfiguration Create(ApplicationConfiguration applicationConfiguration) => new EndpointConfiguration();
    }

    public class ConfiguredEndpointCollection { }

    public class ConfiguredEndpoint
    {
        public ConfiguredEndpoint(ConfiguredEndpointCollection collection, EndpointDescription description, EndpointConfiguration configuration)
        {
            Description = description;
        }

        internal EndpointDescription Description { get; }
    }

    public struct StatusCode
    {
        public StatusCode(uint code) { Code = code; }
        public uint Code { get; }
        public static bool IsBad(StatusCode code) => (code.Code & 0x80000000) != 0;
        public override string ToString() => Wire.StatusNames.TryGetValue(Code, out var name) ? name : $"0x{Code:X8}";
    }

    public static class StatusCodes
    {
        public const uint BadNodeIdUnknown = Wire.BadNodeIdUnknown;
    }

    public class NodeId
    {
        private readonly string _text;

        public NodeId(string value, ushort namespaceIndex)
            : this((namespaceIndex == 0 ? "" : $"ns={namespaceIndex};") + "s=" + value) { }

        internal NodeId(uint value) : this("i=" + value) { }

        internal NodeId(string text) { _text = text; }

        public override string ToString() => _text;
        public override bool Equals(object obj) => obj is NodeId other && other._text == _text;
        public override int GetHashCode() => _text.GetHashCode();
        public static bool operator ==(NodeId a, NodeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(NodeId a, NodeId b) => !(a == b);
    }

    public class ExpandedNodeId
    {
        internal ExpandedNodeId(NodeId id) { Id = id; }
        internal NodeId Id { get; }
        public static explicit operator NodeId(ExpandedNodeId value) => value?.Id;
    }

    public enum NodeClass { Object = 1, Variable = 2 }

    public static class ValueRanks
    {
        public const int Scalar = -1;
        public const int Any = -2;
    }

    public static class ObjectIds
    {
        public static readonly NodeId ObjectsFolder = new NodeId(85);
    }

    public static class ReferenceTypeIds
    {
        public static readonly NodeId HierarchicalReferences = new NodeId(33);
    }

    public static class DataTypeIds
    {
        public static readonly NodeId Boolean = new NodeId(1);
        public static readonly NodeId SByte = new NodeId(2);
        public static readonly NodeId Byte = new NodeId(3);
        public static readonly NodeId Int16 = new NodeId(4);
        public static readonly NodeId UInt16 = new NodeId(5);
        public static readonly NodeId Int32 = new NodeId(6);
        public static readonly NodeId UInt32 = new NodeId(7);
        public static readonly NodeId Int64 = new NodeId(8);
        public static readonly NodeId UInt64 = new NodeId(9);
        public static readonly NodeId Float = new NodeId(10);
        public static readonly NodeId Double = new NodeId(11);
        public static readonly NodeId String = new NodeId(12);
        public static readonly NodeId DateTime = new NodeId(13);
        public static readonly NodeId UtcTime = new NodeId(294);
    }

    public static class Attributes
    {
        public const uint Value = 13;
        public const uint DataType = 14;
        public const uint ValueRank = 15;
    }

    public enum BrowseDirection { Forward }

    public enum TimestampsToReturn { Neither }

    public class ReadValueId
    {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; }
    }

    public class ReadValueIdCollection : List<ReadValueId>
    {
        public ReadValueIdCollection(int capacity) : base(capacity) { }
    }

    public class DataValue
    {
        public object Value { get; set; }
        public StatusCode StatusCode { get; set; }
    }

    public class DataValueCollection : List<DataValue> { }

    public class WriteValue
    {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; }
        public DataValue Value { get; set; } = new DataValue();
    }

    public class WriteValueCollection : List<WriteValue>
    {
        public WriteValueCollection(int capacity) : base(capacity) { }
    }

    public class StatusCodeCollection : List<StatusCode> { }

    public class DiagnosticInfoCollection : List<object> { }

    public class LocalizedText
    {
        public string Text { get; set; }
    }

    public class ReferenceDescription
    {
        public ExpandedNodeId NodeId { get; set; }
        public NodeClass NodeClass { get; set; }
        public LocalizedText DisplayName { get; set; }
    }

    public class ReferenceDescriptionCollection : List<ReferenceDescription> { }

    public class RequestHeader { }

    public class ResponseHeader { }
}
