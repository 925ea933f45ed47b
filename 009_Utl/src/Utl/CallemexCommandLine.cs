/*
 * Reads the process command line into a CallemexCmd, or returns a usage error when the line is too
 * short or names no instance file. ArgsToDict first turns the raw arguments into a dictionary.
 * Arguments not starting with '-' are keyed by their position, and options are keyed by their own
 * text with the following argument as value. Parse then maps position 1 to InstanceFile, later
 * positions to OutputFile, and recognised option keys to flags; unknown options are ignored.
 */
using System.Collections.Generic;
using System.Linq;

namespace Utl
{
	public static class CallemexCommandLine
	{
		public const char OptionMarker = '-';

		public const string NoSort = "-nosort";
		public const string Debug = "-debug";
		public const string TraceLevel = "-trace";
		public const string AddPath = "-addpath";
		public const string Alias = "-alias";
		public const string EmitBlockCount = "-blockcount";
		public const string EmitCoreLogging = "-corelogging";
		public const string Balancing = "-balancing";

		public static (CallemexCmd, IError) Parse()
		{
			Dictionary<string, string> argsd = ArgsToDict();
			// The first argument is the executable itself, so fewer than two entries means nothing
			// was passed.
			if (argsd.Count < 2)
				return (default(CallemexCmd), new CallemexError() { Code = CallemexError.CmdUsage });

			CallemexCmd c;
			c = new CallemexCmd();
			foreach (string key in argsd.Keys)
			{
				string val = argsd[key];
				// Position 0 is the executable and is skipped. Positions count raw arguments, so
				// the instance file must come first: in "exe -debug a.xlsx" the name becomes the
				// value of -debug and InstanceFile stays empty.
				if (int.TryParse(key, out int prio))
				{
					if (prio == 1) c.InstanceFile = val;
					else if (prio > 1) c.OutputFile = val;
				}
				else
				{
					switch (key)
					{
						case CallemexCommandLine.NoSort: c.Nosort = true; break;
						case CallemexCommandLine.Debug: c.Debug = true; break;
						// A missing or non-numeric value parses as 0 and becomes level 1; "-trace
						// 2" gives 2.
						case CallemexCommandLine.TraceLevel: int.TryParse(val, out int tl); c.TraceLevel = tl == 0 ? 1 : tl; break;
						case CallemexCommandLine.AddPath: c.AddPath = val; break;
						case CallemexCommandLine.Alias: c.Alias = true; break;
						case CallemexCommandLine.EmitBlockCount: c.EmitBlockCount = true; break;
						case CallemexCommandLine.EmitCoreLogging: c.EmitCoreLogging = true; break;
						case CallemexCommandLine.Balancing: c.Balancing = true; break;
					}
				}
			}

			if (string.IsNullOrEmpty(c.InstanceFile))
				return (default(CallemexCmd), new CallemexError() { Code = CallemexError.CmdUsage });

			return (c, null);
		}

		private static Dictionary<string, string> ArgsToDict()
		{
			var args = System.Environment.GetCommandLineArgs();
			var dict = new Dictionary<string, string>();
			for (int iarg = 0; iarg < args.Length; ++iarg)
			{
				string arg = args[iarg];
				if (!string.IsNullOrEmpty(arg))
				{
					if (arg[0] != CallemexCommandLine.OptionMarker)
						dict[iarg.ToString()] = arg;
					else
					{
						// An option takes the next argument as its value unless that argument is
						// empty or starts with '-'. A repeated option keeps its last value.
						string next = iarg < args.Length - 1 ? args[iarg + 1] : "";
						if (!string.IsNullOrEmpty(next) && next[0] != CallemexCommandLine.OptionMarker)
						{
							dict[arg] = next;
							iarg++;
						}
						else
						{
							dict[arg] = "";
						}
					}
				}
			}
			return dict;
		}
	}
}
