using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sumo.Support.Conversion
{
    using Sumo.Support.DataManipulation;
    class SumoConverter_
            
    {
        public static Dictionary<string, double> KnownValues { get; private set; }
        static SumoConverter_()
        {
            KnownValues = new Dictionary<string, double>();
            KnownValues["nan"] = double.NaN;

        }
        public static ParameterCollection SystemSettings {get;set;}

        public static double ToDouble(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return double.NaN;
            }
            // Commas become dots before parsing, so "1,5" gives 1.5 and "1,000" gives 1, not 1000.
            data = data.Replace(',', '.').Trim();
            // Boolean words are tested before settings symbols, so a parameter named "t" or "f" is
            // never reached.
            if (data.ToLowerInvariant() == "t" || data.ToLowerInvariant() == "true" || data.ToLowerInvariant() == LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_TRUE").ToLowerInvariant())
            {
                return 1;
            }
            if (data.ToLowerInvariant() == "f" || data.ToLowerInvariant() == "false" || data.ToLowerInvariant() == LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_FALSE").ToLowerInvariant())
            {
                return 0;
            }
            // The symbol lookup uses the trimmed text unchanged, so it is case-sensitive, unlike
            // the KnownValues lookup.
            if (SystemSettings != null && SystemSettings.ParameterBySymbol.ContainsKey(data))
            {
                // The parameter's value is parsed by the same rules, so it may itself be a symbol.
                return ToDouble(SystemSettings.ParameterBySymbol[data].Value);
            }
            if (KnownValues.ContainsKey(data.ToLowerInvariant()))
            {
                return KnownValues[data.ToLowerInvariant()];
            }
            double retval = double.NaN;
            // Invariant parsing comes first. The current-culture attempt matters only for forms
            // the invariant culture rejects.
            if (double.TryParse(data, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out retval))
            {
                return retval ;
            }
            if (double.TryParse(data, out retval))
            {
                return retval;
            }
            
            return double.NaN;
        }

        public static double ToDouble(string data, double fallbackvalue)
        {
            double retval = ToDouble(data);
            // NaN from any cause, including the literal text "nan", yields the fallback.
            if (double.IsNaN(retval))
            {
                return fallbackvalue;
            }
            return retval;
        }

        /// <summary>
        /// Splits the text at its last digit. "12.5 kg" gives 12.5 and "kg", but "5 m2" treats the
        /// whole "5 m2" as the number, which fails to parse, so the value is the fallback and the
        /// unit is empty. With no digit at all, the first character stays in the number part, and
        /// empty text throws on the first index.
        /// </summary>
        public static void ToDoubleWithUnits(string data, double fallbackvalue, out double value, out string unit)
        {
            var stringpos = data.Length-1;
            while (!(data[stringpos] >= '0' && data[stringpos] <= '9') && stringpos > 0)
            {
                stringpos--;
            }

            value = SumoConverter_.ToDouble(data.Substring(0,stringpos+1), fallbackvalue);
            unit = data.Substring(stringpos + 1).Trim();
        }

        public static bool DoubleTryParse(string value, out double parsed)
        {
            try
            {
                // Calls the AlriBex.Support SumoConverter rather than this class. A NaN result
                // counts as failure and is left in parsed, while an exception sets parsed to 0.
                parsed = AlriBex.Support.SumoConverter.ToDouble(value);
                if (double.IsNaN(parsed))
                {
                    return false;
                }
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
            if (double.IsNaN(data))
            {
                return "nan";
            }
            return data.ToString(CultureInfo.InvariantCulture);
        }

        
        public static int ToInt(string data)
        {
            // Throws on non-integer text or on overflow. By Convert's rules, null gives 0.
            return Convert.ToInt32(data);
        }

        public static int ToInt(string data, int defaultvalue)
        {
            if (string.IsNullOrEmpty(data))
            {
                return defaultvalue;
            }
            try
            {
                // Decimal text such as "2.5" fails and returns the default, as does a value beyond
                // the int range.
                return Convert.ToInt32(data);
            }
            catch (Exception)
            {
                return defaultvalue;
            }
        }

        public static bool ToBool(string data)
        {
            if (string.IsNullOrEmpty(data))
            {                
                return false;
            }
            // Only the first character counts: "true", "T", "7" and "10" are true, while "0",
            // "-1", "yes" and " true" with a leading space are false.
            return data[0] == 't' || data[0] == 'T' || (data[0] > '0' && data[0] <= '9');
        }

       

    }
}
