using SumoConstants;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;


namespace AlriBex.Support
{
    /// <summary>
    /// A repository class of SUMO conversion functions
    /// </summary>
    public class SumoConverter
    {
        /// <summary>
        /// The dots are unescaped and match any single character, so "yyyy-mm-dd" and "yyyy/mm/dd"
        /// both match. The digit runs are read as year, month and day.
        /// </summary>
        private static readonly Regex CoreDateTime = new Regex(@"([0-9]+).([0-9]+).([0-9]+)", RegexOptions.Compiled);

        /// <summary>
        /// Exact-key lookup done after comma replacement and trimming, before any numeric parse. It
        /// is mutable, so callers can add named values.
        /// </summary>
        public static Dictionary<string, double> KnownValues { get; private set; } = new Dictionary<string, double>() { { "nan", double.NaN } };

        public static double ToDouble(string data)
        {
            if (string.IsNullOrEmpty(data))
                return double.NaN;

            // A comma becomes a decimal point, so "3,5" parses as 3.5 under the invariant culture.
            data = data.Replace(',', '.').Trim();

            if (KnownValues.ContainsKey(data))
                return KnownValues[data];

            if (double.TryParse(data, NumberStyles.Any, CultureInfo.InvariantCulture, out double res))
                return res;

            if (double.TryParse(data, out double fbres))
                return fbres;

            return double.NaN;
        }

        public static double ToDouble(string data, double fallbackvalue)
        {
            double res = SumoConverter.ToDouble(data);
            // A parse failure and a literal "nan" both give NaN, so both return the fallback
            // value.
            return double.IsNaN(res) ? fallbackvalue : res;
        }

        public static bool DoubleTryParse(string value, out double parsed)
        {
            try
            {
                parsed = ToDouble(value);
                if (double.IsNaN(parsed))
                    return false;
                else
                    return true;
            }
            catch (Exception)
            {
                parsed = 0;
                return false;
            }
        }
        
        public static string ToString(double data)
        {
            return double.IsNaN(data) ? "nan" : data.ToString(CultureInfo.InvariantCulture);
        }

        public static int ToInt(string data)
        {
            return Convert.ToInt32(data);
        }

        /// <summary>
        /// Returns the default for null or empty input and for any conversion exception, such as
        /// bad format or an Int32 overflow.
        /// </summary>
        public static int ToInt(string data, int defaultvalue)
        {
            if (string.IsNullOrEmpty(data))
                return defaultvalue;

            try
            {
                return Convert.ToInt32(data);
            }
            catch (Exception)
            {
                return defaultvalue;
            }
        }

        /// <summary>
        /// The texts shown for true and false; the main program sets them in its language.
        /// </summary>
        public static string TrueString { get; set; } = "True";
        public static string FalseString { get; set; } = "False";

        public static bool ToBool(string data)
        {
            if (string.IsNullOrEmpty(data))
                return false;

            // True only when the first character is 'T', 't' or a digit from 1 to 9: "10" gives
            // true, while "0", "-1" and "yes" give false.
            return data[0] == 'T' || data[0] == 't' || (data[0] > '0' && data[0] <= '9');
        }

        public static DateTime FromCoreDate(string time)
        {
            Match match = SumoConverter.CoreDateTime.Match(time);
            if (match != null && match.Success)
            {
                try
                {
                    // The match may sit anywhere in the string. An impossible date such as month
                    // 13, or a digit run too large for Int32, throws and is turned into
                    // DateTime.MinValue.
                    return new DateTime(Convert.ToInt32(match.Groups[1].Value), Convert.ToInt32(match.Groups[2].Value), Convert.ToInt32(match.Groups[3].Value));
                }
                catch (Exception)
                {
                    return DateTime.MinValue;
                }
            }
            return DateTime.MinValue;
        }

        public static void ToDoubleWithUnits(string data, double fallbackvalue, out double value, out string unit)
        {
            // data must be non-empty, because index Length-1 is read first. The scan moves back to
            // the last digit: for "12.5 kg" it stops at index 3, giving value 12.5 and unit "kg".
            int firstUnitCharIndex = data.Length - 1;
            while ((data[firstUnitCharIndex] < '0' || data[firstUnitCharIndex] > '9') && firstUnitCharIndex > 0)
                firstUnitCharIndex--;

            value = SumoConverter.ToDouble(data.Substring(0, firstUnitCharIndex + 1), fallbackvalue);
            unit = data.Substring(firstUnitCharIndex + 1).Trim();
        }
    }
}
