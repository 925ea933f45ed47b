/*
 * Null-tolerant string helpers, a filter that skips stray files by name prefix, and an MD5 hash of
 * a file's contents written as lowercase hex.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace ModelChecker
{
    static class SafeStuff
    {
        public static string ToSafeString(this object o, string fallback="")
        {
            if(o==null)
            {
                return fallback;
            }

            return o.ToString();
        }

        /// <summary>
        /// Null, empty and whitespace-only input all give an empty string.
        /// </summary>
        public static string SafeTrim(this string o)
        {
            if (string.IsNullOrWhiteSpace(o))
            {
                return "";
            }

            return o.Trim();
        }

        public static bool IgnoreFile(FileInfo f)
        {
            var name = f.Name;

            //temp files
            if (name.StartsWith("~"))
            {
                return true;
            }

            //osx relics
            if (name.StartsWith("._"))
            {
                return true;
            }

            return false;
        }


        public static string MD5ofFile(string filename)
        {
            try
            {
                using (var md5 = MD5.Create())
                {
                    // Opening with FileShare.ReadWrite lets the file be read and hashed even while
                    // another process holds it open for writing.
                    using (var stream = System.IO.File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                    {
                        var hash = md5.ComputeHash(stream);
                        return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                    }
                }
            }
            catch(Exception e)
            {
                // On any failure the exception message is returned in place of the hash, so the
                // result is not always 32 hex characters.
                return e.Message;
            }

        }
    }
}
