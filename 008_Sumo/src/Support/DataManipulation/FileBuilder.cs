using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// Writes the text straight to a file and remembers the files it names, so the project
    /// archive can take them along. The names are kept as the lower-case file names the
    /// packager compares.
    /// </summary>
    class FileBuilder : IStringBuilder, IDisposable
    {
        private readonly StreamWriter _writer;
        private readonly StringBuilder _text = new StringBuilder();
        private readonly HashSet<string> _files = new HashSet<string>();

        public FileBuilder(string path) : this(new StreamWriter(path)) { }

        public FileBuilder(StreamWriter writer)
        {
            _writer = writer;
        }

        public IEnumerable<string> Files { get { return _files; } }

        public void Append(string str)
        {
            _writer.Write(str);
            _text.Append(str);
        }

        public void IncludeFile(string fileName)
        {
            _files.Add(Path.GetFileName(fileName).ToLowerInvariant());
        }

        public void Close()
        {
            _writer.Close();
        }

        public void Dispose()
        {
            _writer.Dispose();
        }

        public override string ToString()
        {
            return _text.ToString();
        }
    }
}
