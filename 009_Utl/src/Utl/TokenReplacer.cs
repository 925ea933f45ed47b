/*
 * Hides regex matches behind numbered placeholders and puts them back later. Replace swaps each
 * match for "@n@" and records the mapping. Restore undoes every mapping recorded on the same
 * instance.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Utl
{
	// ReSharper disable once InconsistentNaming
	internal class TokenReplacer
	{
		readonly Dictionary<string, string> literalCatalog = new Dictionary<string, string>();
		int index;

		internal string Replace(string original, Regex method)
		{
			string replacement = "";
			int startIndex = 0;

			foreach (Match m in method.Matches(original))
			{
				// index keeps counting across calls, so placeholders stay unique per instance; the
				// closing @ keeps "@1@" from matching inside "@10@".
				string replacementName = $"@{index}@";
				replacement = replacement + original.Substring(startIndex, m.Index - startIndex) + replacementName;

				literalCatalog.Add(replacementName, m.Value);
				startIndex = m.Index + m.Length;

				index++;
			}

			// With no match startIndex stays 0, so the input is returned as is.
			if (startIndex == 0)
				return original;

			if (startIndex < original.Length)
				replacement += original.Substring(startIndex, original.Length - startIndex);

			return replacement;
		}

		internal string Restore(string source)
		{
			string replacement = source;
			foreach (string literalName in literalCatalog.Keys)
				replacement = replacement.Replace(literalName, literalCatalog[literalName]);

			return replacement;
		}
	}
	// ReSharper restore InconsistentNaming
}
