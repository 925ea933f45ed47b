/*
 * Names, finds, deletes and renames a project's auto-save files in the directory given by the
 * AutoSave_Directory setting. A new instance takes the current time and the AutoSave_Type setting
 * to build a path of the form name.date.extension. RestoreInfosFromDirectory reverses this,
 * reading matching file names back into instances. Delete and Rename return false instead of
 * throwing when SumoFileHandler fails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlriBex.Support;
using Sumo.Logic.Projects;
using System.IO;

namespace Sumo.Support.DataManipulation
{
    class AutoSaveInfo
    {
        public string FileName { get; private set; }
        public string Name { get; private set; }
        public string DateString { get; private set; }
        public string Extension { get; private set; }
        public SaveType SaveType { get; private set; }
        public DateTime TimeStamp { get; private set; }

        public AutoSaveInfo(string name)
        {
            Name = name;
            SaveType = SaveType.Normal;
            Extension = "sumo";
            // Any AutoSave_Type other than debug, email or forsupport, including an absent one,
            // keeps SaveType.Normal and the sumo extension.
            switch (GSE.Settings.INI.GetString("AutoSave_Type", ""))
            {
                case "debug": SaveType = SaveType.Debug; Extension = "dmizu"; break;
                case "email": SaveType = SaveType.Email; Extension = "mmizu"; break;
                case "forsupport": SaveType = SaveType.ForSupport; Extension = "ccmizu"; break;
            }

            var now = DateTime.Now;
            // Each part after the year is padded to two digits, so hour 9, minute 5 and second 3
            // become 09_05_03.
            DateString = string.Format("{0}_{1}_{2}_{3}_{4}_{5}", now.Year, now.Month.ToString("D2"), now.Day.ToString("D2"), now.Hour.ToString("D2"), now.Minute.ToString("D2"), now.Second.ToString("D2"));
            TimeStamp = now;
            FileName = Path.Combine(GSE.Settings.INI.GetString("AutoSave_Directory", ""), string.Format("{0}.{1}.{2}", Name, DateString, Extension));
        }

        public static List<AutoSaveInfo> RestoreInfosFromDirectory(string projectname)
        {
            var infos = new List<AutoSaveInfo>();
            try
            {
                var autodir = GSE.Settings.INI.GetString("AutoSave_Directory", "");
                SumoFileHandler.CreateLocalDirectory(autodir, false);
                DirectoryInfo di = new DirectoryInfo(autodir);
                var extensions = new Dictionary<string, SaveType>();
                extensions["mmizu"] = SaveType.Email;
                extensions["dmizu"] = SaveType.Debug;
                extensions["ccmizu"] = SaveType.ForSupport;
                foreach (var fi in di.GetFiles(projectname + ".*"))
                {
                    // Skips the project name and the dot after it.
                    string postpart = fi.Name.Substring(projectname.Length + 1);
                    if (string.IsNullOrWhiteSpace(postpart))
                        continue;

                    string[] splitpost = postpart.Split('.');
                    // Only a remainder with exactly one dot, the date part and the extension, is
                    // accepted; further suffixes are ignored.
                    if (splitpost.Length != 2)
                        continue;

                    // The constructor's path, date and type are replaced below by those of the
                    // file, and TimeStamp comes from the last write time rather than the date
                    // string.
                    var item = new AutoSaveInfo(projectname);
                    item.FileName = fi.FullName;
                    item.DateString = splitpost[0];
                    item.Extension = splitpost[1];
                    // Unknown extensions, sumo included, map to Normal.
                    item.SaveType = extensions.ContainsKey(item.Extension) ? extensions[item.Extension] : SaveType.Normal;
                    item.TimeStamp = fi.LastWriteTime;
                    infos.Add(item);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and the files gathered before the failure are still
                // returned.
                GSE.Logger.LogException(ex);
            }
            return infos;
        }

        public bool Delete()
        {
            try
            {
                SumoFileHandler.Delete(FileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Rename(string name)
        {
            var old = FileName;
            Name = name;
            // The new path keeps DateString and Extension and is built in the configured
            // directory, not in the old file's directory.
            FileName = Path.Combine(GSE.Settings.INI.GetString("AutoSave_Directory", ""), string.Format("{0}.{1}.{2}", Name, DateString, Extension));
            try
            {
                SumoFileHandler.Move(old, FileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
