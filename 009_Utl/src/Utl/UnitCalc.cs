/*
 * Simplifies a product of units by adding up the exponents of equal unit names. The result is
 * written with '.' separators, larger exponents first.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Utl
{
	public class UnitCalc
	{
		public static string SimplifyUnit(string unit)
		{
			// Only strings containing '*' are processed; others, including null, come back
			// unchanged.
			if (unit == null || !unit.Contains("*"))
				return unit;

			UnitCalc uc = new UnitCalc();
			string[] dims = unit.Split(".*".ToCharArray());
			foreach (string d in dims)
			{
				string dim = d.Trim();
				// The lazy name group leaves a trailing signed integer to group 2: "m2" gives m
				// and 2, and "s-1" gives s and -1. A piece with no number counts as 1.
				Match m = UnitExpRegex.Match(dim);
				if (m != null && m.Success && !string.IsNullOrEmpty(m.Groups[2].Value) && int.TryParse(m.Groups[2].Value, out int c))
				{
					uc.Add(m.Groups[1].Value, c);
				}
				else if (dim != "-" && dim != "unitless" && dim != "")
				{
					uc.Add(dim, 1);
				}
			}
			// Example: "kg*m2*s-2*m" gives m 3, kg 1 and s -2, and so "m3.kg.s-2".
			uc.dims.Sort();
			return uc.ToString();
		}

		static readonly Regex UnitExpRegex = new Regex(@"^(.+?)(-?[0-9]*)$", RegexOptions.Compiled);
		List<UnitCalcEntry> dims = new List<UnitCalcEntry>();
		private UnitCalc() { }

		private void Add(string unit, int count)
		{
			foreach (var e in dims)
			{
				if (e.Unit == unit)
				{
					e.Count += count;
					return;
				}
			}
			dims.Add(new UnitCalcEntry(unit, count));
		}
		public override string ToString()
		{
			List<string> dimstrs = new List<string>(dims.Count);
			foreach (var e in dims)
			{
				if (e.Count != 0)
					dimstrs.Add(e.ToString());
			}
			string res = string.Join(".", dimstrs);
			// When all exponents cancel, as in "m*m-1", nothing is left and the result is "-".
			if (string.IsNullOrEmpty(res))
				return "-";
			return res;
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
				// Negated so that Sort orders entries by descending exponent.
				return -Count.CompareTo(other.Count);
			}

			public override string ToString()
			{
				if (Count == 0)
					return "";
				if (Count == 1)
					return Unit;
				return $"{Unit}{Count}";
			}
		}
	}
}
