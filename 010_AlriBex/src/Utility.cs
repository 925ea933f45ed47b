using System;
using System.IO;
using System.Security.Principal;

namespace AlriBex
{
    public static class Utility
    {
        /// <summary>
        /// Use this to bypass the compiler's "unused " warning
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static object Unused(object o)
        {
            return o;
        }

        /// <summary>
        /// Returns true if the current user is a member of the Administrator.
        /// </summary>
        /// <returns></returns>
        public static bool IsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Returns true if a given directory is accessible and there are no
        /// deeper subdirectories.
        /// </summary>
        private static bool IsAccessible_Rec(DirectoryInfo di, DirectoryInfo child)
        {
            // Walks up to the nearest existing ancestor, then probes it by creating and deleting a
            // child folder; the child passed up is the missing folder just below that ancestor.
            if (!di.Exists)
                return IsAccessible_Rec(di.Parent, di);

            try
            {
                // A root with no existing folder gives a null Parent, which throws on the next
                // call and is reported by the caller's catch as inaccessible.
                Directory.CreateDirectory(child.FullName);
                var testinfo = new DirectoryInfo(child.FullName);
                if (!Directory.Exists(child.FullName))
                {
                    return false;
                }
                // The non-recursive delete removes only the empty probe folder and throws if
                // anything was put inside it.
                Directory.Delete(child.FullName, false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true if you can access that folder.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsAccessible(string path)
        {
            try
            {
                // Picks the first numbered child ("0", "1", ...) that does not exist yet, so the
                // probe never touches an existing folder.
                var child = new DirectoryInfo(Path.Combine(path, "0"));
                int backupi = 0;
                while (child.Exists)
                {
                    backupi++;
                    child = new DirectoryInfo(Path.Combine(path, backupi.ToString()));
                }

                return IsAccessible_Rec(new DirectoryInfo(path), child);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true if we should ignore certain files, that are hidden or 
        /// start with "~" or "._" (the latter is for macintosh compatibility).
        /// </summary>
        public static bool IgnoreFile(FileInfo f)
        {
            // Hidden files, names starting with "~" and names starting with "._" are all skipped.
            if (f.Attributes.HasFlag(FileAttributes.Hidden))
                return true;

            if (f.Name.StartsWith("~"))
                return true;

            if (f.Name.StartsWith("._"))
                return true;

            return false;
        }
    }
}
