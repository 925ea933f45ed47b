using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Utl;

namespace ProcessCodeReader
{
    public static class SourceCodeExtension
    {
        /// <summary>
        /// Matches the text inside the outermost parentheses, e.g. "a;b" in "Fn(a;b)".
        /// </summary>
        public static Regex RegexArg = new Regex(@"(?<=\().*(?=\))", RegexOptions.Compiled);

        /// <summary>
        /// Copies of the sheet's code lines whose properties pass compare(line value, filter value)
        /// for every property the filter names.
        /// </summary>
        public static IList<T> GetTaggedCode<T>(this SourceCode source, string sheetName, IProvideSumoProperty<string> filter, Func<string, string, bool> compare)
            where T : IProvideSumoProperty<string>
        {
            return source.GetCode(sheetName)
                .OfType<T>()
                .Where(line => filter.PropertyNames.All(p => compare(line.GetProperty(p), filter.GetProperty(p))))
                .ToList();
        }

        public static bool NotEqual(string value, string filterValue) => value != filterValue;
    }
}
