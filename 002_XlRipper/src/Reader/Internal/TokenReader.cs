/*
 * Splits an XML-like character stream into pieces separated by '<' and '>', passing each piece to
 * a callback with a flag that says whether it was a tag. It also extracts one double-quoted
 * attribute value from a tag's text.
 */
using System;
using System.IO;

namespace XlRipper.Reader.Internal
{
    static class TokenReader
    {
        /// <summary>
        /// Returns the index of the first '&lt;' or '&gt;' at or after start, or length when there
        /// is none.
        /// </summary>
        static int Tokenize(char[] buffer, int start, int length)
        {
            for (int i = start; i < length; i++)
                if (buffer[i] == '>' || buffer[i] == '<')
                    return i;

            return length;
        }

        /// <summary>
        /// Uses the last " name=" occurrence and returns the text between the next two double
        /// quotes. Returns "" when the attribute is absent.
        /// </summary>
        public static string GetAttribute(string str, string attribute)
        {
            var pos = str.LastIndexOf(" " + attribute + "=");
            if (pos < 0)
                return "";

            var ini = str.IndexOf('"', pos);
            var fin = str.IndexOf('"', ini + 1);

            return str.Substring(ini + 1, fin - ini - 1);
        }

        /// <summary>
        /// Reads 1024-char chunks and joins pieces split across a chunk boundary. `&lt;c
        /// r="A1"&gt;&lt;v&gt;5&lt;/v&gt;&lt;/c&gt;` yields ("",false), ("c r=\"A1\"",true),
        /// ("",false), ("v",true), ("5",false), ("/v",true), ("",false), ("/c",true). Text after
        /// the final delimiter is never reported.
        /// </summary>
        public static void ReadStream(StreamReader sr, Action<string, bool> action)
        {
            char[] buffer = new char[1024];
            int length = sr.Read(buffer, 0, buffer.Length);

            var str = "";

            while (length > 0)
            {
                int i = 0;

                while (i < length)
                {
                    int n = Tokenize(buffer, i, length);

                    if (n < length) // Si es una etiqueta
                    {
                        var tok = str + new string(buffer, i, n-i);
                        action(tok, buffer[n]=='>');
                        str = "";
                    }
                    else // Si no es una etiqueta (final del array)
                    {
                        str += new string(buffer, i, length - i);
                    }

                    i = n + 1;
                }

                length = sr.Read(buffer, 0, buffer.Length);
            }
        }

        public static void ReadFile(string fileName, Action<string, bool> action)
        {
            if (!File.Exists(fileName))
                return;

            using (var sr=new StreamReader(fileName))
            {
                ReadStream(sr, action);
            }
        }
    }
}
