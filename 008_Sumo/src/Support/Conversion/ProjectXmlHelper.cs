/*
 * Writes XML fragments into an IStringBuilder and reads typed attribute values back from XML
 * nodes. A tag is written in three steps: StartXmlTag writes "<name" without closing it, then
 * AddXmlParam appends attributes, then the caller finishes the tag, and CloseXmlTag writes a
 * closing tag and newline. The read helpers return the caller's default when the node has no
 * attributes or lacks the key. The int, long and color readers also return the default when
 * parsing fails.
 */
using System;
using System.Drawing;
using System.Web;
using System.Xml;
using Sumo.Support.DataManipulation;
using AlriBex.Support;

namespace Sumo.Support.Conversion
{
    internal static class ProjectXmlHelper
    {
        public static void StartXmlTag(IStringBuilder sbuild, string name)
        {
            // The ">" is deliberately left out so attributes can follow.
            sbuild.Append("<");
            sbuild.Append(name);
        }

        public static void StartXmlTag(string tab, IStringBuilder sbuild, string name)
        {
            sbuild.Append(tab);
            sbuild.Append("<");
            sbuild.Append(name);
        }

        public static void CloseXmlTag(IStringBuilder sbuild, string name)
        {
            sbuild.Append("</");
            sbuild.Append(name);
            sbuild.Append(">\n");
        }

        /// <summary>
        /// Both key and value are HTML-encoded, so quotes and angle brackets inside a value cannot
        /// end the attribute early.
        /// </summary>
        public static void AddXmlParam(this IStringBuilder sbuild, string key, string value)
        {
            sbuild.Append(" ");
            sbuild.Append(HttpUtility.HtmlEncode(key));
            sbuild.Append("=\"");
            sbuild.Append(HttpUtility.HtmlEncode(value));
            sbuild.Append("\"");
        }

        public static Color ReadParamColor(XmlNode node, string key, Color defaultvalue)
        {
            if (node.Attributes == null || node.Attributes[key] == null)
            {
                return defaultvalue;
            }
            string col = node.Attributes[key].Value;
            // Only six- or eight-character strings are parsed. Any other length, or any exception
            // from parsing, yields the default.
            if (col.Length == 6 || col.Length == 8)
            {
                try
                {
                    return DConv.HexToColor(col);
                }
                catch (Exception)
                {
                }
            }

            return defaultvalue;
        }

        public static string ReadParamString(this XmlNode node, string key, string defaultvalue)
        {
            if (node.Attributes == null || node.Attributes[key] == null)
            {
                return defaultvalue;
            }
            return node.Attributes[key].Value;
        }

        public static int ReadParamInt(this XmlNode node, string key, int defaultvalue)
        {
            if (node.Attributes == null || node.Attributes[key] == null)
            {
                return defaultvalue;
            }
            try
            {
                // Convert.ToInt32 parses with the current culture, and format or overflow errors
                // fall back to the default.
                return Convert.ToInt32(node.Attributes[key].Value);
            }
            catch (Exception)
            {
                return defaultvalue;
            }
        }

        public static bool ReadParamBool(XmlNode node, string key, bool defaultvalue)
        {
            if (node.Attributes == null || node.Attributes[key] == null)
            {
                return defaultvalue;
            }

            return node.Attributes[key].Value.ToBool();
        }

        public static double ReadParamDouble(this XmlNode node, string key, double defaultvalue = 0)
        {
            if (node.Attributes == null ||
                node.Attributes[key] == null)
            {
                return defaultvalue;
            }

            return node.Attributes[key].Value.ToDouble(defaultvalue);
        }

        public static long ReadParamLong(XmlNode node, string key, long defaultvalue)
        {
            if (node.Attributes == null || node.Attributes[key] == null)
            {
                return defaultvalue;
            }
            try
            {
                // Same fallback rule as the int reader, but with a 64-bit range.
                return Convert.ToInt64(node.Attributes[key].Value);
            }
            catch (Exception)
            {
                return defaultvalue;
            }
        }
    }
}
