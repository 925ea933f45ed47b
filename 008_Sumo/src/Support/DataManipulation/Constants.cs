using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;
using SumoGUITools;
using SumoGUITools.Support;
using Sumo.Support.Conversion;
using System.Collections.Generic;

namespace Sumo.Support.DataManipulation
{
	internal static class Constants
	{
        /// <summary> Versioning constants.	
        /// </summary>
        public static class Versioning
        {
			public const string VersionNumber = "26.1.1";

			public const string MainVersion = "26";

            /// <summary> String setting the kind of the application.
            /// </summary>
			public const string AppType = "Calsatia";

            /// <summary> String setting the extension of the project file.
            /// </summary>
			public const string Extension = "mizu";

            /// <summary> String setting the type of the application. <br />
            /// Other possible values: "SumoMicroLab", "SumoViewer", "SumoMicroLabDemo".
            /// </summary>
			public const string AppName = "CALSATIA";

            /// <summary> Registry version number for registry settings in HKEY_CURRENT_USER. <br />
            /// Other possible values: "SUMOViewer2015".
            /// </summary>
			public const string RegistryVersion = "Calsatia26";

            /// <summary> Application Data version number. <br />
            /// Other possible values: "SUMOViewer2015".
            /// </summary>
			public const string AppDataVersion = "Calsatia26";
			public const string ProjectVersion = "1";

            /// <summary> Plant version number and resource identifier.
            /// </summary>
			public const string PlantVersion = "4.3";
			/// <summary>
			/// Mutable, unlike the constants around it, so it can be assigned at run time.
			/// </summary>
			public static string PlantwideTemplateMD5 = "";

            /// <summary>
            /// Captures the first two number groups and the character after them, e.g. "26.1." from
            /// "26.1.1", dropping the last group.
            /// </summary>
            public static Regex VersionRegex = new Regex(@"(\d+\.\d+.)\d+", RegexOptions.Compiled);
        }

		/// <summary>
		/// The static constructor gives fallback values; DPICheck replaces them with measurements
		/// from the actual Graphics once a handler is available.
		/// </summary>
		public static class DPI
		{
			public static float DefaultFontHeight = 10;
			public static float DPIScale=1;
			public static Font BoldFont=null;
			public static Font BoldMenuFont=null;

			static DPI()
			{
				DefaultFontHeight = TextRenderer.MeasureText("10000.0",GUIUtility.DefaultFont).Height;
				BoldFont=new Font(GUIUtility.DefaultFont,FontStyle.Bold);
				BoldMenuFont=new Font(GUIUtility.MenuFont,FontStyle.Bold);
			}

			/// <summary>
			/// Order matters: DPIScale must be set before ScaleToDPI, which reads it. The bold
			/// fonts are rebuilt each call without disposing the previous ones.
			/// </summary>
			public static void DPICheck(DPIHandler dpi_handler,System.Drawing.Graphics gr)
			{
				DPIScale=dpi_handler.DPIRatio;

				// The sample is a wide scientific-notation number, so its width is enough room for
				// typical values in popups.
				SizeF s=gr.MeasureString("1.2345E-10",GUIUtility.DefaultFont);
                Constants.Popup.SpaceForNumbers = (int)s.Width;
                DefaultFontHeight = s.Height;

				BoldFont=new Font(GUIUtility.DefaultFont,FontStyle.Bold);
				BoldMenuFont=new Font(GUIUtility.MenuFont,FontStyle.Bold);
				SumoSettings.GUISettings.ScaleToDPI();
			}
		}

		public static class ParameterTables
		{
            /// <summary> PropertyModel column name for the symbol.
			public const string Symbol = "symbol";

            /// <summary> PropertyModel column name for element value.
            /// </summary>
			public const string Value = "value";

            /// <summary> PropertyModel column name for the behaviour of the element.
            /// </summary>
			public const string Handling = "handling";

            /// <summary> PropertyModel column name for the name of the element in orig2.
            /// </summary>
			public const string Name = "name";

            /// <summary> PropertyModel column name for the state variable which controls this parameter (if any).
            /// </summary>
			public const string StateVariable = "statevariable";
			public const string Data = "data";



