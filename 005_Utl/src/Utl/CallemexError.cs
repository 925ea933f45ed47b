/*
 * Holds one error code with its format arguments and links further errors through Next into a
 * singly linked chain. Append attaches an error at the tail, and Error walks from this node
 * onward, rendering one line per known code. The code-to-template map is built on the first Error
 * call and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utl
{
    /// <summary>
    /// Represents an error in element stored inside the plant instance file (xlsx).
    /// More than one errors can be included in errors chain.
    /// </summary>
    public class CallemexError : IError, IErrorAppender
    {
        private const string MsgInipath = "Missing ini path.";
        private const string MsgFileFormat = "Incorrect file format of {0}.";
        private const string MsgHeaderGap = "Gap in table header in row: {0}.";
        private const string MsgHeaderDup = "Duplicates in table header in row: {0}.";
        private const string MsgTableName = "Missing table name in row: {0}.";
        private const string MsgCppExpression = "Missing Expression column in row: {0}.";
        private const string MsgIfblock = "Missing 'if block' table type in row: {0}.";
        private const string MsgFileNotFound = "File missing: {0}.";
        private const string MsgFileError = "File error: {0}.";
        private const string MsgPathError = "The process code path cannot be determined from: {0}.";
        /// <summary>
        /// This template has no format placeholders, so it renders as written; the command line
        /// parser creates CmdUsage errors without arguments.
        /// </summary>
        private const string MsgCmdUsage = @"
Usage:
CALLEMEX<n>.exe <instance_file> [<output_file>] [-nosort] [-noexpand]
[-debug] [-trace n] [-addpath <path_without_ending_backslash>]

- If <instance_file> is given with absolute path it should be in the
  'Plant instances' folder and the search root will be set the 'Process code' folder
- In case of relative path the search root will be set to the folder of the
  <instance_file> (for testing plant files extracted in a single folder)
- <output_file> is the output XML file name with full path. If missing, the file name
  of the first argument is used and the XML will be created in the search root folder.
  In case of relative path the working directory is used to create the output file.
- Options with or without parameters:
	* -nosort, skip sorting
	* -debug, include debug information
	* -blockcount, emits a counter for every code location block
	* -corelogging, emits core logging functions for every code location block
	* -trace n, specify verbosity level of console messages (1, 2 are accepted)
	* -addpath path, specify additional search path(s) separated with ';'
	* -alias, need variable aliasing
	* -blockcount, include code block counter variable in XML
	* -corelogging, include core logging in XML
	* -balancing, include mass balancing state variables from model

Examples:
1.) CALLEMEX.exe ""C:\Process code\Plant instances\plant.xlsx"" -nosort -addpath ""C:\Other process code;C:\Yet another process code""

2.) CALLEMEX.exe test\plant.xlsx C:\Output\some_file.xml";

        /// <summary>
        /// Each code is paired in InitMessages with the template of the matching name; a code
        /// outside 1 to 11 has no template.
        /// </summary>
        public const int Inipath = 1;
        public const int FileFormat = 2;
        public const int HeaderGap = 3;
        public const int HeaderDup = 4;
        public const int TableName = 5;
        public const int CppExpression = 6;
        public const int Ifblock = 7;
        public const int FileNotFound = 8;
        public const int FileError = 9;
        public const int PathError = 10;
        public const int CmdUsage = 11;

        private static Dictionary<int, string> Messages;

        public int Code;
        /// <summary>
        /// When this is null the template is rendered unformatted; otherwise string.Format is used,
        /// so a template containing {0} needs at least one element or a FormatException is thrown.
        /// </summary>
        public object[] MessageArgs;
        /// <summary>
        /// The next error in the chain, or null at the tail.
        /// </summary>
        public CallemexError Next;

        public string Error()
        {
            InitMessages();
            var sb = SumoStringBuilderCache.Acquire(16);

            // The walk starts at this node, so a node in the middle of a chain renders only itself
            // and its successors.
            for (var err = this; err != null; err = err.Next)
            {
                // Codes without a template are skipped and add no line.
                if (Messages.Keys.Contains(err.Code))
                {
                    sb.AppendLine(err.MessageArgs == null ? Messages[err.Code] : string.Format(Messages[err.Code], err.MessageArgs));
                }
            }

            return SumoStringBuilderCache.GetStringAndRelease(sb);
        }

        public bool Append(IError err)
        {
            // Only a CallemexError can join the chain; any other IError, or null, returns false
            // and leaves the chain unchanged.
            if (!(err is CallemexError toAdd))
            {
                return false;
            }

            var e = this;

            // Walking to the tail costs time proportional to the chain length. An error already in
            // the chain must not be appended again, because the links would form a loop and Error
            // would never finish.
            while (e.Next != null)
            {
                e = e.Next;
            }

            // The appended error keeps its own Next links, so a whole chain is attached in one
            // call.
            e.Next = toAdd;

            return true;
        }

        private static void InitMessages()
        {
            if (Messages != null)
            {
                return;
            }

            Messages = new Dictionary<int, string>
            {
                { Inipath, MsgInipath },
                { FileFormat, MsgFileFormat },
                { HeaderGap, MsgHeaderGap },
                { HeaderDup, MsgHeaderDup },
                { TableName, MsgTableName },
                { CppExpression, MsgCppExpression },
                { Ifblock, MsgIfblock },
                { FileNotFound, MsgFileNotFound },
                { FileError, MsgFileError },
                { PathError, MsgPathError },
                { CmdUsage, MsgCmdUsage }
            };
        }
    }
}
