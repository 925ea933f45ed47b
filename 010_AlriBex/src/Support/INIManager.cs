/*
 * Holds settings as key/value strings and reads and writes them in a 'key = value # comment' text
 * format. Values and Comments are separate dictionaries keyed by the same names, and only keys
 * present in Values are written. The typed getters read Values and fall back to a default when the
 * key is absent. Loading merges into the existing dictionaries instead of replacing them, so
 * defaults added beforehand remain unless the file overrides them.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AlriBex.Support
{
    public class INIManager
    {
        /// <summary>
        /// Set at the start of LoadINI even when the file does not exist, so it holds the last path
        /// attempted.
        /// </summary>
        public string LastLoadedFile { get; set; }

        /// <summary>
        /// This is what the INI is.
        /// </summary>
        public Dictionary<string, string> Values { get; private set; }

        /// <summary>
        /// This is what the INI written into files. It contains the comments.
        /// </summary>
        public Dictionary<string, string> Comments { get; private set; }

        public INIManager()
        {
            Values = new Dictionary<string, string>();
            Comments = new Dictionary<string, string>();
        }

        public string GetString(string key, string defaultValue = "")
        {
            // Unlike the other getters, this one stores the default under a missing key, so a
            // later SaveINI writes that key out.
            if (!Values.ContainsKey(key))
            {
                Values[key] = defaultValue;
                return defaultValue;
            }
            else
                return Values[key];
        }

        public bool GetBoolean(string key, bool defaultValue = false)
        {
            if (!Values.ContainsKey(key))
                return defaultValue;

            return SumoConverter.ToBool(Values[key]);
        }

        public float GetFloat(string key, float defaultValue = 0.0f)
        {
            if (!Values.ContainsKey(key))
                return defaultValue;

            var result = SumoConverter.ToDouble(Values[key]);
            // NaN is passed through as is. Any other double is narrowed to float, which rounds the
            // value and turns magnitudes beyond the float range into infinity.
            if (double.IsNaN(result))
                return float.NaN;
            else
                return (float)result;
        }

        public double GetDouble(string key, double defaultValue = 0.0)
        {
            if (!Values.ContainsKey(key))
                return defaultValue;

            return SumoConverter.ToDouble(Values[key]);
        }

        public int GetInteger(string key, int defaultValue = 0)
        {
            if (!Values.ContainsKey(key))
                return defaultValue;

            int result;

            // Any conversion failure, such as non-numeric text or a number outside the int range,
            // yields the default instead of throwing.
            try
            {
                result = Convert.ToInt32(Values[key]);
            }
            catch (Exception)
            {
                result = defaultValue;
            }

            return result;
        }

        public long GetLong(string key, long defaultValue = 0)
        {
            if (!Values.ContainsKey(key))
                return defaultValue;

            long result;

            // Same fallback as GetInteger, but for the long range.
            try
            {
                result = Convert.ToInt64(Values[key]);
            } 
            catch (Exception)
            {
                result = defaultValue;
            }

            return result;
        }

        public void LoadINI(string filename)
        {
            LastLoadedFile = filename;

            if (!File.Exists(filename))
                return;

            StreamReader sr = null;
            try
            {
                sr = new StreamReader(filename);
                string line;

                while ((line = sr.ReadLine()) != null)
                {
                    // Only lines with exactly one '=' are used. Lines with no '=', or with a
                    // second '=' anywhere (even inside a comment), are skipped without notice.
                    string[] parts = line.Split('=');

                    if (parts.Length == 2)
                    {
                        parts[0] = parts[0].Trim();
                        parts[1] = parts[1].Trim();

                        // Text after the first '#' in the value becomes the comment. For example,
                        // 'Size = 10 # px' gives the value '10' and the comment 'px'.
                        int idx = parts[1].IndexOf('#');
                        if (idx >= 0)
                        {
                            Values[parts[0]] = parts[1].Substring(0, idx).Trim();
                            Comments[parts[0]] = parts[1].Substring(idx + 1).Trim();
                        }
                        else
                            Values[parts[0]] = parts[1];
                    }
                }

                sr.Close();
            }
            catch (Exception)
            {
                // Any read failure is swallowed, and the entries read before it stay in Values.
                if (sr != null)
                    sr.Close();
            }
        }

        public void SaveINI(string filename)
        {
            // Backslashes are turned into slashes only to find the last separator. When there is
            // no separator, or it is at index 0, no directory is created.
            int lastSeparator = filename.Replace("\\", "/").LastIndexOf('/');
            if (lastSeparator > 0)
                Directory.CreateDirectory(filename.Substring(0, lastSeparator));

            StreamWriter sw = new StreamWriter(filename);

            // The longest key and the longest value set the padding, so the '=' and '#' columns
            // line up. With the keys 'A' and 'Size', 'A' gets three extra spaces before ' = '.
            int maxvalue = 0;
            int maxkey = 0;
            foreach (var k in Values.Keys)
            {
                if (k.Length > maxkey)
                    maxkey = k.Length;

                if (Values[k].Length > maxvalue)
                    maxvalue = Values[k].Length;
            }

            foreach (var item in Values.Keys)
            {
                // Only keys that have a comment get their value padded before ' # '. Comments
                // whose key is missing from Values are never written.
                if (Comments.ContainsKey(item))
                {
                    sw.Write(item);
                    for (int i = 0; i < maxkey - item.Length; i++)
                        sw.Write(" ");

                    sw.Write(" = " + Values[item]);
                    for (int i = 0; i < maxvalue - Values[item].Length; i++)
                        sw.Write(" ");

                    sw.WriteLine(" # " + Comments[item]);
                }
                else
                {
                    sw.Write(item);
                    for (int i = 0; i < maxkey - item.Length; i++)
                        sw.Write(" ");
                    sw.WriteLine(" = " + Values[item]);
                }
            }

            sw.Close();
        }

        /// <summary>
        /// Overwrites any existing value and comment for the key. MixedSettingsMgr uses it to seed
        /// defaults before reading files.
        /// </summary>
        public void AddCommentedValue(string key, string value, string comment)
        {
            Values[key] = value;
            Comments[key] = comment;
        }
    }
}