			/// <summary>
			/// Greedy: for "a[1][2]" this captures "1][2".
			/// </summary>
			public static readonly Regex ArrayRegex=new Regex(@"\[(.*)\]",RegexOptions.Compiled);
			/// <summary>
			/// Captures only the last bracketed index, e.g. "2" from "a[1][2]".
			/// </summary>
			public static readonly Regex ArrayElementRegex=new Regex(@"\[([^\]]+)\]$",RegexOptions.Compiled);
			public static readonly Regex ParamValue=new Regex(@"^((value.*)|(default.*))$",RegexOptions.Compiled);
			public static readonly Regex SymbolKey=new Regex(@"^symbol$",RegexOptions.Compiled);
			public static readonly Regex ArrayHeaderElementRegex=new Regex(@"^(default|expression)\s+([^(]+)$",RegexOptions.Compiled);
			/// <summary>
			/// Matches headers like "default x (1 to 5)", capturing the kind, the start number and
			/// the end text.
			/// </summary>
			public static readonly Regex ArrayHeaderIntervalRegex=new Regex(@"^(default|expression)\s+[^\s]+\s*\(([0-9]+)\s+to\s+([^)]+)\s*\)$",RegexOptions.Compiled);
			/// <summary>
			/// Variant whose start is a tail offset such as "n-2", e.g. "expression x (n-2 to n)".
			/// </summary>
			public static readonly Regex ArrayHeaderTailIntervalRegex=new Regex(@"^(default|expression)\s+[^\s]+\s*\(([^\-\)]+\-[0-9]+)\s+to\s+([^)]+)\s*\)$",RegexOptions.Compiled);
		}
		// Members of the procunit property model
		public static class ProcUnit
		{
            /// <summary> Model column name for the unit name.
			public const string Name = "name";

            /// <summary> Column with a value indicating, what kind of a unit it is.
            /// </summary>
			public const string CompName = "class";

            /// <summary> Model column name for the unit's left position.
            /// </summary>
			public const string Left = "left";

            /// <summary> Model column name for the unit's top position.
            /// </summary>
			public const string Top = "top";

            /// <summary> Model column name for the flag indicating whether the unit should be rotated 90° CW.
            /// </summary>
			public const string Rotates = "rotates";

            /// <summary> Model column name for the flag indicating whether the unit should be horizontally mirrored.
            /// </summary>
			public const string HMirror = "horizontalmirror";

            /// <summary> Model column name for the flag indicating whether the unit should be vertically mirrored.
            /// </summary>
			public const string VMirror = "verticalmirror";

            /// <summary> Model column name for the flag indicating whether a name has to be shown.
            /// </summary>
			public const string ShowName = "showname";
			public const string ModelParameter = "modelparameter";
			public const string CustomModelParameter = "custommodelparameter";

            /// <summary> Procunit column name for the unit attribute.
            /// </summary>
			public const string Attribute = "attribute";

            /// <summary> Model column name for the name of the input data file.
            /// </summary>
			public const string InputDataTable = "inputdata";
			public const string Label = "label";
			public const string LabelVisible = "labelvisible";
			public const string CenterX = "centerx";
			public const string CenterY = "centery";

            /// <summary> Value used, when no unit has a concrete id assigned.
            /// </summary>
			public const int NoUnitID = -9999;

            /// <summary> Regex for matching characters valid in a plant v4 procunit name.
            /// </summary>
			public static readonly Regex ValidCharsInPlantV4Name = new Regex(@"^[a-zA-Z0-9_]+$", RegexOptions.Compiled);
		}

		/// <summary>
		/// Constants for loading.
		/// </summary>
		public static class Loading
		{
			public const int CreateProjectDirectory = 1;
			public const int ExtractDataStart = 2;
	    	public const int ExtractDataLength = 40;
			public const int SetDataPath = 43;
			public const int InitializeProject = 44;
			public const int LoadingPlant = 45;
    		public const int LoadingLayout = 46;
	    	public const int LoadingModelOptions =47;
	    	public const int LoadingCharts = 48;
		    public const int SetTabs = 49;
		    public const int SetCharts = 50;
			public const int LoadModelDLLStart = 51;
			public const int LoadModelDLLLength = 46;
			public const int PopulateErrorBoard = 98;
		    public const int ApplyProjectSettings = 99;

            public const int LoadingFinished = 100;

			/// <summary>
			/// Matches a trailing suffix of digits and underscores such as ".20240101_1200", used
			/// to strip an autosave marker from a name.
			/// </summary>
			public static readonly Regex AutosaveSuffix=new Regex(@"\.[0-9_]+$",RegexOptions.Compiled);

			public static readonly Color TextColor=Color.FromArgb(36,56,150);
		}

        /// <summary> Constants related to popups.
        /// </summary>
        public static class Popup
        {
			public static float SpaceForNumbers=50F;
			public const float Margin = 5;
			public const float ShadowDist = 4;
			public const float ShadowClose = 4;

