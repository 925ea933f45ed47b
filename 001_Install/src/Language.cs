/*
 * Builds the language tables from an embedded tab-separated resource. The first row lists the
 * language columns from index 1, and each later row is a key followed by its text per language.
 * Entry looks a key up in the current language, falls back to column 1 and then to the key itself,
 * and replaces "Sumo" with "Calsatia". SetupLanguage attaches a flag and EULA to the column whose
 * CULTUREINFO row matches, and counts each one found.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Text;
using Install.Properties;

namespace Install
{
	internal static class Language
	{
		public static string CurrentLanguage
		{
			get { return Langs[CurrentIndex]; }
		}
		public static int CurrentIndex { get; set; }
		public static string[] Langs { get; private set; }
		public static Image[] Flags { get; private set; }
		public static string[] EULA { get; private set; }

		/** Number of supported, set-up languages. */
		public static int TotalLanguages { get; private set; } = 0;

		private static Dictionary<string, Dictionary<string, string>> _dict = new Dictionary<string, Dictionary<string, string>>();

		static Language()
		{
			try
			{
				using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(Resources.lang)))
				using (StreamReader sr = new StreamReader(ms, Encoding.UTF8))
				{
					char[] tab = "\t".ToCharArray();
					string line = sr.ReadLine();

					Langs = line.Split(tab);
					for (int i = 1; i < Langs.Length; i++)
						_dict[Langs[i]] = new Dictionary<string, string>();
					// Column 1 is the starting language.
					CurrentIndex = 1;

					while ((line = sr.ReadLine()) != null)
					{
						if (String.IsNullOrEmpty(line))
							continue;

						string[] split = line.Split(tab);
						// Rows shorter than the header leave the later languages without that key;
						// Entry2 then falls back. A literal backslash-n becomes a newline.
						for (int i = 1; i < Langs.Length && i < split.Length; i++)
							_dict[Langs[i]][split[0]] = split[i].Replace("\\n", "\n");
					}

					Flags = new Image[Langs.Length];
					EULA = new string[Langs.Length];
					SetupLanguage("en", Resources.en,   Resources.EULA);
					SetupLanguage("ko", Resources.ko,   Resources.EULA);
					SetupLanguage("ja", Resources.ja,   Resources.EULA_JP);
					SetupLanguage("tr", Resources.tr,   Resources.EULA);
					SetupLanguage("fr", Resources.fr,   Resources.EULA);
					SetupLanguage("zh-CN", Resources.zhcn, Resources.EULA_chinese);
				}
			}
			catch (Exception e)
			{
				Utility.Unused(e);
				// Rethrowing makes the static constructor fail, so any later use of Language
				// throws a TypeInitializationException.
				throw;
			}
		}

		private static int getIndexFromCultureInfo(string culture)
		{
			for (int i = 1; i < Langs.Length; i++)
			{
				// Every language column needs a CULTUREINFO row, or the lookup throws.
				if (_dict[Langs[i]]["CULTUREINFO"] == culture)
					return i;
			}
			return -1;
		}

		private static void SetupLanguage(string cultureInfo, Image flag, string eula)
		{
			eula = eula.Replace("Sumo", "Calsatia");
            
			int i = getIndexFromCultureInfo(cultureInfo);
			// A culture missing from the table is skipped and not counted.
			if (i < 0 || i >= Langs.Length)
				return;
			Flags[i] = flag;
			EULA[i] = eula;
			
			TotalLanguages++;
		}
		
		/** Reads an entry from the low level language file. 
		 * Replaces Sumo references with Calsatia references. */
		public static string Entry(string target)
		{
			return Entry2(target).Replace("Sumo", "Calsatia");
		}
		
		/** Reads an entry from the low level language file. */
		private static string Entry2(string target)
		{
			if (_dict[CurrentLanguage].ContainsKey(target))
				return _dict[CurrentLanguage][target];
			if (_dict[Langs[1]].ContainsKey(target))   //English
				return _dict[Langs[1]][target];
			return target;
		}
	}
}
