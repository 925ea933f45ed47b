using System;
using System.Collections.Generic;
using Utl;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;
using ProcessCodeReader;
using AlriBex.Support;

namespace Sumo.Logic.SystemCodes
{
	/// <summary>
	/// This class parses systemcode.xlsx file using appropriate translator to obtain system code.
	/// </summary>
	class SystemCodeParser
	{
		/// <summary>
		/// XL file found, no problem with OpenXLWorkbook
		/// </summary>
		public const int EverythingOk = 0;
		/// <summary>
		/// Systemcode.xlsx file cannot be found in sources or in Sumo
		/// </summary>
		public const int SystemCodeNotFound = 1;
		/// <summary>
		/// Last error was caused by the OpenXLWorkbook
		/// </summary>
		public const int OpenXMLNotFound = 2;
		/// <summary>
		/// Wrong input format
		/// </summary>
		public const int ParsingError = 3;

		/// <summary>
		/// If duplicated paramter was found somewhere along the way, message is filed here
		/// </summary>
		public string DuplicatedMessage { get; private set; }

		/// <summary>
		/// Was there an error?
		/// </summary>
		public int LastError { get; private set; }

		/// <summary>
		/// Parses systemcode.
		/// </summary>
		public SystemCode Parse()
		{
			// Reset so that a failure from an earlier call is not reported again.
			LastError = SystemCodeParser.EverythingOk;
			try
			{
				SystemCode result = new SystemCode();
				Dictionary<string, string> sumoconv = new Dictionary<string, string>();
				ParseSumoConv(GSE.UnitExpander.Translator.GetSystemCode("Sumoconv"), sumoconv);
				result.SumoConv = sumoconv;

				// UNITS
				result.UnitConverter = this.ParseUnitConverter(GSE.ProcessCode.GetSystemCode().GetTablesOf("Unit conv"));

				// MODEL OPTIONS
				result.ModelOptions = new ModelOptionTableCollection();
				// Unknown tables or symbols in conditions throw ArgumentException, which ends in
				// the general catch as ParsingError.
				result.ModelOptions.LoadSheet(GSE.UnitExpander.Translator.GetSystemCode("Model options"));

				// SPECIES
				result.SpeciesConv = new SpeciesConvCollection(GSE.UnitExpander.Translator.GetSystemCode("Species"));
				// Must follow the SumoConv and SpeciesConv assignments, because it receives the
				// partly filled result.
				HumanToAsciiConversion.Init(result);

				// CONSTANTS
				ParameterCollection constants = new ParameterCollection(null, "Constants");
				result.Constants = Sumo.Translation.UnitExpander.UpdateParameterCollection(constants, GSE.UnitExpander.Translator.GetSystemCode("Constants"), "System Constants");

				// SYSTEM SETTINGS
				ParameterCollection settings = new ParameterCollection(null, "System settings");
				result.Settings = Sumo.Translation.UnitExpander.UpdateParameterCollection(settings, GSE.UnitExpander.Translator.GetSystemCode("System settings"), "System Settings");

				// MD5SUM of opened files
				result.MD5Check.Clear();
				// The set collapses identical hashes, so files with equal content count once.
				foreach( string filepath in GSE.ProcessCode.GetSystemCodeFiles())
					result.MD5Check.Add( filepath.MD5ofFile());

                return result;
			} catch( GUIFriendlyException err)
			{
				GSE.Logger.LogException( err);
				GSE.Logger.LogError( "SETUP", "Encountered exception while parsing systemcode: " + err.Message);
				GSE.Logger.LogError( "EXCEPTION", err.DataToString());
				// Exception.Data returns null for missing keys, and those print as empty fields.
				DuplicatedMessage = String.Format("File: {0}\n", err.Data[ExDataKey.SystemCodeFile]) +
					String.Format( "Sheet: {0}\n", err.Data[ExDataKey.SystemCodeSheet]) +
					String.Format( "{0}: {1}\n", err.Data[ExDataKey.SystemCodeCodeColumn], err.Data[ExDataKey.SystemCodeValue]) +
					String.Format( "Symbol: {0}", err.Data[ExDataKey.PositionSymbol]);

				LastError = SystemCodeParser.ParsingError;
			} catch( Exception err)
			{
				GSE.Logger.LogException( err);
				GSE.Logger.LogError( "SETUP", "Encountered exception while parsing systemcode: " + err.Message);
				LastError = SystemCodeParser.ParsingError;
			}

			// Every failure path returns null. LastError tells which kind of failure occurred.
			return null;
		}

		/// <summary>
		/// Parses sumoconv
		/// </summary>
		private void ParseSumoConv( IList<SumoCode> lst, Dictionary<string, string> dict)
		{
			// A repeated Human key keeps the last ASCII value.
			foreach( SumoCode sumo in lst)
				dict[sumo.GetProperty("Human")] = sumo.GetProperty("ASCII");
		}

		/// <summary>
		/// Parse Unit conversions
		/// </summary>
		private IUnitConverter ParseUnitConverter( IList<SumoTable> tables)
		{
			// Conversions are added to the shared master instance, so a second parse adds to the
			// same converter. Rows come in runs: a unit row maps each column to a unit symbol,
			// then "conversion factor" rows give factors from the "in code" unit to each column.
			UnitConverter converter = UnitConverter.MasterInstance;
			Dictionary<string, string> symbols = new Dictionary<string, string>();
			foreach ( SumoTable table in tables) foreach( SumoCode sumo in table.GetCodeLines())
			{
				if ( sumo.GetProperty(ProcessCodeReader.Constants.ColumnName.VariableType) == "conversion factor")
				{
					// A factor row needs an earlier unit row that has an "in code" column,
					// otherwise the lookup throws.
					string sourceUnit = symbols["in code"];
					foreach( var item in symbols)
					{
						string value = sumo.GetProperty(item.Key);
						if ( value != null)
						{
							double conversion_factor = value.ToDouble();
							if ( Double.IsNaN( conversion_factor) == false)
								converter.Add( sourceUnit, item.Key, item.Value, conversion_factor);
						}
					}
				}
				else
				{
					// Each non-factor row replaces the previous unit set. Tag columns and the type
					// column are left out.
					symbols.Clear();
					foreach( string code_name in sumo.PropertyNames)
						if ( code_name.IsTag() == false && code_name != ProcessCodeReader.Constants.ColumnName.VariableType)
							symbols.Add(code_name, sumo.GetProperty(code_name));
				}
			}
			return converter;
		}
	}
}