			/// <summary>
			/// TextRenderer measures here while DPICheck uses Graphics.MeasureString, so the two
			/// widths may differ slightly; the later call wins.
			/// </summary>
			static Popup()
			{
				Size s=TextRenderer.MeasureText("1.2345E-10",GUIUtility.DefaultFont);
				SpaceForNumbers=s.Width;
			}
		}

		/// <summary> Constants related to the TableChart.
		/// </summary>
		public static class TableChart
		{
            /// <summary> How much above a column line can a user select it.
			/// </summary>
			public const int ColumnLineSelectRadius = 5;

            /// <summary> Minimal width of a table column.
			/// </summary>
			public const int MinColumnWidth = 20;

            /// <summary> Speed of chart movement (when clink outside its area).
			/// </summary>
			public static int MoveSpeed = 20;

            /// <summary> Distance of click from chart limits still allowed to click.
			/// </summary>
			/// <remarks>When I click too close to chart limits, the chart may be moved to much to the other side, if I pick a series.</remarks>
			public static int MoveMargin = 20;

            /// <summary> How close to zero has a value to be regarded as zero value.
			/// </summary>
			public static double NegligibleLimit=1e-30;
		}

		/// <summary>
		/// Regexes are cached per name and never evicted. Not thread-safe: the dictionary is
		/// unguarded.
		/// </summary>
		public static class SVExtension
		{
			private static Dictionary<string, Regex> _matches=new Dictionary<string, Regex>(); 

            public static Regex RegexFor(string str)
			{
				if(!_matches.ContainsKey(str))
				{
					// Dots are escaped so the name matches literally. The name must then be
					// followed by end of string or by '[', whitespace, '.', '_' or ',' and the
					// rest. Other regex metacharacters in the name are not escaped, and there is
					// no start anchor.
					_matches[str]=new Regex(str.Replace(".","\\.")+@"([\[\s\._,].*|$)");
				}
				return _matches[str];
			}
		}

		/// <summary> Constants for unit conversion.
		/// </summary>
		public static class UnitConversion
		{
			public const string SystemDefault="!!SystemDefault!!";
			public const string Unknown="?";
			public const string MVUnit="MVunit";
			public const string CVUnit="CVunit";

            /// <summary>
            /// strip unknown ("?") unit as empty string from unit.
            /// </summary>
			public static string RemoveUnknown(string unit)
			{
				return unit=="?"?"":unit;
			}

			/// <summary>
			/// Returns an empty string for a missing conversion or unknown unit; the SystemDefault
			/// marker resolves to the master converter's current unit for the in-code unit.
			/// </summary>
			public static string ToText(UnitConverter.Conversion unit)
			{
				if(unit==null)
				{
					return ""; // We don't have the conversion...
				}
				if(unit.CurrentUnit=="?")
				{
					return "";
				}

				if(unit.CurrentUnit==SystemDefault)
				{
					return UnitConverter.MasterInstance.GetCurrentUnitForInCodeUnit(unit.InCodeUnit);
				}
				return unit.CurrentUnit;
			}

			/// <summary>
			/// 86,400,000 ms in a day; still well inside int range.
			/// </summary>
			public static readonly int DAY_TO_MS=24*60*60*1000;
			public static readonly int HOURS_TO_MS=60*60*1000;
			/// <summary>
			/// Splits a unit from a trailing integer exponent, e.g. "m-3" gives "m" and "-3"; "kg"
			/// gives "kg" and an empty exponent.
			/// </summary>
			public static readonly Regex UnitExpRegex=new Regex(@"^(.+?)(-?[0-9]*)$",RegexOptions.Compiled);
		}
		
		public static class CALLEMEX
		{
			/// <summary> The string used as handling, if the user clicks "default" in the shortcut handling
			/// dialogue.
			/// @notused
			/// @nolongerused Default value is now defined in the model+model_globals.h templates
			/// on compile-time. 
			/// </summary>
			public const string DefaultHandlingGUI="default";
			public const string NamespaceDelimiter="..";
			
			public static readonly Regex LanguageReplacer=new Regex(@"MODEL\.[^\.]*\.Name(\[\])?",RegexOptions.Compiled);
		}
		
		/// <summary>
		/// Distinct object instances used as tags; they are compared by reference, so only these
		/// instances identify a command kind.
		/// </summary>
		public static class UndoManager
		{
			public static readonly object ModelModifyingCommand=new object();
			public static readonly object PlantModifyingCommand=new object();
			public static readonly object ProjectModifyingCommand=new object();
			public static readonly object ControlModifyingCommand=new object();
			public static readonly object LayoutModifyCommand=new object();
		}
		
