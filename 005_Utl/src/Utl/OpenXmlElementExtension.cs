using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Utl
{
    /// <summary>
    /// Extends OpenXmlElement class with some useful methods.
    /// </summary>
    public static class OpenXmlElementExtension
    {
        /// <summary>
        /// Converts native openXml paragraph data into the custom SUMO format.
        /// </summary>
        /// <param name="source">Required</param>
        /// <returns>The converted string</returns>
        public static string ToSumoFormat(this OpenXmlElement source)
        {
            StringBuilder sb = SumoStringBuilderCache.Acquire(16);

            // Descendants walks in document order, so text is appended in reading order and a
            // run's alignment marker comes before that run's text.
            foreach (var child in source.Descendants<OpenXmlElement>())
            {
                var text = child as Text;

                if (text != null)
                {
                    sb.Append(text.InnerText);
                    continue;
                }

                var vAlign = child as VerticalTextAlignment;

                if (vAlign != null && vAlign.Val.HasValue)
                {
                    sb.Append("_");
                }
            }
            // The builder must not be used after release. Trim removes whitespace only around the
            // whole result.
            return SumoStringBuilderCache.GetStringAndRelease(sb).Trim();
        }  
    }
}
