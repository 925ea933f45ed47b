// Stand-in for the plant's OPC UA server (not an OPC UA stack): serves a node tree, loaded from a text
// file, on loopback to the Opc.Ua replacement in stubs/Opc.Ua, in the plain protocol of its Wire.cs,
// for browse, read and write; written values are kept while it runs.
// Usage: OpcServer TREEFILE [PORT]   (PORT 0 takes a free port; the port taken is printed)
// Tree file, one node a line: PATH [TYPE [VALUE]], PATH dotted ("Plant.Tank.Level"; its folders are made),
// TYPE Boolean, SByte, Byte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Float, Double, String, DateTime
// or UtcTime, with "[]" for an array whose VALUE is ';'-separated; a DateTime "now" follows the clock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Opc.Ua;

namespace OpcServer
{
    internal static class Program
    {
        private class Node
        {
            public string Name;
            public readonly List<string> Children = new List<string>();
            public uint DataType;
            public Type Type;
            public object Value;
            public bool Clock;
        }

        private const string Root = "i=85";
        private const uint ValueAttribute = 13, DataTypeAttribute = 14, ValueRankAttribute = 15;
        private static readonly string[] TypeNames = { "", "Boolean", "SByte", "Byte", "Int16", "UInt16", "Int32", "UInt32", "Int64", "UInt64", "Float", "Double", "String", "DateTime" };
        private static readonly Dictionary<string, Node> Nodes = new Dictionary<string, Node> { { Root, new Node { Name = "Objects" } } };

        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: OpcServer TREEFILE [PORT]");
                return 2;
            }
            foreach (var line in File.ReadAllLines(args[0]).Select(l => l.Trim()).Where(l => l.Length > 0 && l[0] != '#'))
            {
                Load(line.Split(new[] { ' ' }, 3));
            }

            var listener = new TcpListener(IPAddress.Loopback, args.Length > 1 ? int.Parse(args[1]) : 4840);
            listener.Start();
            Console.WriteLine("Listening on opc.tcp://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Load(string[] fields)
        {
            var parent = Nodes[Root];
            var names = fields[0].Split('.');
            for (int i = 0; i < names.Length; i++)
            {
                var id = "ns=2;s=" + string.Join(".", names, 0, i + 1);
                if (!Nodes.TryGetValue(id, out var node))
                {
                    Nodes[id] = node = new Node { Name = names[i] };
                    parent.Children.Add(id);
                }
                parent = node;
            }
            if (fields.Length < 2) return;

            var array = fields[1].EndsWith("[]") ? "[]" : "";
            var name = fields[1].Substring(0, fields[1].Length - array.Length);
            var text = fields.Length > 2 ? fields[2] : "";
            parent.DataType = name == "UtcTime" ? 294u : (uint)Array.IndexOf(TypeNames, name, 1);
            var systemName = name == "Float" ? "Single" : name == "UtcTime" ? "DateTime" : name;
            parent.Clock = systemName == "DateTime" && array == "" && text == "now";
            parent.Value = parent.Clock ? DateTime.UtcNow : Wire.Parse(systemName + array, text);
            parent.Type = parent.Value.GetType();
        }

        private static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, new UTF8Encoding(false));
                    var writer = new StreamWriter(stream, new UTF8Encoding(false));
                    string[] request;
                    while ((request = Wire.Receive(reader)) != null && request[0] != "CLOSE")
                    {
                        lock (Nodes)
                        {
                            Wire.Send(writer, Answer(request));
                        }
                    }
                    if (request != null)
                    {
                        Wire.Send(writer, new[] { Wire.Good.ToString() });
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Connection dropped: " + e.Message);
            }
        }

        private static IEnumerable<string> Answer(string[] request)
        {
            yield return request[0] == "BROWSE" && !Nodes.ContainsKey(request[1]) ? Wire.BadNodeIdUnknown.ToString() : Wire.Good.ToString();
            switch (request[0])
            {
                case "HELLO":
                    Console.WriteLine($"Session {request[1]} of {request[2]} opened");
                    break;
                case "BROWSE":
                    foreach (var id in Nodes.TryGetValue(request[1], out var parent) ? parent.Children : new List<string>())
                    {
                        yield return id;
                        yield return Nodes[id].Type == null ? "1" : "2";
                        yield return Nodes[id].Name;
                    }
                    break;
                case "READ":
                    for (int i = 1; i + 1 < request.Length; i += 2)
                    {
                        var (status, value) = Read(request[i], uint.Parse(request[i + 1]));
                        yield return status.ToString();
                        yield return value;
                    }
                    break;
                case "WRITE":
                    for (int i = 1; i + 2 < request.Length; i += 3)
                    {
                        yield return Write(request[i], uint.Parse(request[i + 1]), request[i + 2]).ToString();
                    }
                    break;
                default:
                    throw new InvalidDataException("Unknown request " + request[0]);
            }
        }

        private static (uint, string) Read(string id, uint attribute)
        {
            if (!Nodes.TryGetValue(id, out var node)) return (Wire.BadNodeIdUnknown, "-");
            if (node.Type == null) return (Wire.BadAttributeIdInvalid, "-");
            switch (attribute)
            {
                case ValueAttribute: return (Wire.Good, Wire.Format(node.Clock ? DateTime.UtcNow : node.Value));
                case DataTypeAttribute: return (Wire.Good, "NodeId:i=" + node.DataType);
                case ValueRankAttribute: return (Wire.Good, Wire.Format(node.Type.IsArray ? 1 : -1));
                default: return (Wire.BadAttributeIdInvalid, "-");
            }
        }

        private static uint Write(string id, uint attribute, string text)
        {
            if (!Nodes.TryGetValue(id, out var node)) return Wire.BadNodeIdUnknown;
            if (node.Type == null || attribute != ValueAttribute) return Wire.BadNotWritable;
            var colon = text.IndexOf(':');
            if (colon < 0 || text.Substring(0, colon) != node.Type.Name) return Wire.BadTypeMismatch;
            node.Value = Wire.Parse(node.Type.Name, text.Substring(colon + 1));
            node.Clock = false;
            return Wire.Good;
        }
    }
}
