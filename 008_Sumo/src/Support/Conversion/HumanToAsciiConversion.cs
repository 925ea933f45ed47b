/*
 * Builds flat identifiers from dotted parameter names and plant, unit, connector and pipe names.
 * Translate does the work and every SumoName overload formats a name and passes it through it.
 * Translate maps known bracketed species, turns dots into underscores, resolves "<<" back-steps,
 * applies the system code's replacement table, and finally replaces every character outside
 * letters, digits and underscore. Init must store the system code before any non-empty name is
 * translated, because the replacement table is read on each such call.
 */
using System;
using System.Linq;
using Sumo.Logic.Plants;
using Sumo.Logic.SystemCodes;
using System.Text.RegularExpressions;

namespace Sumo.Support.Conversion
{
    /// <summary>
    /// changes human readable sumo param names to ASCII names
    /// </summary>
    static class HumanToAsciiConversion
    {
        /// <summary>
        /// Matches one character at a time, so with the default unknown character "a-b c" becomes
        /// "a_b_c", and passing "" deletes such characters instead.
        /// </summary>
        private static Regex _toascii = new Regex(@"[^_a-zA-Z0-9]", RegexOptions.Compiled);
        /// <summary>
        /// Greedy, so in "x[A]y[B]" it captures "A]y[B" between the first '[' and the last ']'.
        /// </summary>
        private static Regex _equilibrium = new Regex(@"\[(.+)\]", RegexOptions.Compiled);
        /// <summary>
        /// Matches a "__" separator, one segment that may hold single underscores, trailing
        /// underscores and "&lt;&lt;". Replacing it with "__" drops that segment, so
        /// "Sumo__P1__U1__&lt;&lt;C1" becomes "Sumo__P1__C1".
        /// </summary>
        private static Regex _backnamespace = new Regex(@"__(_?[^_])*_+\<\<", RegexOptions.Compiled);

        public static string DecimalSeparator { get; set; }

        /// <summary>
        /// Null until Init runs, and Translate dereferences it for every non-empty input.
        /// </summary>
        public static SystemCode _systemcode = null;

        public static void Init(SystemCode systemcode)
        {
            _systemcode = systemcode;
        }

        public static string NormalizeUserString(string str)
        {
            return new ProcessCodeReader.DefaultPreProcessor().Replace(str);
        }

        /// <summary>
        /// translates the name part in front of an array index and keeps the index as it is
        /// </summary>
        public static string TranslateWithPotentialArray(string human, string unknownchar = "_")
        {
            // Only the first '[' splits the name. The prefix is translated with "_" and the suffix
            // is kept verbatim, so "Tank.V[3]" gives "Tank_V[3]" and the index never reaches the
            // equilibrium or ASCII steps.
            int detect_array = human.IndexOf("[");
            if (detect_array < 0)
            {
                return Translate(human, unknownchar);
            }
            string exclude_array = human.Substring(0, detect_array);
            string array = human.Substring(detect_array);

            return Translate(exclude_array, "_") + array;
        }

        public static string Translate(this string human, string unknownchar = "_")
        {
            // Null and empty input both give "" and never touch the system code.
            if (string.IsNullOrEmpty(human))
            {
                return "";
            }
            //empty field will be translated without error
            string basic = human;
            //some conversions
            basic = basic.Replace("[]", "");
            //equilibrium

            Match m = _equilibrium.Match(basic);

            // The brackets are replaced only when the captured text is a known species. Otherwise
            // they survive until the final step and become unknown characters.
            if (m != null && m.Success)
            {
                string conc = m.Groups[1].Value;
                if (_systemcode.SpeciesConv.Parameters.TryGetValue(conc, out SpeciesConvParameter parameter))
                {
                    basic = basic.Replace(m.Value, "conc_" + parameter.ASCII);
                }
            }

            // Dots become underscores before back-steps are resolved, so a ".." separator turns
            // into the "__" that the back-step pattern expects.
            basic = basic.Replace('.', '_');
            // A "__Parent__" segment is treated as a back-step and removes the segment in front of
            // it.
            basic = basic.Replace("__Parent__", "__<<");
            // Each pass removes one level; the loop ends once no "<<" is left or no more can be removed.
            while (basic.Contains("<<"))
            {
                string reduced = _backnamespace.Replace(basic, "__");
                if (reduced == basic)
                {
                    break;
                }
                basic = reduced;
            }

            //now a few replacements from sumo
            foreach (var tr in _systemcode.SumoConv)
            {
                // Pairs are applied in the table's enumeration order, so one replacement can
                // produce text that a later pair then rewrites.
                basic = basic.Replace(tr.Key, tr.Value);
            }

            basic = _toascii.Replace(basic, unknownchar);

            return basic;
        }

