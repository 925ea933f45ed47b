/*
 * Wraps file and directory operations from System.IO in one static class and adds a few rules.
 * Copies lose their attributes, created directories are made writable, images load without keeping
 * the file open, and names with invalid characters map to indexed replacements. SanitizeFileName
 * keeps a process-wide table, so the same input name maps to the same output for the life of the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Sumo.Support.Initialization;

namespace Sumo.Support.Logging
{
	internal static class SumoFileHandler
	{
		public static void Delete (string path)
		{
			File.Delete (path);
		}

		public static void DeleteIfExists (string path)
		{
			if (Exists (path))
				Delete (path);
		}

		public static bool Exists (string path)
		{
			return File.Exists (path);
		}

		public static bool DirectoryExists (string path)
		{
			return Directory.Exists (path);
		}

		public static void Copy (string src, string dest, bool overwrite = true)
		{
			File.Copy (src, dest, overwrite);
			var fi = new FileInfo (dest);
			// Setting Normal clears read-only and any other attributes the copy may have taken
			// from the source.
			fi.Attributes = System.IO.FileAttributes.Normal;
		}

		public static FileStream Open (string filename, FileMode filemode, FileAccess fileaccess, FileShare fileshare)
		{
			return File.Open (filename, filemode, fileaccess, fileshare);
		}

		public static void Move (string src, string dest)
		{
			File.Move (src, dest);
		}

		public static void CreateLocalDirectory (string directory, bool throwException = false)
		{
			try
			{
				if (!DirectoryExists (directory))
					Directory.CreateDirectory (directory);

				var dirInfo = new DirectoryInfo (directory);
				dirInfo.Attributes = dirInfo.Attributes & ~System.IO.FileAttributes.ReadOnly;
			}
			catch (Exception)
			{
				// Failures are swallowed unless throwException is true, so by default a caller
				// cannot tell whether the call succeeded.
				if (throwException)
					throw;
			}
		}

		public static void DeleteDirectory (string directory, bool recursive)
		{
			Directory.Delete (directory, recursive);
		}

		public static Image ImageFromFile (string path)
		{
			using (FileStream fs = new FileStream (path, FileMode.Open, FileAccess.Read)) {
				// Image.FromStream needs its stream to stay open for as long as the image lives,
				// so the file is copied into a MemoryStream that is not disposed, and the file
				// handle is released on return.
				var ms = new MemoryStream ();
				fs.CopyTo (ms);
				ms.Position = 0;
				return Image.FromStream (ms);
			}
		}

		public static bool IgnoreFile (FileInfo f)
		{
			// Ignore Hidden files
			if (f.Attributes.HasFlag (FileAttributes.Hidden))
				return true;

			// Ignore files starting with ~
			if (f.Name.StartsWith ("~"))
				return true;

			// Ignore OSX weirdness
			if (f.Name.StartsWith ("._"))
				return true;

			return false;
		}

		public static bool ReadonlyLocation (MixedSettingsMgr settings, string path)
		{
			// Case-insensitive prefix test after backslashes become slashes, so "C:\App\x" counts
			// as lying under "c:/app".
			path = path.ToLowerInvariant ().Replace ('\\', '/');
			string instpath = settings.InstallPath.ToLowerInvariant ().Replace ('\\', '/');

			if (path.StartsWith (instpath)) {
				return true;
			}

			return false;
		}

		static Dictionary <string, List <string>> _sanitizedFileNames = new Dictionary <string, List <string>> ();

		/// <summary>
		/// Sanitize filenames which contain characters that are invalid
		/// in file names by replacing them with '_' and appending an index.
		/// This is done systematically to yield reproducible filenames
		/// which have been renamed.
		/// 
		/// Alternative: starting filename with \\?\,
		/// see http://msdn.microsoft.com/en-us/library/aa365247%28v=VS.85%29.aspx#maxpath
		/// 
		/// </summary>
		public static string SanitizeFileName (string filename)
		{
			var invalids = Path.GetInvalidFileNameChars ();
			var ch = filename.ToCharArray ();
			// This stays true only when no invalid character is found, and then the name is
			// returned unchanged.
			bool needschange = true;
			for (int i = 0; i < ch.Length; i++) {
				if (invalids.Contains (ch [i])) {
					ch [i] = '_';
					needschange = false;
				}
			}
			if (needschange)
				return filename;
			
			var newfilename = new string (ch);

			// Each distinct original that sanitizes to the same name gets its own index, in the
			// order first seen; on Windows "a:b" gives "a_b0", then "a*b" gives "a_b1", and "a:b"
			// again gives "a_b0".
			if (!_sanitizedFileNames.ContainsKey (newfilename)) {
				_sanitizedFileNames.Add (newfilename, new List <string> ());
				_sanitizedFileNames [newfilename].Add (filename);
				return newfilename + "0";

			} else {
				var index = _sanitizedFileNames [newfilename].IndexOf (filename);
				if (index >= 0)
					return newfilename + index.ToString ();
				
				index = _sanitizedFileNames [newfilename].Count;
				_sanitizedFileNames [newfilename].Add (filename);
				return newfilename + index.ToString ();
			}
		}
	}
}
