/*
 * Carries a selected object together with its image, description and category. Sorting compares
 * the wrapped objects, and category names are translated through a key built from the language
 * component and the category.
 */
using System;
using System.Drawing;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.CategoryViewers
{
    internal class ObjectSelectedEventArgs : EventArgs, IComparable
    {
        public IComparable Object { get; set; }

        public Image Image { get; set; }

        public string Description { get; set; }

        public string Category { get; set; }

        public String LanguageComponent { get; set; }

        public string CategoryTranslate()
        {
            return CategoryTranslate(LanguageComponent, Category);
        }

        public static string CategoryTranslate(string component, string s)
        {
            // Builds a key from "@TR_", the component, "_CATEGORY_" and the upper-cased converted
            // category, and passes the raw category as the default.
            return LanguageSupport.Instance().TranslateEntryWithDefault("@TR_" + component + "_CATEGORY_" + HumanToAsciiConversion.Translate(s, "").ToUpperInvariant(), s);
        }

        public int CompareTo(object obj)
        {
            // Ordering delegates entirely to the wrapped Object's own CompareTo.
            return Object.CompareTo((obj as ObjectSelectedEventArgs).Object);
        }
    }
}
