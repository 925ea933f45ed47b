/*
 * Flattens a spreadsheet rich-text element into plain trimmed text.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Linq;
using System.Text;

namespace Utl
{
	public static class OpenXmlElementExtension
	{
		public static string ToSumoFormat(this OpenXmlElement source)
		{
			StringBuilder sb = SumoStringBuilderCache.Acquire(0x10);

			foreach (OpenXmlElement oxe in source.Descendants())
			{
				// Descendants come in document order, and run properties come before a run's text.
				// So a run "m" followed by a superscript run "3" gives "m_3". Any vertical
				// alignment that has a value adds the underscore.
				if (oxe is Text t)
					sb.Append(t.InnerText);
				else if (oxe is VerticalTextAlignment vta && vta.Val.HasValue)
					sb.Append("_");
			}

			return SumoStringBuilderCache.GetStringAndRelease(sb).Trim();
		}
	}
}