        /// <summary>
        /// The first of the given characters stands for the unknown ones.
        /// </summary>
        public static string Translate(string human, string[] unknownchars)
        {
            // Only the first entry is used, and an empty array throws IndexOutOfRangeException.
            return Translate(human, unknownchars[0]);
        }

        public static string SumoName(ProcUnit owner, string param, bool paramns = false)
        {
            string actualparam = param;
            string connstart = "";
            // Each connector whose name prefixes the parameter rewrites the parameter and the
            // connector part. If several match, the last one's piped name is kept.
            foreach (var conn in owner.Connectors)
            {
                if (actualparam.StartsWith(conn.OriginalName + ".."))
                {
                    actualparam = actualparam.Replace(conn.OriginalName + "..", "");
                    connstart = "<<" + conn.PipedName + "..";
                }
            }
            // Any remaining ".." path is moved in front of the last segment, so "a..b..x" leaves
            // "x" as the parameter with "a..b.." added to the connector part.
            if (actualparam.Contains(".."))
            {
                int indx2DPts = actualparam.LastIndexOf("..");
                connstart += actualparam.Substring(0, indx2DPts) + "..";
                actualparam = actualparam.Substring(indx2DPts + "..".Length);
            }

            if (paramns)
            {
                // For example, plant "P1", unit "U1", connector "In" piped as "C1" and parameter
                // "In..x" give "Sumo__P1__U1__<<C1..param__x", which reduces to
                // "Sumo__P1__C1__param__x".
                return Translate(String.Format("Sumo__{0}__{1}__{2}param__{3}", owner.Parent.PlantInstanceName, owner.GetFullName(), connstart, actualparam), "_");
            }
            else
            {
                return Translate(String.Format("Sumo__{0}__{1}__{2}{3}", owner.Parent.PlantInstanceName, owner.GetFullName(), connstart, actualparam), "_");
            }
        }

        public static string SumoName(Connector c, string param, bool paramns)
        {
            if (paramns)
            {
                return Translate(string.Format("{0}__param__{1}", SumoName(c), param), "_");
            }
            else
            {
                return Translate(string.Format("{0}__{1}", SumoName(c), param), "_");
            }
        }

        public static string SumoName(Pipe owner, string param)
        {
            // The "<<" drops the input owner's name, so owner "U1" with pipe name "Q" and
            // parameter "x" yields "Sumo__Plant__Q__x".
            return Translate(String.Format("Sumo__Plant__{0}__<<{1}__{2}", owner.Input.Owner.GetFullName(), owner.CalculatedSumoName, param), "_");
        }

        public static string SumoName(ProcUnit unit)
        {
            return Translate("Sumo__Plant__" + unit.GetFullName(), "_");
        }

        public static string SumoName(Connector conn)
        {
            // As with pipes, the back-step drops the owner's name and leaves "Sumo__Plant__" plus
            // the translated piped name.
            return Translate(string.Format("Sumo__Plant__{0}__<<{1}", conn.Owner.GetFullName(), conn.PipedName), "_");
        }
    }
}
