/*
 * Holds one column of imported time-series input. It ties a header to a parameter of a unit, of
 * the global model or of the plant-wide set, and keeps a list of values in native units. In the
 * base class, ParseTSVHeader sets WTable, OwnerUnit, OwnerModel, ParameterSymbol, ArrayIndex and
 * UnitConversion from a '..'-separated header, and Add then converts each text cell with that
 * conversion. GetTSVHeader and GetCoreHeader rebuild the same identity as a file header and as a
 * core variable name, and GetHostParameter finds the matching Parameter object. The ITTC_ members
 * show the column in a time table as a header row, a unit row and one row per value, while two
 * subclasses replace the value handling for date-time and millisecond time columns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sumo.Logic.Models;
using Sumo.Support.DataManipulation;
using Sumo.Plugins;
using System.Globalization;
using Sumo.Support.Conversion;
using AlriBex.Support;
using SumoGUITools.LightControls;

namespace Sumo.Logic.Plants
{
    class InputDataColumn : SumoGUITools.LightControls.ITimeTableColumn
    {
        public WorkingTable WTable { get; set; }

        /// <summary>
        /// Identifier of the unit the column belongs to, or -1 for none; ParseTSVHeader sets it and
        /// may reset it to -1 for a plant-wide parameter.
        /// </summary>
        public int OwnerUnit { get; set; }
        /// <summary>
        /// Unit identifier of the namespace the header was parsed in; ITTC_GetString adds a unit
        /// prefix to the header row only when OwnerUnit differs from it.
        /// </summary>
        public int TableOwnerUnit { get; set; }
        = -1;

        public Model OwnerModel { get; set; }

        public UnitConverter.Conversion UnitConversion { get; set; }
        public string ParameterSymbol { get; set; }
        /// <summary>
        /// Index taken from the brackets of an array parameter in the header, e.g. 3 for 'Xs[3]';
        /// GetTSVHeader writes it back unchanged, while GetCoreHeader shifts it.
        /// </summary>
        public int ArrayIndex { get; set; }

        public virtual int Count
        {
            get { return Data.Count; }
        }

        /// <summary>
        /// Values in native units; NaN marks a cell that did not parse. The date-time subclass
        /// keeps its own list instead.
        /// </summary>
        protected List<double> Data { get; set; }

        /// <summary>
        /// Result of the symbol lookup in ParseTSVHeader; its ToSymbol is the key used to fetch the
        /// parameter.
        /// </summary>
        public Sumo.Plugins.PUConverter.SymbolCompatibilty SymbolCompatibilty { get; private set; }

        /// <summary>
        /// Two extra rows come before the values: row 0 is the header and row 1 the unit, as laid
        /// out by ITTC_GetString.
        /// </summary>
        public int ITTC_Count
        {
            get { return Count + 2; }
        }

        string ittc_columnIndicator = "";

        public InputDataColumn()
        {
            Data = new List<double>();
            OwnerUnit = -1;
        }

        /// <summary>
        /// Scans every row from ITTC_GetString and keeps the longest text, padded with one space on
        /// each side. The result is stored in ittc_columnIndicator after the first call and
        /// returned as is from then on, so rows added later do not change it.
        /// </summary>
        public string ITTC_ColumnWidthIndicator()
        {
            if (ittc_columnIndicator != "")
            {
                return ittc_columnIndicator;
            }
            for (int i = 0; i < ITTC_Count; i++)
            {
                string str = this.ITTC_GetString(i);
                {
                    if (ittc_columnIndicator.Length < str.Length)
                    {
                        ittc_columnIndicator = this.ITTC_GetString(i);
                    }
                }
            }

            ittc_columnIndicator = " " + ittc_columnIndicator + " ";
            return ittc_columnIndicator;
        }

        /// <summary>
        /// Converts the stored native value back to the display unit and formats it; NaN cells show
        /// as '?'.
        /// </summary>
        public virtual string GetVisualString(int index)
        {
            if (!double.IsNaN(Data[index]))
            {
                return AlriBex.Support.SumoConverter.ToString(UnitConversion.ConvertFromNative(Data[index]));
            }
            return "?";
        }

        public virtual double GetNativeValue(int index)
        {
            return Data[index];
        }

        /// <summary>
        /// Text that SumoConverter cannot read yields NaN, which is stored without conversion so
        /// that GetVisualString later shows '?'. Any other value is converted from the column's
        /// unit into native units, so UnitConversion must already be set.
        /// </summary>
        public virtual void Add(string str)
        {
            double value = AlriBex.Support.SumoConverter.ToDouble(str, double.NaN);
            Data.Add((double.IsNaN(value) ? double.NaN : UnitConversion.ConvertToNative(value)));
        }

        /// <summary>
        /// Looks up the Parameter object this column feeds. With a known owner unit, a model-owned
        /// column returns the unit's CustomParameters entry for the model parameter and a
        /// unit-owned column returns the unit's own parameter, each null when absent. Otherwise the
        /// model's parameter is tried, and the plant-wide one only when neither unit nor model is
        /// set.
        /// </summary>
        public virtual Sumo.Support.DataManipulation.Parameter GetHostParameter()
        {
            string symbol = ParameterSymbol;
            if (OwnerUnit != -1 && WTable.Units.ContainsKey(OwnerUnit))
            {
                if (OwnerModel != null)
                {
                    // EnsureLoaded runs before the symbol lookup so the model's parameter table is
                    // filled.
                    OwnerModel.EnsureLoaded();
                    ProcUnit unit = WTable.Units[OwnerUnit];
                    if (OwnerModel.Parameters.ParameterBySymbol.ContainsKey(symbol))
                    {
                        Sumo.Support.DataManipulation.Parameter param = OwnerModel.Parameters.ParameterBySymbol[symbol];
                        if (unit.CustomParameters.ContainsKey(param))
                        {
                            return unit.CustomParameters[param];
                        }
                    }
                    return null;
                }
                else
                {
                    ProcUnit unit = WTable.Units[OwnerUnit];
                    if (unit.Parameters.ParameterBySymbol.ContainsKey(symbol))
                    {
                        return unit.Parameters.ParameterBySymbol[symbol];
                    }
                    return null;
                }
            }

            if (OwnerModel != null)
            {
                OwnerModel.EnsureLoaded();
                if (OwnerModel.Parameters.ParameterBySymbol.ContainsKey(symbol))
                {
                    return OwnerModel.Parameters.ParameterBySymbol[symbol];
                }
            }

            // An OwnerUnit that is set but not found in WTable.Units ends here with null, since
            // the plant-wide lookup needs OwnerUnit below zero.
            if (OwnerUnit < 0 && OwnerModel == null)
            {
                if (WTable.Plantwide.Parameters.ParameterBySymbol.ContainsKey(symbol))
                {
                    return WTable.Plantwide.Parameters.ParameterBySymbol[symbol];
                }
            }

            return null;
        }

        /// <summary>
        /// Rejoins args from offset on with the delimiter, so any '..' that belonged to the
        /// parameter name is restored; args must hold at least offset+1 items.
        /// </summary>
        private static string JoinUp(string[] args, int offset, string delimiter)
        {
            int i = offset;
            StringBuilder sb = new StringBuilder();
            sb.Append(args[i]);
            ++i;
            for (; i < args.Length; i++)
            {
                sb.Append(delimiter);
                sb.Append(args[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses a header such as 'Unit..Symbol' or 'Model..Symbol[3]' relative to nameSpace and
        /// fills the column's identity. It returns the matched Parameter, or null when nothing
        /// matches or the header names a whole array.
        /// </summary>
        public Parameter ParseTSVHeader(WorkingTable wtable, ProcUnit nameSpace, string header)
        {

            string[] delimiter = new string[]{".."};
            // Both start as the namespace unit; TableOwnerUnit keeps that value while OwnerUnit
            // may change below.
            TableOwnerUnit = OwnerUnit = nameSpace.Identifier;
            WTable = wtable;
            string[] names = header.Split(delimiter, StringSplitOptions.None);

            int offset = 0;
            // The last segment is never consumed here, so it always stays part of the parameter
            // name. A segment naming a model is taken as the owner model once, and any other
            // segment is looked up as a unit by visible name. Since OwnerUnit was just set from
            // nameSpace, that unit lookup happens only when nameSpace.Identifier is -1. The loop
            // stops at the first segment that is neither, leaving offset on it.
            for (offset = 0; offset < names.Length-1; offset++)
            {
                if (OwnerModel == null)
                {
                    Model m = ModelPalette.Instance().GetModel(names[offset]);
                    if (m != null)
                    {
                        OwnerModel = m;
                        continue;
                    }
                }

                if (OwnerUnit != -1)
                {
                    break; //Only two allowed
                }

                ProcUnit unit = wtable.GetUnitByVisibleName(names[offset]);
                if (unit == null)
                {
                    break;
                }
                OwnerUnit = unit.Identifier;
            }

            string parameter = JoinUp(names, offset, delimiter[0]);
            if (parameter.EndsWith("[]"))
            {
                return null; //dynamic addition can't be at whole array level.
            }

            // Splits 'Xs[3]' into ArrayIndex 3 and symbol 'Xs[]': pos is 2 and the substring from
            // 3 of length 5-2-2=1 is '3'. If the index does not convert, the exception is logged
            // and the parameter keeps its bracketed form.
            if (parameter.EndsWith("]"))
            {
                int pos = parameter.IndexOf("[");
                if (pos >= 0)
                {
                    try
                    {
                        ArrayIndex = SumoConverter.ToInt(parameter.Substring(pos + 1, parameter.Length - pos - 2));
                        parameter = parameter.Substring(0, pos) + "[]";
                    }
                    catch (Exception e)
                    {
                        GSE.Logger.LogException(e);
                    }
                }
            }

            // Resolution order is the owner model, then the owner unit after its parameters are
            // refreshed, then the plant-wide set. Each successful step sets ParameterSymbol and a
            // conversion that has the parameter's unit on both sides and factor 1.0.
            Parameter param = null;
            if (OwnerModel != null)
            {
                OwnerModel.EnsureLoaded();
                SymbolCompatibilty = PluginList.PUConverter.GetSymbol(parameter, OwnerModel.Parameters.ParameterBySymbol);
                if (SymbolCompatibilty != null)
                {
                    param = OwnerModel.Parameters.ParameterBySymbol[SymbolCompatibilty.ToSymbol];
                    ParameterSymbol = OwnerModel.Parameters.ParameterBySymbol[SymbolCompatibilty.ToSymbol].Symbol;
                    UnitConversion = new UnitConverter.Conversion(OwnerModel.Parameters.ParameterBySymbol[SymbolCompatibilty.ToSymbol].Unit, OwnerModel.Parameters.ParameterBySymbol[SymbolCompatibilty.ToSymbol].Unit, "", 1.0);
                }
            }

            if (param == null && OwnerUnit != -1)
            {
                ProcUnit unit = WTable.Units[OwnerUnit];
                GSE.UnitExpander.UpdateUnitParameters(WTable, unit);
                SymbolCompatibilty = PluginList.PUConverter.GetSymbol(parameter, unit.Parameters.ParameterBySymbol);
                if (SymbolCompatibilty != null)
                {
                    param = unit.Parameters.ParameterBySymbol[SymbolCompatibilty.ToSymbol];
                    ParameterSymbol = unit.Parameters.ParameterBySymbol[SymbolCompatibilty.ToSymbol].Symbol;
                    UnitConversion = new UnitConverter.Conversion(unit.Parameters.ParameterBySymbol[SymbolCompatibilty.ToSymbol].Unit, unit.Parameters.ParameterBySymbol[SymbolCompatibilty.ToSymbol].Unit, "", 1.0);
                }
            }

            // The plant-wide fallback applies only when parsing in the plant-wide namespace. It
            // matches the symbol exactly without GetSymbol and clears OwnerUnit and OwnerModel, so
            // later lookups treat the column as plant-wide.
            if (param == null && nameSpace == WTable.Plantwide)
            {
                GSE.UnitExpander.UpdatePlantwideParameters(WTable);
                if (WTable.Plantwide.Parameters.ParameterBySymbol.ContainsKey(parameter))
                {
                    param = WTable.Plantwide.Parameters.ParameterBySymbol[parameter];
                    OwnerUnit = -1;
                    OwnerModel = null;
                    SymbolCompatibilty = new Sumo.Plugins.PUConverter.SymbolCompatibilty(parameter, parameter, "", "");
                    ParameterSymbol = WTable.Plantwide.Parameters.ParameterBySymbol[parameter].Symbol;
                    UnitConversion = new UnitConverter.Conversion(WTable.Plantwide.Parameters.ParameterBySymbol[parameter].Unit, WTable.Plantwide.Parameters.ParameterBySymbol[parameter].Unit, "", 1.0);
                }
            }
                    
            return param;
        }

        /// <summary>
        /// Rebuilds the header ParseTSVHeader reads: 'UnitName..Symbol', 'ModelName..Symbol' or a
        /// bare plant-wide symbol, with '[]' turned back into the array index. Returns an empty
        /// string whenever the owner unit, the model (which must be the table's global model) or
        /// the symbol cannot be found.
        /// </summary>
        public virtual string GetTSVHeader(string nameSpace)
        {
            string firstPart = "";
            string paramName = "";
            if (OwnerUnit != -1)
            {
                if (WTable.Units.ContainsKey(OwnerUnit))
                {
                    ProcUnit unit = WTable.Units[OwnerUnit];
                    firstPart += unit.VisibleName + "..";
                    if (OwnerModel == null)
                    {
                        if (unit.Parameters.ParameterBySymbol.ContainsKey(ParameterSymbol))
                        {
                            paramName = unit.Parameters.ParameterBySymbol[ParameterSymbol].Symbol;
                        }
                        else
                        {
                            return "";
                        }                        
                    }
                }
                else
                {
                    return "";
                }
            }

            if (OwnerModel != null)
            {
                if (OwnerModel == WTable.GlobalModel)
                {
                    firstPart += OwnerModel.Name + "..";
                    if (OwnerModel.Parameters.ParameterBySymbol.ContainsKey(ParameterSymbol))
                    {
                        paramName = OwnerModel.Parameters.ParameterBySymbol[ParameterSymbol].Symbol;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }                
            }

            if (OwnerModel == null && OwnerUnit == -1)
            {
                if (WTable.Plantwide.Parameters.ParameterBySymbol.ContainsKey(ParameterSymbol))
                {
                    paramName = ParameterSymbol;
                }
                else
                {
                    return ""; 
                }
            }


            if(paramName.EndsWith("[]"))
            {
                paramName = paramName.Replace("[]", string.Format("[{0}]", ArrayIndex));
            }

            firstPart = firstPart + paramName;
            // Removes every 'nameSpace..' occurrence, so within unit R1 the header 'R1..Xs[3]'
            // becomes 'Xs[3]'.
            if (!string.IsNullOrEmpty(nameSpace))
            {
                firstPart = firstPart.Replace(nameSpace + "..", "");
            }
            return firstPart;
        }

        /// <summary>
        /// Builds the core variable name from 'Sumo__Plant__', then the unit's calculated name and
        /// '__' for a non-plant-wide unit, then 'param__' and the symbol, with the model name in
        /// front when the column is owned by the global model. The result passes through
        /// HumanToAsciiConversion. Returns empty when the unit lacks the symbol or the model is not
        /// the global one.
        /// </summary>
        public virtual string GetCoreHeader()
        {
            string firstPart = "Sumo__Plant__";
            string parameter = ParameterSymbol;
            if (WTable.Units.ContainsKey(OwnerUnit) && !WTable.IsPlantwide(WTable.Units[OwnerUnit]))
            {
                ProcUnit unit = WTable.Units[OwnerUnit];
                firstPart = firstPart + unit.CalculatedSumoName + "__";
                if (OwnerModel == null && !unit.Parameters.ParameterBySymbol.ContainsKey(ParameterSymbol))
                {
                    return "";
                }
            }

            if (OwnerModel != null)
            {
                if (OwnerModel == WTable.GlobalModel)
                {
                    if (OwnerModel.Parameters.ParameterBySymbol.ContainsKey(ParameterSymbol))
                    {
                        parameter = OwnerModel.Name + "__" + OwnerModel.Parameters.ParameterBySymbol[ParameterSymbol].Symbol;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }                
            }
                        
            firstPart = firstPart + "param__" + parameter;
            firstPart = HumanToAsciiConversion.Translate(firstPart, "_");

            // Array parameters get the index in parentheses, one lower than ArrayIndex except for
            // units whose Biofilm attribute is set: ArrayIndex 3 gives '(2)', or '(3)' for a
            // biofilm unit. The check uses the untranslated symbol, so it still sees the '[]'.
            int arrayIndex = ArrayIndex - 1;
            if (parameter.EndsWith("[]"))
            {
                if (OwnerUnit != -1 && WTable.Units[OwnerUnit].Attributes.GetAttributeValue("Biofilm") == AttributePresent.True)
                {
                    ++arrayIndex;
                }
                firstPart += string.Format("({0})", arrayIndex);
            }

            return firstPart;
        }

        /// <summary>
        /// Row 0 is the header, with the owner unit's visible name in front when it is not the unit
        /// the table was parsed for, and any '[]' replaced by the index. Row 1 is the current unit,
        /// and later rows are values shifted by two.
        /// </summary>
        public virtual string ITTC_GetString(int index)
        {
            if (index == 0)
            {
                string puPrefix = "";
                if (TableOwnerUnit != OwnerUnit)
                {
                    puPrefix = GSE.WorkingTable.Units[OwnerUnit].VisibleName + "..";
                }
                return puPrefix + (ParameterSymbol.EndsWith("[]") ? ParameterSymbol.Replace("[]", string.Format("[{0}]", ArrayIndex.ToString())) : ParameterSymbol);
            }
            else if (index == 1)
            {
                return UnitConversion.CurrentUnit;
            }
            return GetVisualString(index - 2);
        }

        /// <summary>
        /// Only the header row uses the table's header style.
        /// </summary>
        public CellStyle ITTC_GetStyle(TimeTable t, int index)
        {
            if(index == 0)
            {
                return t.HeaderStyle;
            }
            return t.NormalStyle;
        }
    }

    /// <summary>
    /// Date-time column: parsed dates are kept in _dateTimes rather than Data, and their native
    /// value is milliseconds from the simulation start time.
    /// </summary>
    class InputDataDateTimeColumn : InputDataColumn
    {
        List<DateTime> _dateTimes = new List<DateTime>();
        
        public InputDataDateTimeColumn()
        {
            ParameterSymbol = "DateTime";
            UnitConversion = UnitConverter.MasterInstance.GetConversion("date", "date");
        }

        public override int Count
        {
            get { return _dateTimes.Count; }
        }

        public override string GetTSVHeader(string nameSpace)
        {
            return "DateTime";
        }

        public override string GetCoreHeader()
        {
            return "msecs";
        }

        /// <summary>
        /// Display format; Add replaces it with the conversion's in-code unit when that is not
        /// 'date', so values show in the format they were read with.
        /// </summary>
        string format = "yyyy.MM.dd HH:mm:ss.fff";

        public override Parameter GetHostParameter()
        {
            return null;
        }

        public override string ITTC_GetString(int index)
        {
            if (index == 0)
            {
                return ParameterSymbol;
            }
            else if (index == 1)
            {
                return UnitConversion.CurrentUnit;
            }
            return GetVisualString(index - 2);
        }

        /// <summary>
        /// With the 'date' unit the text is parsed by DateTime.Parse under the current culture;
        /// otherwise the in-code unit serves as the exact pattern, read with the invariant culture.
        /// Any parse failure stores DateTime.MinValue as a marker for a missing value.
        /// </summary>
        public override void Add(string str)
        {
            try
            {
                DateTime dt;
                if(UnitConversion.InCodeUnit == "date")
                {
                    dt = DateTime.Parse(str);
                }
                else
                {
                    format = UnitConversion.InCodeUnit;
                    dt = DateTime.ParseExact(str, format, CultureInfo.InvariantCulture);
                }

                _dateTimes.Add(dt);
            }
            catch (Exception)
            {
                _dateTimes.Add(DateTime.MinValue);
            }
        }

        /// <summary>
        /// MinValue cells give NaN; others give the signed millisecond distance from
        /// GSE.Simulate.StartTime, negative for earlier dates.
        /// </summary>
        public override double GetNativeValue(int index)
        {
            if (_dateTimes[index] == DateTime.MinValue)
            {
                return double.NaN;
            }
            return (_dateTimes[index] - GSE.Simulate.StartTime).TotalMilliseconds;           
        }

        public override string GetVisualString(int index)
        {
            if (_dateTimes[index] == DateTime.MinValue)
            {
                return "?";
            }
            return _dateTimes[index].ToString(format);
        }
    }
    
    /// <summary>
    /// Time column in milliseconds with no host parameter and a fixed header.
    /// </summary>
    class InputDataTimeColumn : InputDataColumn
    {
        public InputDataTimeColumn()
        {
            ParameterSymbol = "Time";
            UnitConversion = UnitConverter.MasterInstance.GetConversion("ms", "ms");
        }

        public override string GetTSVHeader(string nameSpace)
        {
            return "Time";
        }

        public override string GetCoreHeader()
        {
            return "msecs";
        }

        /// <summary>
        /// With 'ms' as the in-code unit, the value is rounded by adding 0.5 and truncating: 1234.6
        /// gives 1235 and 1234.4 gives 1234. Other units return the stored value as is.
        /// </summary>
        public override double GetNativeValue(int index)
        {
            if(UnitConversion.InCodeUnit == "ms")
            {
                long rounded = (long)(Data[index] + 0.5);
                return rounded;
            }
            return Data[index];       
        }

        public override Parameter GetHostParameter()
        {
            return null;
        }

        public override string ITTC_GetString(int index)
        {
            if (index == 0)
            {
                return ParameterSymbol;
            }
            else if (index == 1)
            {
                return UnitConversion.CurrentUnit;
            }
            return GetVisualString(index - 2);
        }
    }
}
