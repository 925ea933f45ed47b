/*
 * Represents a numbered error with optional format arguments, and lets several errors be chained
 * through Next into a singly linked list. Error renders the chain from this node to its tail, one
 * line per error. Each code is looked up in a message table that is built on first use and shared
 * by all instances. A code with no entry in that table produces no text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Utl
{
	public class CallemexError : IError, IErrorAppender
	{
		const string MsgInipath = "Missing ini path.";
		const string MsgFileFormat = "Incorrect file format of {0}.";
		const string MsgHeaderGap = "Gap in table header in row: {0}.";
		const string MsgHeaderDup = "Duplicates in table header in row: {0}.";
		const string MsgTableName = "Missing table name in row: {0}.";
		const string MsgCppExpression = "Missing Expression column in row: {0}.";
		const string MsgIfblock = "Missing 'if block' table type in row: {0}.";
		const string MsgFileNotFound = "File missing: {0}.";
		const string MsgFileError = "File error: {0}.";
		const string MsgPathError = "The process code path cannot be determined from: {0}.";
		/// <summary>
		/// Verbatim string in which doubled quotes stand for single quote characters; it has no
		/// format placeholders, so it prints unchanged.
		/// </summary>
		const string MsgCmdUsage = @"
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

		/// <summary>
		/// Built lazily by InitMessages and shared by every instance.
		/// </summary>
		private static Dictionary<int, string> Messages;

		/// <summary>
		/// One of the constants above; selects the message.
		/// </summary>
		public int Code;
		/// <summary>
		/// Arguments for the {0} placeholder; when null the message is used unformatted.
		/// </summary>
		public object[] MessageArgs;
		/// <summary>
		/// Next error in the chain, or null at the tail.
		/// </summary>
		public CallemexError Next;

		public string Error()
		{
			InitMessages();

			StringBuilder sb = SumoStringBuilderCache.Acquire(0x10);
			// Example: code FileNotFound with MessageArgs {"a.xlsx"} followed by Inipath with null
			// arguments yields two lines, "File missing: a.xlsx." and "Missing ini path.".
			for (CallemexError err = this; err != null; err = err.Next)
			{
				// Codes outside 1..11 add no line.
				if (Messages.Keys.Contains(err.Code))
					sb.AppendLine(err.MessageArgs == null ? Messages[err.Code] : string.Format(Messages[err.Code], err.MessageArgs));
			}

			return SumoStringBuilderCache.GetStringAndRelease(sb);
		}

		/// <summary>
		/// Only CallemexError can be chained; other errors return false. The node is attached at the
		/// tail after a walk down the chain. It must not already be in the chain, or Error never
		/// terminates.
		/// </summary>
		public bool Append(IError err)
		{
			if (!(err is CallemexError serr))
				return false;

			CallemexError sr = this;
			while (sr.Next != null) { sr = sr.Next; }
			sr.Next = serr;

			return true;
		}

		static void InitMessages()
		{
			// Only the first call builds the table; later calls return at once.
			if (Messages != null)
				return;

			Messages = new Dictionary<int, string>
			{
				[Inipath] = MsgInipath,
				[FileFormat] = MsgFileFormat,
				[HeaderGap] = MsgHeaderGap,
				[HeaderDup] = MsgHeaderDup,
				[TableName] = MsgTableName,
				[CppExpression] = MsgCppExpression,
				[Ifblock] = MsgIfblock,
				[FileNotFound] = MsgFileNotFound,
				[FileError] = MsgFileError,
				[PathError] = MsgPathError,
				[CmdUsage] = MsgCmdUsage
			};
		}
	}
}
