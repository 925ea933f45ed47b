/*
 * Extension methods that write XML to a StreamWriter piece by piece, without tracking nesting, so
 * callers must pair each open tag with CloseXmlTag themselves. A tag with attributes is written as
 * StartXmlTagWithParameters, then AddXmlParameter calls, then FinishStartXmlTagOpen or
 * FinishStartXmlTagClosed.
 */
using System.IO;
using System.Web;

namespace XlRipper.Writer.Internal
{
    static class XmlHelper
    {
        public static void StartXmlTagWithParameters(this StreamWriter sw, string tag)
        {
            sw.Write("<");
            sw.Write(tag);
        }

        public static void StartXmlTagClosed(this StreamWriter sw, string tag)
        {
            sw.Write("<");
            sw.Write(tag);
            sw.Write("/>");
        }

        public static void StartXmlTagOpen(this StreamWriter sw, string tag)
        {
            sw.Write("<");
            sw.Write(tag);
            sw.Write(">");
        }

        /// <summary>
        /// Key and value are HTML-encoded, so quotes or angle brackets in a picture name stay
        /// inside the attribute; tag names elsewhere are written raw.
        /// </summary>
        public static void AddXmlParameter(this StreamWriter sw, string key, string value)
        {
            sw.Write(" ");
            sw.Write(HttpUtility.HtmlEncode(key));
            sw.Write("=\"");
            sw.Write(HttpUtility.HtmlEncode(value));
            sw.Write("\"");
        }

        public static void FinishStartXmlTagOpen(this StreamWriter sw)
        {
            sw.Write(">");
        }

        public static void FinishStartXmlTagClosed(this StreamWriter sw)
        {
            sw.Write("/>");
        }

        public static void CloseXmlTag(this StreamWriter sw, string tag)
        {
            sw.Write("</");
            sw.Write(tag);
            sw.Write(">");
        }
    }
}
