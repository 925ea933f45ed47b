/*
 * Runs the OpcUaWrapper calls against a local OPC UA server process built from a five-variable
 * node tree. OpcServerFixture writes the tree to a temporary file, starts the server once for the
 * whole test class and reads its endpoint URL from the server's first output line. xunit shares
 * that one fixture across the class, so values written by one call remain for later reads. The
 * tests cover connecting, browsing, string and typed writes, reads, per-tag status codes and
 * connection failures, and build each OpcInfo with the Info helper.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SumoOpc;
using Xunit;

namespace Tests.SumoOpc
{
    /// <summary>
    /// Starts the stand-in server (stubs/OpcServer) on a free loopback port with a small node tree.
    /// </summary>
    public sealed class OpcServerFixture : IDisposable
    {
        private static readonly string Dir = Path.GetDirectoryName(typeof(OpcServerFixture).Assembly.Location);
        private readonly Process _server;
        /// <summary>
        /// A GUID in the file name keeps concurrent runs from sharing one tree file.
        /// </summary>
        private readonly string _tree = Path.Combine(Path.GetTempPath(), "opc-tree-" + Guid.NewGuid().ToString("N") + ".txt");

        public static readonly string ConfigFile = Path.Combine(Dir, "SumoOpc", "Sumo_Config.xml");
        public readonly string Url;

        public OpcServerFixture()
        {
            // Each line holds a dotted path, a type and a value, and array elements are split by
            // ';'.
            File.WriteAllText(_tree, "SumoControl.FastModeMultiplier Double 1\n" +
                                     "SumoControl.SumoContinue Boolean False\n" +
                                     "Plant.Count Int32 3\n" +
                                     "Plant.Name String Inlet 1\n" +
                                     "Plant.Flows Double[] 1.5;2\n");
            _server = Process.Start(new ProcessStartInfo(Path.Combine(Dir, "OpcServer.exe"), $"\"{_tree}\" 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The URL is the last space-separated word of the server's first output line, and this
            // call blocks until that line is written.
            Url = _server.StandardOutput.ReadLine().Split(' ').Last();
        }

        public void Dispose()
        {
            // Kill, then wait, so the process has ended before its tree file is deleted.
            _server.Kill();
            _server.WaitForExit();
            File.Delete(_tree);
        }
    }

    public class OpcUaWrapperTests : IClassFixture<OpcServerFixture>
    {
        private readonly OpcServerFixture _server;

        public OpcUaWrapperTests(OpcServerFixture server) { _server = server; }

        /// <summary>
        /// Arguments alternate path and value. For example, Info("A", 1, "B", null) gives
        /// Identifiers [A, B], Values [1, null] and two status slots. Every argument in an even
        /// position must be a string.
        /// </summary>
        private static OpcInfo Info(params object[] pathsAndValues) => new OpcInfo
        {
            Identifiers = pathsAndValues.Where((_, i) => i % 2 == 0).Cast<string>().ToArray(),
            Values = pathsAndValues.Where((_, i) => i % 2 == 1).ToArray(),
            StatusCodes = new uint[pathsAndValues.Length / 2]
        };

        [Fact]
        public void ConnectBrowseReadWriteStringAndClose()
        {
            var (err, winst) = OpcUaWrapper.ConnectVerbose(OpcServerFixture.ConfigFile, _server.Url, msg => { });
            Assert.Null(err);

            var (browseErr, browse) = OpcUaWrapper.Browse(winst, "");
            Assert.Null(browseErr);
            Assert.Empty(browse.Unbrowsable);
            // Browsing from "" lists every node depth-first in tree file order, and folders report
            // DataType.Invalid.
            Assert.Equal(new[] { "SumoControl", "SumoControl.FastModeMultiplier", "SumoControl.SumoContinue", "Plant", "Plant.Count", "Plant.Name", "Plant.Flows" },
                         browse.Identifiers);
            Assert.Equal(new[] { DataType.Invalid, DataType.Double, DataType.Boolean, DataType.Invalid, DataType.Int32, DataType.String, DataType.Double },
                         browse.DataTypes);
            Assert.False(browse.ArrayFlags[1]);
            Assert.True(browse.ArrayFlags[6]);

            var write = Info("SumoControl.FastModeMultiplier", "2.5", "Plant.Count", "7", "SumoControl.SumoContinue", "True", "Plant.Name", "Outlet 2");
            // WriteString converts each text to its node's type, so "True" is written to the
            // Boolean node.
            Assert.Null(OpcUaWrapper.WriteString(winst, write));
            Assert.All(write.StatusCodes, s => Assert.False(OpcUaWrapper.IsBadStatus(s)));
            Assert.Null(OpcUaWrapper.Write(winst, Info("Plant.Flows", new[] { 3.0, 4.0 })));

            var read = Info("SumoControl.FastModeMultiplier", null, "Plant.Count", null, "SumoControl.SumoContinue", null, "Plant.Name", null, "Plant.Flows", null);
            Assert.Null(OpcUaWrapper.Read(winst, read));
            // Read fills Values with typed results: a double, an int, a bool, a string and a
            // double array.
            Assert.Equal(new object[] { 2.5, 7, true, "Outlet 2", new[] { 3.0, 4.0 } }, read.Values);

            Assert.Null(OpcUaWrapper.Close(winst));
        }

        [Fact]
        public void UnconvertedWritesAndBadNodesGiveBadStatus()
        {
            var (_, winst) = OpcUaWrapper.Connect(OpcServerFixture.ConfigFile, _server.Url);
            OpcUaWrapper.Browse(winst, "");

            var write = Info("Plant.Count", "8");
            Assert.Null(OpcUaWrapper.Write(winst, write));
            // Write sends the string "8" unconverted to the Int32 node. The call itself returns no
            // error, and the failure shows only in that tag's status.
            Assert.True(OpcUaWrapper.IsBadStatus(write.StatusCodes[0]));
            Assert.Equal("BadTypeMismatch", OpcUaWrapper.StatusText(write.StatusCodes[0]));

            var read = Info("Plant", null);
            Assert.Null(OpcUaWrapper.Read(winst, read));
            // Reading the value of a folder fails for that tag with BadAttributeIdInvalid.
            Assert.Equal("BadAttributeIdInvalid", OpcUaWrapper.StatusText(read.StatusCodes[0]));

            // A tag the server doesn't have gets its own bad status; the tags around it keep their own results.
            var mixed = Info("Plant.Count", 9, "Plant.Missing", 1, "Plant.Name", "Outlet 3");
            Assert.Null(OpcUaWrapper.Write(winst, mixed));
            Assert.Equal(new[] { "Good", "BadNodeIdUnknown", "Good" }, mixed.StatusCodes.Select(OpcUaWrapper.StatusText));
            mixed = Info("Plant.Count", null, "Plant.Missing", 1, "Plant.Name", null);
            Assert.Null(OpcUaWrapper.Read(winst, mixed));
            // The missing tag's value comes back null, and the other two read back what the
            // previous write stored.
            Assert.Equal(new object[] { 9, null, "Outlet 3" }, mixed.Values);
            Assert.Equal(new[] { "Good", "BadNodeIdUnknown", "Good" }, mixed.StatusCodes.Select(OpcUaWrapper.StatusText));

            var (err, browse) = OpcUaWrapper.Browse(winst, "NoSuchNode");
            Assert.Null(err);
            Assert.Empty(browse.Identifiers);
            // An unknown start node is not a call error: it lands in Unbrowsable, and the
            // identifier list stays empty.
            Assert.Equal(new[] { "BadNodeIdUnknown: " }, browse.Unbrowsable);
            OpcUaWrapper.Close(winst);
        }

        [Fact]
        public void ConnectErrorsAreCleanWrapperErrors()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Binding to port 0 picks a free port, and stopping the listener leaves nothing on it,
            // so connecting there fails.
            listener.Stop();

            var (err, winst) = OpcUaWrapper.Connect(OpcServerFixture.ConfigFile, "opc.tcp://localhost:" + port);
            Assert.Null(winst);
            Assert.StartsWith("Connection error:", err.Error());

            string shown = null;
            (err, winst) = OpcUaWrapper.ConnectVerbose(OpcServerFixture.ConfigFile + ".missing", _server.Url, msg => shown = msg);
            Assert.Null(winst);
            Assert.StartsWith("Connection error:", err.Error());
            // A missing config file also gives a null instance and a "Connection error:" message,
            // while the verbose callback receives the load failure text.
            Assert.Contains("Cannot load the application configuration", shown);
        }
    }
}
