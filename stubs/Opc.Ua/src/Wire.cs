// Stand-in: the plain line protocol between the Opc.Ua replacement and stubs/OpcServer (not OPC UA).
// A message is one line of URI-escaped fields joined by spaces; a value is "Type:text" or "-" for null,
// array elements escaped again and joined by ';'. Compiled into both assemblies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Opc.Ua
{
    internal static class Wire
    {
        internal const uint Good = 0;
        internal const uint BadNodeIdUnknown = 0x80340000;
        internal const uint BadAttributeIdInvalid = 0x80350000;
        internal const uint BadNotWritable = 0x803B0000;
        internal const uint BadTypeMismatch = 0x80740000;

        internal static readonly Dictionary<uint, string> StatusNames = new Dictionary<uint, string>
        {
            { Good, "Good" },
            { BadNodeIdUnknown, "BadNodeIdUnknown" },
            { BadAttributeIdInvalid, "BadAttributeIdInvalid" },
            { BadNotWritable, "BadNotWritable" },
            { BadTypeMismatch, "BadTypeMismatch" },
        };

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static void Send(TextWriter writer, IEnumerable<string> fields)
        {
            writer.Write(string.Join(" ", fields.Select(Uri.EscapeDataString)) + "\n");
            writer.Flush();
        }

        internal static string[] Receive(TextReader reader)
        {
            return reader.ReadLine()?.Split(' ').Select(Uri.UnescapeDataString).ToArray();
        }

        internal static string Format(object value)
        {
            if (value is null) return "-";
            var text = value is Array array
                ? string.Join(";", array.Cast<object>().Select(e => Uri.EscapeDataString(Text(e))))
                : Text(value);
            return value.GetType().Name + ":" + text;
        }

        /// <summary>
        /// Parses text of a system type named as in <see cref="Format"/> ("Double", "Int32[]", ...).
        /// </summary>
        internal static object Parse(string type, string text)
        {
            if (!type.EndsWith("[]"))
            {
                return Scalar(Type.GetType("System." + type, true), text);
            }
            var elementType = Type.GetType("System." + type.Substring(0, type.Length - 2), true);
            var parts = text.Length == 0 ? new string[0] : text.Split(';');
            var result = Array.CreateInstance(elementType, parts.Length);
            for (int i = 0; i < parts.Length; i++)
            {
                result.SetValue(Scalar(elementType, Uri.UnescapeDataString(parts[i])), i);
            }
            return result;
        }

        private static string Text(object value)
        {
            switch (value)
            {
                case DateTime d: return d.ToString("o", Inv);
                case double _:
                case float _: return ((IFormattable)value).ToString("R", Inv);
                default: return Convert.ToString(value, Inv);
            }
        }

        private static object Scalar(Type type, string text)
        {
            return type == typeof(DateTime)
                ? DateTime.Parse(text, Inv, DateTimeStyles.RoundtripKind)
                : Convert.ChangeType(text, type, Inv);
        }
    }
}
