/*
 * Holds key=value settings as a dictionary, with an optional comment per key in Comments, and
 * reads and writes them in a simple ini text form. On the shared Instance, defaults can be added
 * with AddCommentedValue before LoadINI, so file entries overwrite them and keys absent from the
 * file keep their defaults. The typed getters return 0 for a missing key instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sumo.Support.Conversion;

namespace Sumo.Support.Initialization
{
	internal class INIManager : Dictionary<string, string>
	{
		#region Public Properties 

		public Dictionary<string,string> Comments { get; private set; }
		public string LastLoadedFile { get; set; }

		#endregion Public Properties

		public INIManager ()
		{
			Comments = new Dictionary<string, string> ();
		}

		#region Value Retrieval

		public string Value (string key)
		{
			if (ContainsKey (key))
				return this [key];
			// Reading a missing key stores it as empty, so a later SaveINI writes that key out.
			this [key] = "";
			return "";
		}

		public bool GetBoolean (string key)
		{
			return ContainsKey (key) && SumoConverter.ToBool (this [key]);
		}

		public float GetFloat (string key)
		{
			if (ContainsKey (key)) {
				var f = SumoConverter.ToDouble (this [key]);
				
				if (!double.IsNaN(f))
					return (float)f;
				// A key that is present but unparsable gives NaN, while a missing key gives 0.
				return float.NaN;
			}
			return 0f;
		}

		public double GetDouble (string key)
		{
			if (ContainsKey (key))
				return SumoConverter.ToDouble (this [key]);
			return 0.0;
		}

		public int GetInteger (string key)
		{
			if (ContainsKey (key)) {
				try {
					return Convert.ToInt32 (this [key]);
				} catch (Exception) {
					return 0;
				}
			}
			return 0;
		}

		public long GetLong (string key)
		{
			if (ContainsKey (key)) {
				try {
					return Convert.ToInt64 (this [key]);
				} catch (Exception) {
					return 0;
				}
			}
			return 0;
		}

		#endregion Value Retrieval

		private static INIManager _ini = new INIManager ();

		public static INIManager Instance {
			get { return _ini; }
		}


		/// <summary>
		/// Loads a file in "ini" format.
		/// </summary>
		/// <param name="filename">Filename.</param>
		public void LoadINI (string filename)
		{
			LastLoadedFile = filename;
			if (!File.Exists (filename))
				return;
			StreamReader sr = null;
			try {
				sr = new StreamReader (filename);
				string s;
				while ((s = sr.ReadLine ()) != null) {
					// Only lines with exactly one '=' are used; blank lines, section headers and
					// values that contain '=' are dropped.
					string[] kv = s.Split ('=');
					if (kv.Length == 2) {
						kv [0] = kv [0].Trim ();
						kv [1] = kv [1].Trim ();
						// Text after '#' becomes the key's comment: "Port = 80 # web" stores the
						// value "80" and the comment "web".
						int at = kv [1].IndexOf ('#');
						if (at >= 0) {
							this [kv [0]] = kv [1].Substring (0, at).Trim ();
							Comments [kv [0]] = kv [1].Substring (at + 1).Trim ();
						} else {
							this [kv [0]] = kv [1];
						}
					}
				}
				sr.Close ();
			} catch (Exception) {
				if (sr != null)
					sr.Close ();
				return;
			}
		}

		public void SaveINI (string filename)
		{
			Directory.CreateDirectory (filename.Substring (0, filename.Replace ("\\", "/").LastIndexOf ('/')));
			var sw = new StreamWriter (filename);
			int maxl = 0;
			int maxk = 0;
			// The widest key and widest value are measured so that the " = " and " # " columns
			// line up; with keys "a" and "abc", "a" is padded with two spaces.
			foreach (string k in Keys) {
				if (k.Length > maxk)
					maxk = k.Length;
				if (this [k].Length > maxl)
					maxl = this [k].Length;
			}
			foreach (string k in Keys) {
				if (Comments.ContainsKey (k)) {
					sw.Write (k);
					for (int i = 0; i < (maxk - k.Length); i++)
						sw.Write (" ");
					sw.Write (" = " + this [k]);
					for (int i = 0; i < (maxl - this [k].Length); i++)
						sw.Write (" ");
					sw.WriteLine (" # " + Comments [k]);
				} else {
					sw.Write (k);
					for (int i = 0; i < (maxk - k.Length); i++)
						sw.Write (" ");
					sw.WriteLine (" = " + this [k]);
				}
			}
			sw.Close ();
		}

		public void AddCommentedValue (string key, string value, string comment)
		{
			this [key] = value;
			Comments [key] = comment;
		}
	}
}
