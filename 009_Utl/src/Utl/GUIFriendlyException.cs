/*
 * Exception that carries, besides its normal message, a separate GUI message entry and an
 * ExceptionSource value. It also turns entries of its Data dictionary keyed by ExDataKey into
 * strings for display.
 */
using System;
using System.Linq;

namespace Utl
{
	public class GUIFriendlyException : Exception
	{
		public string LangEntry { get; set; }

		public ExceptionSource ProcessCodeError { get; set; }

		public GUIFriendlyException(string normalmessage, string guimessage, ExceptionSource pcError, Exception innerEx)
			: base(normalmessage, innerEx)
		{
			ProcessCodeError = pcError;
			LangEntry = guimessage;
		}

		public GUIFriendlyException(string normalmessage, string guimessage, ExceptionSource pcError)
			: base(normalmessage)
		{
			ProcessCodeError = pcError;
			LangEntry = guimessage;
		}

		private string GetData(ExDataKey key)
		{
			// Missing keys and null values both become "[N/A]".
			if (Data.Contains(key) && Data[key] != null)
				return Data[key].ToString();

			return "[N/A]";
		}

		public string[] GetLangParams()
		{
			var ret = new string[20];

			// Fills slots by the enum's numeric value, from File up to 19; each slot gets the Data
			// entry for that value or "[N/A]".
			for( var dataKey = ExDataKey.File; (int)dataKey < 20; ++dataKey )
			{
				ret[(int)dataKey] = GetData(dataKey);
			}

			return ret;
		}

		public string DataToString()
		{
			// Only keys of type ExDataKey are listed; null values print as empty text.
			var exd = Data.Keys.OfType<ExDataKey>();

			return string.Join(", ", exd.Select(k => k.ToString() + ": " + (Data[k] == null ? "" : Data[k].ToString())));
		}
	}

}
