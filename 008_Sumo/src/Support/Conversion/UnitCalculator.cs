using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AlriBex.Support;

namespace Sumo.Support.Conversion
{
    /// <summary>
    /// This class does basic calculations on unit vectors
    /// </summary>
    internal class UnitCalculator
    {
        //True if the unit is unitless
        private bool _isUnitless;

        //The dictionary containing units and their power
        private Dictionary<string, int> _dict = new Dictionary<string, int>();

        /// <summary>
        /// Empty constructor
        /// </summary>
        public UnitCalculator()
        {

        }

        /// <summary>
        /// Constructor with a string to be parsed
        /// </summary>
        /// <param name="unit"></param>
        public UnitCalculator(string unit)
        {
            ParseUnit(unit);
        }

        /// <summary>
        /// Updates the content of the unit calculator based on a string
        /// </summary>
        /// <param name="unit">The string, which is expected to contain unit vectors, dot separated. Use ^ to indicate powers</param>
        public void ParseUnit(string unit)
        {
            // The unitless flag is not reset here, so it stays set from a previous "unitless"
            // parse.
            _dict.Clear();

            // Null, "", "-" and "unitless" all give an empty dictionary.
            if (string.IsNullOrEmpty(unit)) return;
            if (unit == "-") return;

            if (unit == "unitless")
            {
                this._isUnitless = true;
                return;
            }

            // Parts are separated by dots; a repeated base unit adds to its power, for example
            // "m.m^2" gives m power 3.
            foreach (var s in unit.Split(".".ToCharArray()))
            {
                var m = DataManipulation.Constants.UnitConversion.UnitExpRegex.Match(s);
                // When the part has a power group it is added; otherwise the whole part counts as
                // power 1.
                if (m != null && m.Success && !string.IsNullOrEmpty(m.Groups[2].Value))
                {
                    if (_dict.ContainsKey(m.Groups[1].Value))
                    {
                        _dict[m.Groups[1].Value] += SumoConverter.ToInt(m.Groups[2].Value);
                    }
                    else
                    {
                        _dict[m.Groups[1].Value] = SumoConverter.ToInt(m.Groups[2].Value);
                    }
                }
                else if (_dict.ContainsKey(s))
                {
                    this._dict[s]++;
                }
                else
                {
                    this._dict[s] = 1;
                }
            }
        }

        /// <summary>
        /// Removes unit powers based on another unit calculator
        /// </summary>
        /// <param name="other"></param>
        public void Divide(UnitCalculator other)
        {
            // Units found only in the divisor get negative powers, for example "m" divided by
            // "s^2" gives s power -2.
            foreach (var g in other._dict)
            {
                var u = _dict.ContainsKey(g.Key) ? _dict[g.Key] : 0;
                _dict[g.Key] = u - g.Value;
            }

            // After a division an empty result is shown as "-", not "unitless".
            _isUnitless = false;
        }

        /// <summary>
        /// Returns the string representation of the unit
        /// </summary>
        /// <returns>The unit as a calculated value</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // Units are written from the highest power down, so positive powers come before
            // negative ones.
            var keys = _dict.OrderBy(p => -p.Value);
            foreach (var k in keys)
            {
                if (k.Value != 0)
                {
                    sb.Append(".");
                    sb.Append(k.Key);
                    // A power is written as a plain suffix, for example "s-2" and not "s^-2", so
                    // the output format differs from the "^" input syntax.
                    if (k.Value != 1)
                        sb.Append(k.Value);
                }
            }
            var r = sb.ToString();

            if (string.IsNullOrEmpty(r))
            {
                if (this._isUnitless)
                {
                    return "unitless";
                }

                return "-";
            }

            // This removes the leading dot that was added before the first unit.
            return r.Substring(1);
        }
    }
}
