/*
 * Static file-system helpers that mostly pass straight through to System.IO. They add clearing of
 * read-only attributes, optional logging of directory-creation errors, and stable renaming of
 * invalid file names. Init must be called with a logger before errors can be logged. The name map
 * built by SanitizeFileName is static state shared by all callers for the life of the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using SumoConstants;

namespace AlriBex.Support
{
    public static class SumoFileHandler
    {
        /// <summary>
        /// Stays null until Init is called; CreateLocalDirectory logs through it only when it is
        /// set.
        /// </summary>
        private static SumoLogger _logger = null;
        /// <summary>
        /// Maps each sanitized name to the original names that produced it. An original's position
        /// in the list becomes its numeric suffix.
        /// </summary>
        private static Dictionary<string, List<string>> _sanitizedFileNames = new Dictionary<string, List<string>>();
        
        public static void Init(SumoLogger logger)
        {
            _logger = logger;
        }

        public static void Delete(string path)
        {
            File.Delete(path);
        }

        public static void DeleteIfExists(string path)
        {
            if (Exists(path))
            {
                Delete(path);
            }
        }

        public static bool Exists(string path)
        {
            return File.Exists(path);
        }
        
        public static bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public static void Copy(string src, string dest, bool overwrite = true)
        {
            File.Copy(src, dest, overwrite);
            FileInfo finfo = new FileInfo(dest);
            // Setting the attributes to Normal clears read-only and other flags copied from the
            // source, so the copy can later be overwritten or deleted.
            finfo.Attributes = FileAttributes.Normal;
        }

        public static FileStream Open(string filename, FileMode filemode, FileAccess fileaccess, FileShare fileshare)
        {
            return File.Open(filename, filemode, fileaccess, fileshare);
        }

        public static void Move(string src, string dest)
        {
            File.Move(src, dest);
        }

        public static void CreateLocalDirectory(string directory, bool throwException = false)
        {
            try
            {
                if (!DirectoryExists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                DirectoryInfo info = new DirectoryInfo(directory);
                // The directory's read-only flag is cleared even when the directory already
                // existed.
                info.Attributes &= ~FileAttributes.ReadOnly;
            }
            catch (Exception e)
            {
                _logger?.LogException(e);

                // The bare throw rethrows the original exception with its stack intact, after it
                // has been logged. Otherwise the failure is only logged.
                if (throwException)
                    throw;
            }
        }

        public static void DeleteDirectory(string directory, bool recursive)
        {
            Directory.Delete(directory, recursive);
        }

        public static bool IgnoreFile(FileInfo f)
        {
            // Hidden files and names starting with "~" or "._" are skipped.
            if ((f.Attributes).HasFlag(FileAttributes.Hidden))
                return true;
            if (f.Name.StartsWith("~"))
                return true;
            if (f.Name.StartsWith("._"))
                return true;

            return false;
        }

        public static string SanitizeFileName(string filename)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();

            //Sanitize the file and get all invalid charters
            char[] chars = filename.ToCharArray();
            bool isValid = true;
            for (int i = 0; i < chars.Length; i++)
            {
                // ';' is replaced as well as the platform's invalid file-name characters.
                if (invalidChars.Contains(chars[i]) || chars[i] == ';')
                {
                    chars[i] = '_';
                    isValid = false;
                }
            }

            // A name with nothing to replace comes back unchanged and gets no numeric suffix.
            if(isValid)
                return filename;

            // Distinct originals that sanitize alike get distinct suffixes: "a;b" gives "a_b0",
            // then "a/b" gives "a_b1", and "a;b" again gives "a_b0".
            string sanitizedFileName = new string(chars);
            if (!_sanitizedFileNames.ContainsKey(sanitizedFileName))
            {
                _sanitizedFileNames.Add(sanitizedFileName , new List<string>());
                _sanitizedFileNames[sanitizedFileName].Add(filename);
                return sanitizedFileName + "0";
            }
            else
            {
                // A name seen before reuses its earlier index, so repeated calls are stable within
                // a process.
                int idx = _sanitizedFileNames[sanitizedFileName].IndexOf(filename);
                if (idx >= 0)
                {
                    return sanitizedFileName + idx.ToString();
                }
                else
                {
                    idx = _sanitizedFileNames[sanitizedFileName].Count;
                    _sanitizedFileNames[sanitizedFileName].Add(filename);
                    return sanitizedFileName + idx.ToString();
                }
            }
        }
    }
}
