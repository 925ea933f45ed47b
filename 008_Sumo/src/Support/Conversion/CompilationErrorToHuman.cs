/*
 * Turns compiler log files into readable error records for generated C++ code. CheckDirectory
 * collects every log line of the form path.cpp:line: from the Log_*.txt files, grouping them per
 * C++ file and sorting them by line. It then loads the variables.var table that maps typed slot
 * numbers to variable names. Finally it walks each C++ file once, rewriting each source line that
 * has an error in terms of those names. TidyDirectory deletes the same set of log files that
 * CheckDirectory reads.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AlriBex.Support;

namespace Sumo.Support.Conversion
{
    static class CompilationErrorToHuman
    {
        /// <summary>
        /// Deletes each Log_*.txt file in the directory. A file that fails to delete is logged and
        /// skipped, so the remaining files are still tried.
        /// </summary>
        public static void TidyDirectory(string directory)
        {
            System.IO.DirectoryInfo dummy = new System.IO.DirectoryInfo(directory);
            foreach (System.IO.FileInfo fi in dummy.GetFiles("Log_*.txt"))
            {
                try
                {
                    SumoFileHandler.Delete(fi.FullName);
                }
                catch (System.Exception ex)
                {
                    GSE.Logger.LogException(ex);
                }
            }
        }
        public static List<CompilationError> CheckDirectory(string directory)
        {
            // Maps each C++ path to the errors reported against it. Each list is later sorted by
            // Line so the source walk can match all its errors in one pass.
            Dictionary<string, List<CompilationError>> log_stuff = new Dictionary<string, List<CompilationError>>();
            // Maps a type token such as REAL to slot numbers and then to variable names, filled
            // from variables.var. The STATE token gets its own numbering.
            Dictionary<string, Dictionary<int, string>> var_app = new Dictionary<string, Dictionary<int, string>>();
            // Textual rewrites from C++ storage expressions to type tokens. "(*val).data" must be
            // rewritten here, before the blanket ".data" removal further down, which would
            // otherwise leave "(*val)" behind.
            Dictionary<string, string> replacements = new Dictionary<string, string>();
            replacements["(*realArrays)"] = "REALARRAY";
            replacements["reals"] = "REAL"; //applied before tokens
            replacements["strings"] = "STRING";
            replacements["ints"] = "INT";
            replacements["bools"] = "BOOL";
            replacements["(*val).data"] = "STATE";

            List<CompilationError> the_output = new List<CompilationError>();

            const string lazy_regexpr = "(^.*\\.cpp):([0-9]+):";
            Regex errorline = new Regex(lazy_regexpr, RegexOptions.Compiled);
            // Matches a type token and slot index such as "REAL [3]", capturing "REAL" and 3.
            const string var_regexpr = "([A-Z]+)\\s*\\[(\\d+)\\]";
            Regex varapp = new Regex(var_regexpr, RegexOptions.Compiled);
            // Matches any identifier indexed by [0], so that leftover single-element accesses can
            // be flattened to the bare name.
            const string arr_regexpr = "([A-Za-z_0-9]+)\\s*\\[0\\]";
            Regex arrapp = new Regex(arr_regexpr, RegexOptions.Compiled);

            string current_line = "";

            System.IO.DirectoryInfo dummy = new System.IO.DirectoryInfo(directory);
            foreach (System.IO.FileInfo fi in dummy.GetFiles("Log_*.txt"))
            {
                using (System.IO.StreamReader reader = new System.IO.StreamReader(fi.FullName))
                {
                    while ((current_line = reader.ReadLine()) != null)
                    {
                        var match = errorline.Match(current_line);
                        if (match != null && match.Success)
                        {
                            var cpp_file = match.Groups[1].Value;
                            // Group 2 holds only digits, so this conversion fails only on values
                            // beyond the int range.
                            var line_num = Convert.ToInt32(match.Groups[2].Value);
                            if (!log_stuff.ContainsKey(cpp_file))
                            {
                                log_stuff[cpp_file] = new List<CompilationError>();                                
                            }
                            CompilationError ce = new CompilationError();
                            ce.FileName = cpp_file;
                            ce.Line = line_num;
                            // The whole log line is kept as the message, not just the text after
                            // the position.
                            ce.Message = current_line;
                            log_stuff[cpp_file].Add(ce);
                        }
                    }
                }
            }
            foreach (var kv in log_stuff)
            {
                // Sort uses CompareTo on Line, ascending. List.Sort is not stable, so errors that
                // share a line may lose their log order.
                kv.Value.Sort(); 
            }
            // Counter that gives state variables consecutive STATE slots 0, 1, 2… in the order
            // they appear in variables.var, independent of their own slot number.
            int statefake = 0;
            var var_file = System.IO.Path.Combine(directory, "variables.var");
            if (SumoFileHandler.Exists(var_file))
            {
                using (System.IO.StreamReader reader = new System.IO.StreamReader(var_file))
                {
                    while ((current_line = reader.ReadLine()) != null)
                    {
                        if (!string.IsNullOrWhiteSpace(current_line))
                        {
                            // The columns are tab-separated: index 1 is the name, 2 the slot
                            // number, 3 the type token and 4 the kind. A non-blank line with fewer
                            // than five columns throws IndexOutOfRangeException.
                            var parts = current_line.Split('\t');
                            var type = parts[3];
                            var num = Convert.ToInt32(parts[2]);
                            var nam = parts[1];
                            if (!var_app.ContainsKey(type))
                            {
                                var_app[type] = new Dictionary<int, string>();
                            }
                            // A repeated type and slot overwrites the earlier name.
                            var_app[type][num] = nam;
                            // A state variable is registered twice: under its own type and slot,
                            // and as STATE[n] so that "(*val).data[n]" resolves. For example, the
                            // second state variable in the file becomes STATE[1].
                            if (parts[4] == "StateVariable")
                            {
                                type = "STATE";
                                num = statefake;
                                if (!var_app.ContainsKey(type))
                                {
                                    var_app[type] = new Dictionary<int, string>();
                                }
                                var_app[type][num] = nam;
                                statefake++;
                            }
                        }
                    }
                }
            }
            else // Sumo can't even find the variables.var file
            {
                // This record has only the path and an explanatory Equation, with Line left at 0.
                // It is returned ahead of all rewritten errors.
                CompilationError ce = new CompilationError();
                ce.FileName = var_file;
                ce.Equation = "Sumo could not locate the file";
                the_output.Add(ce);
            }
            // Only errors whose line is reached get an Equation and are returned. Several errors
            // on the same line are all handled from that line.
            foreach (var kv in log_stuff)
            {
                //read file, replace when lines matches
                var cur = 0;
                // Source lines are counted from 1 to match compiler line numbers.
                var linenro = 1;
                // The C++ path is opened exactly as captured from the log, so a relative path
                // resolves against the process working directory.
                System.IO.StreamReader streamReader = new System.IO.StreamReader(kv.Key);
                while ((current_line = streamReader.ReadLine()) != null)
                {
                    var source_line = current_line;
                    // Because the list is sorted, all errors on this line sit at cur onward.
                    while (cur < kv.Value.Count && kv.Value[cur].Line == linenro)
                    {
                        // Resets the text so the second and later errors on one line start from
                        // the raw source rather than from the previous rewrite.
                        current_line = source_line;
                        kv.Value[cur].CPPEquation = current_line;

                        //do replacements
                        foreach (var kvrepl in replacements)
                        {
                            // Worked example: "reals[2] = ints[0] + (*val).data[1];" becomes
                            // "REAL[2] = INT[0] + STATE[1];".
                            current_line = current_line.Replace(kvrepl.Key, kvrepl.Value);
                        }
                        current_line = current_line.Replace(".data", "");
                        // Matches are collected before any name substitution, so names inserted
                        // below are not scanned again.
                        MatchCollection vars = varapp.Matches(current_line);
                        foreach (Match v in vars)
                        {
                            var vtype = v.Groups[1].Value;
                            var vnumb = Convert.ToInt32(v.Groups[2].Value);
                            if (var_app.ContainsKey(vtype))
                            {
                                // Replace swaps every occurrence of the matched text. With REAL 2
                                // mapped to T_out, the example above begins "T_out = ". A known
                                // type with an unmapped slot throws KeyNotFoundException, while an
                                // unknown type token is left as it is.
                                current_line = current_line.Replace(v.Value, var_app[vtype][vnumb]);
                                kv.Value[cur].VariableTypes[var_app[vtype][vnumb]] = vtype;
                            }
                        }
                        // Flattening of [0] runs only when at least one type token was found,
                        // whether or not it was substituted. For example, a leftover "buf[0]"
                        // becomes "buf" and is typed STATE-FAKEARRAY.
                        if (vars.Count > 0)
                        {

                            var arrs = arrapp.Matches(current_line);
                            foreach (Match v in arrs)
                            {
                                current_line = current_line.Replace(v.Value, v.Groups[1].Value);
                                kv.Value[cur].VariableTypes[v.Groups[1].Value] = "STATE-FAKEARRAY";
                            }

                        }
                        kv.Value[cur].Equation = current_line;
                        the_output.Add(kv.Value[cur]);
                        cur++;
                        // Stops once every error for this file has been placed, so the rest of the
                        // file is not read.
                        if (cur >= kv.Value.Count)
                        {
                            break;
                        }
                    }
                    if (cur >= kv.Value.Count)
                    {
                        break;
                    }
                    linenro++;
                }
                streamReader.Close();
            }

            return the_output;
        }
    }

    /// <summary>
    /// One error record: Message, FileName and Line come from the log, CPPEquation is the raw
    /// source line and Equation is the rewritten one. Records are ordered by Line only.
    /// </summary>
    class CompilationError : IComparable
    {
        public string Equation { get; set; }
        public string CPPEquation { get; set; }

        public string Message { get; set; }
        public string FileName { get; set; }

        public int Line { get; set; }

        /// <summary>
        /// Maps a variable name to its type token, or to STATE-FAKEARRAY for flattened [0]
        /// accesses. It is created empty for each instance, so it can be filled without null
        /// checks.
        /// </summary>
        public Dictionary<string, string> VariableTypes { get; private set; }

        public CompilationError()
        {
            VariableTypes = new Dictionary<string, string>();
        }

        public int CompareTo(object obj)
        {
            // Compares by Line alone, ignoring the file. obj must be a CompilationError.
            return this.Line.CompareTo((obj as CompilationError).Line);
        }
    }
}
