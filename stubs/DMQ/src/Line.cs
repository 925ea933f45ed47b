// Stand-in: the plain line protocol between the DMQ client replacement and the stand-in queue program
// (not the real queue's protocol). A client first sends "OPEN <client> <queue>"; every later line is one
// message, with '\', CR and LF escaped so that a message always stays one line. Compiled into both.
using System.Text;

namespace DMQ
{
    internal static class Line
    {
        internal const int DefaultPort = 5800;

        internal static string Escape(string text) =>
            text.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");

        internal static string Unescape(string line)
        {
            var sb = new StringBuilder(line.Length);
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] != '\\' || i + 1 == line.Length)
                {
                    sb.Append(line[i]);
                    continue;
                }
                char c = line[++i];
                sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }
    }
}
