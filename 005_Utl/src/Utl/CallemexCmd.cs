namespace Utl
{
    /// <summary>
    /// The command line of CALLEMEX, as <see cref="CallemexCommandLine"/> parses it.
    /// </summary>
    public class CallemexCmd
    {
        public string InstanceFile { get; set; }
        public string OutputFile { get; set; }
        public string AddPath { get; set; }
        public bool Nosort { get; set; }
        public bool Debug { get; set; }
        public int TraceLevel { get; set; }
        public bool Alias { get; set; }
        public bool EmitBlockCount { get; set; }
        public bool EmitCoreLogging { get; set; }
        public bool Balancing { get; set; }
    }
}