		public static class ImageConditions
		{
			public static readonly Regex Simulating=new Regex("Simulating",RegexOptions.Compiled);
			public static readonly Regex Modelling=new Regex("Modelling",RegexOptions.Compiled);
			public static readonly Regex RunningInMode=new Regex(@"Running\(([^\)]+)\)",RegexOptions.Compiled);
			public static readonly Regex ParameterCheck=new Regex(@"Parameter\s*\(([^\)]+)\)",RegexOptions.Compiled);
			public static readonly Regex VariableCheck=new Regex(@"Variable\s*\(([^\)]+)\)",RegexOptions.Compiled);
			/// <summary>
			/// Splits "a &lt;= b" into left side, comparator and right side; the repeated group
			/// captures only the last comparator character.
			/// </summary>
			public static readonly Regex ValueCheck=new Regex(@"([^\<\=\>]+)\s*([\<\=\>])+\s*([^\<\=\>]+)",RegexOptions.Compiled);
		}

		public static class Equations
		{
			public static readonly string NoVariable="not_a_variable";
		}
		
		public static class Core
		{
			/// <summary>
			/// Standardized plant namespaces.
			/// Model namespace is equal to unit's incode name.
			/// </summary>
			public const string NamespaceDelimiter="__";
			public const string PlantNamespace="Sumo__Plant__";
		}
		
		/// <summary> This class lists the reasons why a Core calculation has to be (re)done,
        /// with their respective priorities.
        /// </summary>
		/// <remarks>
		/// The priority of a recalculation request is the maximal value of 
		/// all the requests (not the last value).
		/// The higher the value, the higher the priority.
		/// </remarks>
		public static class IssuePriorities
		{
            /// <summary> Priority of a recalculation request caused by a chart changes.
			/// </summary>
			public const int Chart=0;
			
			public const int PlantWide=10;

            /// <summary>
			/// user action in PipeN2.
			/// </summary>
			public const int Pipe=90;
			
			/// <summary>
			/// user action in PU2 or changes of its properties.
			/// </summary>
			public const int ProcUnit=100;
			/// <summary>
			/// user action in DT3 Option tab.
			/// </summary>
			public const int ModelOptions=110;
			public const int Model=105;
			/// <summary>
			/// must be preserved high not to abort recalculation. 
			/// </summary>
			public const int SystemCode=110;
			
			public const int InputData=5;
		}
		
		public static class Keys
		{
			/// <summary>
			/// ASCII escape character, as seen in KeyPress key characters.
			/// </summary>
			public const char Esc=(char)27;
		}
		/// <summary> Constants for logging into the plugin log. </summary>
		public static class Logging
		{
            /// <summary> Format of the date in the 'file closed' messages. </summary>
			public const string CloseDateFormat="yyyyMMdd_HHmmssfff";

            /// <summary> Format of the date on the left side of log entries. </summary>
			public const string LogTimeStampFormat = "yyyy-MM-dd HH:mm:ss.fff";
        }

		public static class Logic
		{
			public const string Model = "model";
			public const string ProcUnit = "procunit";
		}

		public static class Sheets
		{
			public const string Components = "Components";
			public const string Parameters = "Parameters";
			public const string Species = "Species";
			public const string CalculatedVariables = "Calculated variables";
			public const string Ph = "pH";
		}

		/// <summary> Constants for the WorkingTable (PlantEditorWorkingTable).
		/// </summary>
		public static class WorkingTable 
		{
            /// <summary> Minimal zoom applied to PlantEditorWorkingTable.
			/// </summary>
			public const float MinZoom = 0.05F;

            /// <summary> Maximal zoom applied to PlantEditorWorkingTable.
			/// </summary>
			public const float MaxZoom = 8F;

            /// <summary> Minimal valid offset between the connector end and pipe to indicate a connection.
			/// </summary>
			public const float MinGrabDistance = 9F;
		}

        /// <summary> XML tags for XML resources.
        /// </summary>
        public static class XML
        {
			/// <summary> The opening tag start.
			/// </summary>
			public const string StartOpeningTag="<";

			/// <summary> The closing tag start.
			/// </summary>
			public const string StartClosingTag="</";

			/// <summary> The tag end.
			/// </summary>
			public const string EndTag=">\n";

			/// <summary> The tag end of a single tag (with no children).
			/// </summary>
			public const string EndTagSingle="/>\n";

			/// <summary> The id tag.
			/// </summary>
			public const string Id="id";

			/// <summary> The id tag, that contains an object key.
			/// </summary>
			public const string Key="key";

			/// <summary> The id tag, which contains an object value.
			/// </summary>
			public const string Value="value";

			/// <summary> The tag for checking MD5 of the data to which is appended.
			/// </summary>
			public const string MD5Check="md5check";
		}
    }
}
