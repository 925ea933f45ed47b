using AlriBex.Support;

namespace Sumo
{
    /// <summary>
    /// The SumoConverter conversions as string extensions, as the program calls them.
    /// </summary>
    static class SumoConverterExtension
    {
        public static int ToInt(this string data) => SumoConverter.ToInt(data);
        public static double ToDouble(this string data) => SumoConverter.ToDouble(data);
        public static double ToDouble(this string data, double fallbackvalue) => SumoConverter.ToDouble(data, fallbackvalue);
        public static bool ToBool(this string data) => SumoConverter.ToBool(data);

        /// <summary>
        /// Process-code columns whose name starts with '$' are tags, not values.
        /// </summary>
        public static bool IsTag(this string name) => !string.IsNullOrEmpty(name) && name[0] == '$';
    }
}
