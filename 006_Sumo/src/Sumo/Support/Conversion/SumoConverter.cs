using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sumo.Support.Conversion
{
	internal class SumoConverter
	{
		public static Dictionary<string,double> KnownValues { get; private set; }

		static SumoConverter ()
		{
			KnownValues = new Dictionary<string,double> ();
			KnownValues ["nan"] = double.NaN;
		}


		public static double ToDouble (string data)
		{
			if (string.IsNullOrEmpty (data))
				return Double.NaN;
			
			// A comma becomes the decimal mark, so "1,5" gives 1.5, and the lowercase lookup lets
			// "NaN" and "NAN" hit KnownValues as well.
			data = data.Replace (',', '.').Trim ();
			if (KnownValues.ContainsKey (data.ToLowerInvariant ()))
				return KnownValues [data.ToLowerInvariant ()];

			double parsed = Double.NaN;
			if (Double.TryParse (data, NumberStyles.Any, CultureInfo.InvariantCulture, out parsed))
				return parsed;
			// If invariant-culture parsing fails, the text is tried again with the current
			// culture.
			if (Double.TryParse (data, out parsed))
				return parsed;
			return Double.NaN;
		}

		public static double ToDouble (string data, double fallbackvalue)
		{
			double d = ToDouble (data);
			if (Double.IsNaN (d))
				return fallbackvalue;
			return d;
		}

		public static bool DoubleTryParse (string value, out double parsed)
		{
			try {
				parsed = ToDouble (value);
				if (Double.IsNaN (parsed))
					return false;
				return true;
			} catch (Exception) {
				parsed = 0.0;
				return false;
			}
		}

		public static string ToString (double data)
		{
			if (Double.IsNaN (data))
				return "nan";
			return data.ToString (CultureInfo.InvariantCulture);
		}

		public static int ToInt (string data)
		{
			return Convert.ToInt32 (data);
		}

		public static int ToInt (string data, int defaultvalue)
		{
			if (string.IsNullOrEmpty (data))
				return defaultvalue;
			try {
				return Convert.ToInt32 (data);
			} catch (Exception) {
				return defaultvalue;
			}
		}

		public static bool ToBool (string data)
		{
			if (string.IsNullOrEmpty (data))
				return false;
			// Only the first character counts: "true", "T" and "7x" give true, while "0", "false"
			// and "yes" give false.
			return (data [0] == 't') || (data [0] == 'T') || ((data [0] > '0') && (data [0] <= '9'));
		}
	}
}
