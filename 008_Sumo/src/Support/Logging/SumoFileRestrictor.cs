/*
 * Reads a tab-separated install list and keeps its process code entries in a map from path to
 * second column. For each listed directory or file that is missing, or whose MD5 differs from the
 * listed hash, it collects a translated error message. Those checks are skipped when the
 * IKnowWhatIAmDoing setting is true, but the entries are still stored. ReadonlyLocation separately
 * treats any path under the install folder as read-only, except during test runs.
 */
using System;
using System.Collections.Generic;
using Sumo.Support.DataManipulation;
using AlriBex.Support;

namespace Sumo.Support.Logging
{
    public static class SumoFileRestrictor
    {
        /// <summary>
        /// Maps a listed path to its second column, which is either "dir" or an expected MD5 hash.
        /// </summary>
        static CaselessDictionary<string> _data = new CaselessDictionary<string>();
        /// <summary>
        /// Only added to here and never cleared, so a second Init appends to the messages of the
        /// first.
        /// </summary>
        public static List<string> Errors = new List<string>();
        public static void Init(string installData)
        {
            // A missing install list leaves _data and Errors untouched and reports nothing.
            if (SumoFileHandler.Exists(installData))
            {
                bool iknwowwhatiamdoing = GSE.Settings.INI.GetBoolean("IKnowWhatIAmDoing", false);
                if (iknwowwhatiamdoing)
                    GSE.Logger.LogInfo("SETUP", "IKnowWhatIAmDoing = true");

                using (System.IO.StreamReader sr = new System.IO.StreamReader(installData))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // The paths keep their case for the file checks; the section name, "dir"
                        // and the hashes are compared in lower case.
                        var parts = line.Split('\t');
                        // Only lines whose first column contains "process code", in any case, are
                        // kept; that same column is the path that is checked and stored.
                        if (parts[0].ToLowerInvariant().Contains("process code"))
                        {
                            if (!iknwowwhatiamdoing)
                            {
                                // A second column of "dir", in any case, marks a directory that
                                // only has to exist; any other value is taken as the file's
                                // expected MD5, compared without regard to case.
                                if (parts[1].ToLowerInvariant() == "dir")
                                {
                                    if (!System.IO.Directory.Exists(parts[0]))
                                        Errors.Add(Conversion.LanguageSupport.Instance().Translate("@ERROR_INIT_DIRECTORYMISSING", parts[0]));
                                }
                                else
                                {
                                    if (!System.IO.File.Exists(parts[0]))
                                        Errors.Add(Conversion.LanguageSupport.Instance().Translate("@ERROR_INIT_FILEMISSING", parts[0]));
                                    else if (Conversion.DConv.MD5ofFile(parts[0]).ToLowerInvariant() != parts[1].ToLowerInvariant())
                                        Errors.Add(Conversion.LanguageSupport.Instance().Translate("@ERROR_INIT_FILECHANGED", parts[0]));
                                }
                            }
                            // Stored whether or not a check failed; a repeated path overwrites its
                            // earlier value.
                            _data[parts[0]] = parts[1];
                        }
                    }
                }
            }
        }

        public static bool ReadonlyLocation(string path)
        {
            // Runs flagged by TriggerTest never treat a location as read-only.
            if (GSE.CommandLineArguments.TriggerTest)
                return false;//for unittest

            // Both sides are lower-cased and use forward slashes before the prefix test, so
            // C:\Prog\Sumo\x.txt becomes c:/prog/sumo/x.txt and matches an install path of
            // C:\Prog\Sumo.
            path = path.ToLowerInvariant().Replace('\\', '/');
            string installPath = GSE.Settings.InstallPath.ToLowerInvariant().Replace('\\', '/');
            if (path.StartsWith(installPath))
                return true;

            return false;
        }
    }
}
