/*
 * Holds all translation tables and turns message keys into text for the current language. The
 * tables are nested dictionaries, with the language name as the outer key and "@"-prefixed message
 * keys as the inner key. Init fills them from the Languages folder of each active process code,
 * loading spreadsheet sources first and tab-separated files second, so a later source overwrites
 * an earlier one. Translate expands "@" tokens inside free text, and TranslateEntryWithDefault
 * looks up one whole key. Both then substitute numbered "\1" style arguments. Both lookups index
 * the table of the current language, so a language that has tables must be selected first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Sumo.Logic.SystemCodes;
using static Sumo.Support.DataManipulation.Constants;
using AlriBex.Support;
using ProcessCodeReader;

namespace Sumo.Support.Conversion
{
    internal class LanguageSupportBase
    {
        protected Dictionary<string, Dictionary<string, string>> _dict = new Dictionary<string, Dictionary<string, string>>();
        protected string _language = "";
        protected string _filepath = "";

        /// <summary>
        /// Lower-case language name mapped to its spelling in the header. Only LoadLanguages_TSV
        /// fills it.
        /// </summary>
        protected Dictionary<string, string> _langCap = new Dictionary<string, string>();

        public Dictionary<string, Dictionary<string, string>> Dict { get { return _dict; } }

        public string CurrentLanguage { get { return _language; } }

        /// <summary>
        /// if the text is in quotes and has \t\n \n\t in it - handle them
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        protected string Unquote(string str)
        {
            // Trimmed, with one outer pair of quotes removed and doubled quotes collapsed. For
            // example, "\"Say \"\"hi\"\"\\n\"" becomes Say "hi" followed by a newline, and a
            // literal \t becomes four spaces.
            if (string.IsNullOrEmpty(str)) return "";
            str = str.Trim();
            if (string.IsNullOrEmpty(str)) return "";
            if (str[0] == '"' && str[str.Length - 1] == '"')
            {
                str = str.Substring(1, str.Length - 2);
            }
            str = str.Replace("\"\"", "\"");
            str = str.Replace("\\n", "\n");
            str = str.Replace("\\t", "    ");
            return str;
        }

        /// <summary>
        /// loads the language file and converts the text strings
        /// </summary>
        /// <param name="sr"></param>
        /// <returns></returns>
        protected bool LoadLanguages_TSV(StreamReader sr)
        {
            try
            {
                // The header row gives the key in column 0 and one language per later column. An
                // empty stream makes this line null, and the method then logs and returns false.
                string line = sr.ReadLine();
                string[] langarr = null;
                string[] vals = line.Split('\t');

                for (int i = 1; i < vals.Length; i++)
                {
                    if (!_dict.ContainsKey(vals[i]))
                    {
                        _dict[vals[i]] = new Dictionary<string, string>();
                        _langCap[(vals[i]).ToLowerInvariant()] = vals[i];
                    }
                }

                while ((line = sr.ReadLine()) != null)
                {
                    // Trim also strips tabs, so empty cells at the end of a row vanish. The length
                    // check below treats those cells as empty.
                    line = line.Trim();
                    if (!string.IsNullOrEmpty(line))
                    {
                        langarr = line.Split('\t');
                        for (int i = 1; i < vals.Length; i++)
                        {
                            string val = i < langarr.Length ? langarr[i] : "";
                            val = Unquote(val);
                            if (string.IsNullOrEmpty(val))
                            {
                                try
                                {
                                    // An empty cell in a later language shows the raw
                                    // first-language cell in brackets, so a row "K\tSave\t" gives
                                    // "[Save]" for the second language.
                                    if (i > 1 && langarr.Length > 1)
                                    {
                                        _dict[vals[i]]["@" + langarr[0]] = "[" + langarr[1] + "]";
                                    }
                                    else
                                    {
                                        // In the first language column, the key's tail from its
                                        // last underscore is used with the underscore kept, so
                                        // "MSG_Save" gives "[_Save]".
                                        int indx = langarr[0].LastIndexOf('_');
                                        if (indx >= 0)
                                        {
                                            _dict[vals[i]]["@" + langarr[0]] = "[" + langarr[0].Substring(indx) + "]";
                                        }
                                        else
                                        {
                                            _dict[vals[i]]["@" + langarr[0]] = "[" + langarr[0] + "]";
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    GSE.Logger.LogException(ex);
                                }
                                continue;
                            }
                            _dict[vals[i]]["@" + langarr[0]] = val;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Entries stored before the failure remain in the tables.
                GSE.Logger.LogError("SETUP", ex.Message + "\n" + ex.StackTrace);
                return false;
            }
        }

        public void Init(List<ProcessCodeInfo> processcodes)
        {
            Stopwatch st = new Stopwatch();
            st.Start();

            foreach (ProcessCodeInfo pi in processcodes)
            {
                // Process codes are handled in list order, so a later active code overwrites
                // earlier entries with the same language and key.
                if (pi.Active)
                {
                    string path = Path.Combine(pi.Path, "Languages");

                    if (!SumoFileHandler.DirectoryExists(path))
                    {
                        continue;
                    }
                    DirectoryInfo di = new DirectoryInfo(path);

                    // Spreadsheet sources are read through the process code's source reader, and
                    // only their "Language" code is used.
                    var files = di.GetFiles("*.xlsm");
                    SumoFileHandler.CreateLocalDirectory(Path.Combine(new string[] { GSE.Settings.CacheDirectory }), false);

                    HashSet<string> hs = new HashSet<string>(from f in files where !SumoFileHandler.IgnoreFile(f) select f.FullName);

                    ProcessCode pc = GSE.ProcessCode;

                    foreach (var file in hs)
                    {
                        var sc = pc.GetSourceCode(file);
                        var codefile = sc.GetCode("Language");

                        foreach (var code in codefile)
                        {
                            // The key comes from the Symbol property, or from the English text
                            // when Symbol is empty. A row with neither is skipped.
                            string symb = "@" + DConv.ToSafeString(code.GetProperty("Symbol"), "");
                            if (symb == "@")
                            {
                                symb = "@" + DConv.ToSafeString(code.GetProperty("English"), "");
                            }
                            if (symb == "@")
                            {
                                continue;
                            }

                            foreach (string langKey in code.PropertyNames)
                            {
                                // Properties starting with "$" and the Symbol column are not
                                // languages, and every other property name becomes a language
                                // table.
                                if (langKey.StartsWith("$") || langKey == "Symbol") continue;

                                if (!_dict.ContainsKey(langKey))
                                {
                                    _dict[langKey] = new Dictionary<string, string>();
                                }
                                string val = code.GetProperty(langKey);
                                val = DConv.ToSafeString(val, "").Replace("\\n", "\n").Replace("\\t", "    ");

                                // The English fallback only works if English was stored for this
                                // key earlier, either by an earlier row or file or by an earlier
                                // property of this row. Otherwise the key itself is shown.
                                if (string.IsNullOrWhiteSpace(val))
                                {
                                    //let populate the english text to make it easier for other languages
                                    if (_dict.ContainsKey("English") && _dict["English"].ContainsKey(symb))
                                    {
                                        _dict[langKey][symb] = _dict["English"][symb];
                                    }
                                    else
                                    {
                                        _dict[langKey][symb] = symb;
                                    }
                                }
                                else
                                {
                                    _dict[langKey][symb] = val;
                                }
                            }
                        }
                    }

                    //after first process code of languages
                    files = di.GetFiles("*.tsv");

                    // Tab-separated files are read after the spreadsheets of the same folder, so
                    // their values replace spreadsheet values for equal keys.
                    hs = new HashSet<string>(from f in files where !SumoFileHandler.IgnoreFile(f) select f.FullName);

                    foreach (var langfile in hs)
                    {
                        using (StreamReader sr = new StreamReader(langfile))
                        {
                            char[] espl = "\t".ToCharArray();
                            // The first line is skipped and the second line is the header. A file
                            // with fewer than two lines is ignored.
                            string line = sr.ReadLine();
                            line = sr.ReadLine();
                            if (line == null) continue;
                            string[] langarr = line.Split(espl);

                            for (int i = 1; i < langarr.Length; i++)
                            {
                                if (!_dict.ContainsKey(langarr[i]))
                                {
                                    _dict[langarr[i]] = new Dictionary<string, string>();
                                }
                            }

                            while ((line = sr.ReadLine()) != null)
                            {
                                if (!string.IsNullOrEmpty(line))
                                {
                                    string[] vals = line.Split(espl);
                                    for (int i = 1; i < langarr.Length && i < vals.Length; i++)
                                    {
                                        // Unlike LoadLanguages_TSV, values here are not unquoted,
                                        // and only "\n" is converted.
                                        _dict[langarr[i]]["@" + vals[0]] = vals[i].Replace("\\n", "\n");
                                    }
                                }
                            }
                        }
                    }
                }
            }

            GSE.Logger.LogInfo("SETUP", string.Format("Loaded languages in {0}ms", st.ElapsedMilliseconds));
        }

        /// <summary>
        /// Returns one entry per language in the dictionary's key order, with the default used
        /// where a language lacks the key.
        /// </summary>
        public List<string> GetLangLine(string key, string def)
        {
            List<string> lang = new List<string>();
            foreach (var l in _dict.Keys)
            {
                if (_dict[l].ContainsKey(key))
                {
                    lang.Add(_dict[l][key]);
                }
                else
                {
                    lang.Add(def);
                }
            }
            return lang;
        }

        public Event LanguageChanged = new Event(true);

        virtual public void ChangeLanguage(string lang)
        {
            _language = lang;
            LanguageChanged.Invoke(this, EventArgs.Empty);
        }

        public IEnumerable<string> GetLanguages()
        {
            try
            {
                // Returns the live key collection, so languages loaded later appear in it.
                return _dict.Keys;
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        public string TranslateEntryWithDefault(string msg, string defaultValue, params string[] args)
        {
            string retMsg = defaultValue;

            // Callers may pass keys with or without the "@", and both map to the same entry.
            if (!msg.StartsWith("@"))
            {
                msg = "@" + msg;
            }

            // Throws KeyNotFoundException if no table exists for the current language, for example
            // before any language is chosen.
            if (_dict[_language].ContainsKey(msg))
            {
                retMsg = _dict[_language][msg];
            }
            if (args != null)
            {
                // Arguments are replaced from the last to the first, so "\10" is filled before
                // "\1" could consume its first two characters.
                for (int i = args.Length - 1; i >= 0; i--)
                {
                    retMsg = retMsg.Replace(@"\" + (i + 1), args[i]);
                }
            }
            // Runs after argument substitution, so an escaped backslash in the text ends up as a
            // single one.
            retMsg = retMsg.Replace(@"\\", @"\");
            return retMsg;
        }

        protected static Regex _DictReg = new Regex(@"\@[A-Za-z_0-9]+", RegexOptions.Compiled);

        public string Translate(string msg, params string[] args)
        {
            // With no language chosen, the message comes back untranslated with the arguments
            // appended, separated by spaces, and "\1" placeholders are not filled.
            if (_language == "")
            {
                string s = msg;
                foreach (string arg in args)
                {
                    s += " " + arg;
                }
                return s;    // fix for the moment.
            }

            //translate text
            string retMsg = msg;
            Match m;
            int start = 0;
            do
            {
                // After a replacement, the search resumes at the same start, so tokens inside the
                // inserted text are expanded as well.
                m = _DictReg.Match(retMsg, start);
                if (m.Success)
                {
                    if (_dict[_language].ContainsKey(m.Value))
                    {
                        retMsg = retMsg.Substring(0, m.Index) + _dict[_language][m.Value] +
                            retMsg.Substring(m.Index + m.Length);
                    }
                    else
                    {
                        // Unknown tokens are left in place, and the search moves past them.
                        start = m.Index + m.Length;
                    }
                }
            } while (m.Success);

            //stupid platform to hack
            retMsg = retMsg.Replace("SUMO", "CALSATIA");

            if (args != null)
            {
                for (int i = args.Length - 1; i >= 0; i--)
                {
                    retMsg = retMsg.Replace(@"\" + (i + 1), args[i]);
                }
            }
            retMsg = retMsg.Replace(@"\\", @"\");

            return retMsg;
        }

        public string TranslateExpanded(string original, string result)
        {
            try
            {
                // An empty template falls back to looking up the expanded text as a whole key.
                if (string.IsNullOrEmpty(original))
                {
                    return TranslateEntryWithDefault(result, result);
                }
                string retmsg = TranslateEntryWithDefault(original, original);

                List<KeyValuePair<string, string>> trans_temporal = new List<KeyValuePair<string, string>>();
                List<Match> matches = new List<Match>();
                // Placeholders come from the replacer pattern applied to the untranslated
                // template.
                foreach (Match m in DataManipulation.Constants.CALLEMEX.LanguageReplacer.Matches(original))
                {
                    matches.Add(m);
                }
                if (matches.Count == 0)
                {
                    return retmsg;
                }
                //write into key instead of value

                int currentlyfound = matches[0].Index;
                // Each placeholder's value is cut from the result, using the literal text up to
                // the next placeholder as an end marker. The search assumes the text before the
                // first placeholder has the same length in both strings.
                for (int i = 0; i < matches.Count; i++)
                {
                    string pat = i < matches.Count - 1 ? original.Substring(matches[i].Index + matches[i].Length, matches[i + 1].Index - matches[i].Index - matches[i].Length) : original.Substring(matches[i].Index + matches[i].Length);
                    // If the template is "Copy X of Y", the replacer matches X and Y, and the
                    // result is "Copy A of B", then " of " ends X's value "A". The empty tail
                    // makes Y take the rest, "B".
                    int middle = string.IsNullOrEmpty(pat) ? result.Length : result.IndexOf(pat, currentlyfound);

                    trans_temporal.Add(new KeyValuePair<string, string>(matches[i].Value, result.Substring(currentlyfound, middle - currentlyfound)));
                    currentlyfound = middle + pat.Length;
                }

                foreach (KeyValuePair<string, string> k in trans_temporal)
                {
                    // The captured values are translated and put into the translated template.
                    // Replace hits every occurrence of the placeholder text.
                    retmsg = retmsg.Replace(k.Key, TranslateEntryWithDefault(k.Value, k.Value));
                }
                return retmsg;
            }
            catch (Exception ex)
            {
                // A literal that cannot be found in the result makes IndexOf return -1 and
                // Substring throw. The method then logs and returns "".
                GSE.Logger.LogError("GUI_OPERATION", "error with translation: '" + original + "' '" + result + "'");
                GSE.Logger.LogException(ex);
                return "";
            }
        }
    }
}
