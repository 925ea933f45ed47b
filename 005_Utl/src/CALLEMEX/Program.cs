/*
 * Reads the command line and resolves the instance workbook, the search folders and the output
 * file. It then drives a Translator through Init, LoadProcessUnit on a root named "Plant", and
 * SerializeToXml. The trace level decides which stage progress is printed. When debugging is on, a
 * log file is written beside the output. On success the output path is printed and the exit code
 * is 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlriBex.Support;
using ProcessCodeTranslator;
using ProcessCodeTranslator.Events;
using Utl;

namespace CALLEMEX
{
    /// <summary>
    /// The CALLEMEX command line: translates a plant instance workbook into model XML (usage in
    /// CallemexError). Errors are printed and give exit code 1.
    /// </summary>
    static class Program
    {
        static int Main()
        {
            var (cmd, usage) = CallemexCommandLine.Parse();
            if (usage != null)
                return Fail(usage);
            // A relative path is resolved against the current directory.
            string instance = Path.GetFullPath(cmd.InstanceFile);
            if (!File.Exists(instance))
                return Fail(CallemexError.FileNotFound, cmd.InstanceFile);
            // An absolute path names a file in "<process code>/Plant instances"; a relative one
            // searches the instance's own folder.
            string searchRoot = Path.GetDirectoryName(instance);
            if (Path.IsPathRooted(cmd.InstanceFile))
            {
                // For C:\P\Plant instances\a.xlsx, the search root climbs one folder to C:\P.
                if (Path.GetFileName(searchRoot) != "Plant instances")
                    return Fail(CallemexError.PathError, cmd.InstanceFile);
                searchRoot = Path.GetDirectoryName(searchRoot);
            }
            var paths = new HashSet<string> { searchRoot };
            // Blank entries in the semicolon list are dropped. The set keeps a folder only once,
            // compared by its full path with case counted.
            paths.UnionWith((cmd.AddPath ?? "").Split(';').Where(p => p.Trim() != "").Select(p => Path.GetFullPath(p.Trim())));
            // By default the output goes to the search root, so the absolute example above writes
            // C:\P\a.xml.
            string output = string.IsNullOrEmpty(cmd.OutputFile)
                ? Path.Combine(searchRoot, Path.GetFileNameWithoutExtension(instance) + ".xml")
                : Path.GetFullPath(cmd.OutputFile);

            // Level 1 prints progress for each stage; level 2 also prints a line for each
            // expansion.
            if (cmd.TraceLevel > 0)
            {
                Trace<ProgressEvent>("units");
                Trace<ModelCodeProgressEvent>("model code");
                Trace<AliasingProgressEvent>("aliasing");
                Trace<XmlProgressEvent>("xml");
            }
            if (cmd.TraceLevel > 1)
                EventAggregator.Instance.Subscribe<ExpansionEvent>(e => Console.WriteLine($"{e.Expandable.Name} {e.SheetName}: {e.Expansion.Count()} lines"));
            try
            {
                // When debugging is off, the logger is null, so using disposes nothing and Init
                // gets no logger.
                using (var logger = cmd.Debug ? new SumoLogger(output + ".log") : null)
                {
                    var translator = new Translator { NoSort = cmd.Nosort };
                    translator.Init(paths, logger, cmd.Balancing, Path.Combine(Path.GetTempPath(), "CALLEMEX"), null);
                    translator.LoadProcessUnit(translator.CreateRoot("Plant", instance, null));
                    translator.SerializeToXml(output, SerializeOptions.None, new Dictionary<string, ISet<string>>());
                }
            }
            catch (GUIFriendlyException ex)
            {
                // Translation errors go to the error stream with their data and give exit code 1.
                // Exceptions other than these and IOException are not caught here.
                Console.Error.WriteLine($"{ex.Message} ({ex.DataToString()})");
                return 1;
            }
            catch (IOException ex)
            {
                return Fail(CallemexError.FileError, ex.Message);
            }
            Console.WriteLine(output);
            return 0;
        }

        private static int Fail(IError error)
        {
            Console.Error.WriteLine(error.Error().Trim());
            return 1;
        }

        private static int Fail(int code, string argument) => Fail(new CallemexError { Code = code, MessageArgs = new object[] { argument } });

        private static void Trace<T>(string stage) where T : ProgressEvent
        {
            EventAggregator.Instance.Subscribe<T>(e => Console.WriteLine($"{stage} {e.Progress}/{e.TotalCount}"));
        }
    }
}
