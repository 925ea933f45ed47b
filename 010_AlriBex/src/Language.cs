using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace AlriBex
{
    /// <summary>
    /// A static class used on the TOOL side that's responsible for loading language tables, and retrieving entries based on 'current language'.
    /// Also contains helper methods that allow translations to contain numbered arguments.
    /// These functions can be used on both the tool and the executable components.
    /// </summary>
    public static class Language
    {
        /// <summary>
        /// Empty when Init has not run or CurrentIndex is outside Langs, so lookups then fall
        /// through to the first language or the key itself.
        /// </summary>
        public static string CurrentLanguage
        {
            get 
            {
                if (Langs == null || CurrentIndex < 0 || CurrentIndex >= Langs.Length)
                {
                    return "";
                }
                else
                {
                    return Langs[CurrentIndex];
                }
            }
        }

        public static int CurrentIndex { get; set;}

        public static string[] Langs { get; private set; }

        /// <summary>
        /// The first tab-separated line is the header: column 0 holds keys and each later column
        /// names a language. Each following line is a key followed by one translation per language.
        /// </summary>
        public static void Init(char[] lang)
        {
            try
            {
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(lang)))
                using(var sr = new StreamReader(ms))
                {
                    char[] seperators = "\t".ToCharArray();
                    string line = sr.ReadLine();
                    Langs = line.Split(seperators);
                    // Column 0 is the key column, so dictionaries are created only from index 1
                    // on.
                    for (int i = 1; i < Langs.Length; i++)
                    {
                        _dict[Langs[i]] = new Dictionary<string, string>();
                    }

                    CurrentIndex = 1;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (!string.IsNullOrEmpty(line))
                        {
                            string[] entries = line.Split(seperators);
                            // Short rows fill only the languages they reach; the missing languages
                            // keep no entry for that key.
                            for (int i = 1; i < Langs.Length && i < entries.Length; i++)
                            {
                                // A literal backslash-n in the table becomes a real newline. A
                                // repeated key overwrites the earlier row.
                                _dict[Langs[i]][entries[0]] = entries[i].Replace("\\n", "\n");
                            }
                        }
                    }

                    //the default language is the first one, but if we can find a language that matches the current culture
                    //then use that instead
                    string iso = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                    // Every language column must define CULTUREINFO, or the lookup throws
                    // KeyNotFoundException. The first column whose value matches the two-letter
                    // culture code wins.
                    for (int i = 1; i < Langs.Length; i++)
                    {
                        if (_dict[Langs[i]]["CULTUREINFO"] == iso)
                        {
                            CurrentIndex = i;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.Unused(ex);
                throw;
            }
        }

        /// <summary>
        /// Makes the named language column current; an unknown name leaves the current one.
        /// </summary>
        public static void SetLanguage(string lang)
        {
            int index = Langs == null ? -1 : Array.IndexOf(Langs, lang);
            if (index > 0)
                CurrentIndex = index;
        }

        public static List<string> GetLanguages()
        {
            return _dict.Keys.ToList<string>();
        }

        public static string Entry(string target, params string[] args)
        {
            return EntryInLanguage(CurrentLanguage, target, args);
        }

        public static string EntryInLanguage(string lang, string target, params string[] args)
        {
            string entry = Entry2(lang, target);
            if (args != null)
            {
                // Runs from the highest number down so that \1 does not consume the start of \12.
                // For example, with 12 arguments, \12 is replaced before \1.
                for (int i = args.Length - 1; i >= 0; i--)
                {
                    entry = entry.Replace(@"\" + (i + 1), args[i]);
                }
            }
            // A doubled backslash becomes a single one only after substitution, so text such as
            // \\1 is still read as \ followed by \1.
            entry = entry.Replace(@"\\", @"\");
            return entry;
        }

        private static string Entry2(string lang, string target)
        {
            if (_dict.ContainsKey(lang) && _dict[lang].ContainsKey(target))
            {
                return _dict[lang][target];
            }
            else if (Langs != null && Langs.Length > 0 && _dict[Langs[1]].ContainsKey(target))
            {
                return _dict[Langs[1]][target];
            }
            // With no translation anywhere, the key itself is returned.
            return target;
        }

        private static Dictionary<string, Dictionary<string, string>> _dict = new Dictionary<string, Dictionary<string, string>>();

    }
}
