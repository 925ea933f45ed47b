/*
 * A process-wide store of INI-style key/value pairs: the object itself holds the values, and
 * Comments holds inline "#" comments per key. LoadINI merges "key = value" lines into the existing
 * entries. SaveINI writes every entry back with keys, and the values of commented entries, padded
 * into aligned columns. The typed getters return 0 or false for missing keys or unparsable
 * integers. Value instead inserts an empty entry for a missing key, so that key appears in the
 * next save.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Install
{
	internal class INIManager : Dictionary<string, string>
	{

		public Dictionary<string, string> Comments { get; private set; }
		public string LastLoadedFile { get; set; }

		private INIManager()
		{
			Comments = new Dictionary<string, string>();
		}

		public string Value(string key)
		{
			if (ContainsKey(key)) {return this[key];}
			this[key] = "";
			return "";
		}

		public bool GetBoolean(string key)
		{
			return ContainsKey(key) && DConv.ToBool(this[key]);
		}

		public float GetFloat(string key)
		{
			if (!ContainsKey(key))
				return 0f;
			
			double v = DConv.ToDouble(this[key]);
			return double.IsNaN(v) ? float.NaN : (float) v;
		}

		public double GetDouble(string key)
		{
			return ContainsKey(key) ? DConv.ToDouble(this[key]) : 0f;
		}

		public int GetInteger(string key)
		{
			if (!ContainsKey(key))
				return 0;
			
			try { return Convert.ToInt32(this[key]); }
			catch (Exception) { return 0; }
		}
		
		public long GetLong(string key)
		{
			if (!ContainsKey(key))
				return 0;
			
			try { return Convert.ToInt64(this[key]); }
			catch (Exception) { return 0; }
		}

		private static INIManager _ini = new INIManager();
		public static INIManager Instance
		{
			get { return _ini; }
		}
		
		public bool LoadINI(string filename)
		{
			// The path is remembered even when the file does not exist.
			LastLoadedFile = filename;
			if (!File.Exists(filename))
				return false;

			StreamReader sr = null;
			try
			{
				sr = new StreamReader(filename);
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					// Only lines with exactly one '=' are read. "a = b=c" and lines without '='
					// are skipped.
					string[] split = line.Split('=');
					if (split.Length == 2)
					{
						split[0] = split[0].Trim();
						split[1] = split[1].Trim();

						// "Speed = 5 # fast" stores "5" and the comment "fast".
						int c = split[1].IndexOf('#');
						if (c >= 0)
						{
							this[split[0]] = split[1].Substring(0, c).Trim();
							Comments[split[0]] = split[1].Substring(c + 1).Trim();
						}
						else
							this[split[0]] = split[1];
					}
				}
				sr.Close();
				return true;
			}
			catch(Exception e)
			{
				Utility.Unused(e);
				if (sr != null) sr.Close();
				return false;
			}
		}

		public void SaveINI(string filename)
		{
			// The path needs a '/' or '\\'; without one, LastIndexOf gives -1 and Substring
			// throws.
			Directory.CreateDirectory(filename.Substring(0, filename.Replace("\\", "/").LastIndexOf('/')));
			StreamWriter sw = new StreamWriter(filename);
			int lenequalto = 0;
			int lenend     = 0;

			//Calculate length of all key = text elements.		
			foreach (string key in Keys)
			{
				// The widest key and widest value are measured over all entries. With keys "a" and
				// "name", "a" gets three extra spaces so every "=" lines up.
				if (key.Length > lenequalto)
					lenequalto = key.Length;
				if (this[key].Length > lenend)
					lenend = this[key].Length;
			}
			
			//Print all INI values
			foreach (string key in Keys)
			{
				if (Comments.ContainsKey(key))
				{
					//INI entry and an inline comment.
					sw.Write(key);
					for (int i = 0; i < lenequalto   - key.Length; i++)
						sw.Write(" ");
					sw.Write(" = " + this[key]);
					for (int i = 0; i < lenend - this[key].Length; i++)
						sw.Write(" ");
					
					sw.WriteLine(" # " + Comments[key]);
				}
				else
				{
					//INI entry
					sw.Write(key);
					for (int i = 0; i < lenequalto - key.Length; i++)
						sw.Write(" ");
					sw.WriteLine(" = " + this[key]);
				}
			}
			
			sw.Close();
		}

		/*******************************************************************************
		 * Mutation routines
		 *******************************************************************************/
		
		public void AddCommentedValue(string key, string value, string comment)
		{
			this[key] = value;
			Comments[key] = comment;
		}
	}
}
