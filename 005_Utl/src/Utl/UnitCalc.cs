/*
 * Normalises a product of unit factors. Each factor is split into a name and an integer exponent,
 * and exponents of equal names are summed. The entries are then sorted by exponent, highest first,
 * and joined with '.'. Instances exist only inside SimplifyUnit, which fills dims and renders it
 * through ToString.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Utl
{
    public class UnitCalc
    {
        public static string SimplifyUnit(string unit)
        {
            // Input without '*' is returned untouched, even if it contains '.'.
            if ((unit == null) || unit.Contains("*") == false)
            {
                return unit;
            }

            UnitCalc nu = new UnitCalc();
            foreach (string u in unit.Split(".*".ToCharArray()))
            {
                string uni = u.Trim();
                // The lazy first group leaves a trailing minus and digits to the second: "s-1"
                // gives "s" and "-1", while "kg" gives "kg" and an empty exponent.
                Match m = UnitExpRegex.Match(uni);

                if (m != null && m.Success)
                {
                    int count;
                    if (!string.IsNullOrEmpty(m.Groups[2].Value) && int.TryParse(m.Groups[2].Value, out count))
                    {
                        nu.Add(m.Groups[1].Value, count);
                        continue;
                    }
                }
                // Factors without an exponent count once; empty parts, "-" and "unitless" are
                // dropped.
                if (((uni != "-") & (uni != "unitless")) & (uni != ""))
                {
                    nu.Add(uni, 1);
                }
            }
            // List.Sort is not stable, so entries with equal exponents may change order;
            // "kg*m2*s-2" becomes "m2.kg.s-2".
            nu.dims.Sort();
            return nu.ToString();
        }

        private static readonly Regex UnitExpRegex = new Regex("^(.+?)(-?[0-9]*)$",
            RegexOptions.Compiled);

        private List<UnitCalcEntry> dims = new List<UnitCalcEntry>();
        private UnitCalc() { }

        private void Add(string unit, int count)
        {
            foreach (UnitCalcEntry d in dims)
            {
                if (d.Unit == unit)
                {
                    d.Count += count;
                    return;
                }
            }
            dims.Add(new UnitCalcEntry(unit, count));
        }

        public override string ToString()
        {
            List<string> l = new List<string>(dims.Count);

            foreach (UnitCalcEntry d in dims)
            {
                // Exponents that cancel out are left out, and an empty result becomes "-", so
                // "m*m-1" gives "-".
                if (d.Count != 0)
                {
                    l.Add(d.ToString());
                }
            }

            var retVal = string.Join(".", l);

            if (string.IsNullOrEmpty(retVal))
            {
                return "-";
            }

            return retVal;
        }

        private class UnitCalcEntry : System.IComparable<UnitCalcEntry>
        {
            public string Unit;
            public int Count;

            public UnitCalcEntry(string u, int c)
            {
                Unit = u;
                Count = c;
            }

            public int CompareTo(UnitCalcEntry other)
            {
                // Negated so that larger exponents sort first.
                return -Count.CompareTo(other.Count);
            }

            public override string ToString()
            {
                if (Count == 0)
                {
                    return "";
                }

                if (Count == 1)
                {
                    return Unit;
                }

                return string.Format("{0}{1}", Unit, Count);
            }
        }
    }
}
