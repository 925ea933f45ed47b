/*
 * Turns the process command line into a CallemexCmd or a usage error. ArgsToDict flattens
 * Environment.GetCommandLineArgs into a map. Positional arguments are keyed by their index in the
 * whole array, and options by their own text with the following non-option argument as value.
 * Parse then reads key 1 as the instance file, larger indexes as the output file and known option
 * names as settings.
 */
using System;
using System.Collections.Generic;

namespace Utl
{
    /// <summary>
    /// Handles the rules of command line. Available syntax is:
    /// file1.xml -nosort -debug -trace 2 -addpath "path" file2.txt
    /// Positional arguments are mapped to their index as key; index 1 is the instance file,
    /// a later one the output file.
    /// </summary>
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

        /// <summary>
        /// Assembles a structure of the given command line arguments.
        /// </summary>
        public static (CallemexCmd, IError) Parse()
        {
            var parms = ArgsToDict();

            // Key 0 normally holds the executable path, so fewer than two entries means the user
            // gave no arguments.
            if (parms.Count < 2)
            {
                return (new CallemexCmd(), new CallemexError() { Code = CallemexError.CmdUsage });
            }

            var res = new CallemexCmd();

            foreach (string key in parms.Keys)
            {
                string value = parms[key];

                // Key 0, the executable path, is dropped here. Because keys are positions in the
                // whole array, a file placed after an option with a value shifts up: in "-trace 2
                // a.xml" a.xml gets key 3 and becomes the output file.
                if (int.TryParse(key, out int num))
                {
                    if (num == 1)
                    {
                        res.InstanceFile = value;
                    }
                    else if (num > 1)
                    {
                        res.OutputFile = value;
                    }

                    continue;
                }

                switch (key)
                {
                    case NoSort:
                        {
                            res.Nosort = true;
                            break;
                        }
                    case Debug:
                        {
                            res.Debug = true;
                            break;
                        }
                    case TraceLevel:
                        {
                            // A missing or non-numeric value leaves level at 0, which is mapped to
                            // 1, so "-trace" alone means level 1.
                            int.TryParse(value, out int level);
                            res.TraceLevel = level == 0 ? 1 : level;
                            break;
                        }
                    case AddPath:
                        {
                            res.AddPath = value; // may be empty
                            break;
                        }
                    case Alias:
                        {
                            res.Alias = true;
                            break;
                        }
                    case EmitBlockCount:
                        {
                            res.EmitBlockCount = true;
                            break;
                        }
                    case EmitCoreLogging:
                        {
                            res.EmitCoreLogging = true;
                            break;
                        }
                    case Balancing:
                        {
                            res.Balancing = true;
                            break;
                        }
                    // Unknown options and options written in a different case are ignored.
                    default:
                        continue;
                }
            }

            // If there are only options, or the first positional argument is not at index 1, no
            // instance file is set and the usage error is returned.
            if (string.IsNullOrEmpty(res.InstanceFile))
            {
                return (new CallemexCmd(), new CallemexError() { Code = CallemexError.CmdUsage });
            }

            return (res, null);
        }

        private static Dictionary<string, string> ArgsToDict()
        {
            string[] args = Environment.GetCommandLineArgs();
            Dictionary<string, string> res = new Dictionary<string, string>();

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];

                if (string.IsNullOrEmpty(arg))
                {
                    continue;
                }

                if (arg[0] != OptionMarker)
                {
                    res[i.ToString()] = arg;
                    continue;
                }

                // Every option, plain switches included, takes the next argument as its value when
                // that argument is non-empty and does not start with the marker, and i++ skips it.
                // For example, "-nosort out.xml" stores out.xml under "-nosort". A negative number
                // such as "-1" counts as an option itself.
                string nextArg = i < (args.Length - 1) ? args[i + 1] : ""; ;

                if (!string.IsNullOrEmpty(nextArg) && (nextArg[0] != OptionMarker))
                {
                    res[arg] = nextArg;
                    i++;
                }
                else
                {
                    // A repeated option overwrites its earlier entry, so the last occurrence wins.
                    res[arg] = "";
                }
            }

            return res;
        }
    }
}
