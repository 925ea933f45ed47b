/*
 * Describes one value column of an output table, along with the row and cell objects it reads.
 * Each OutputRow holds a dictionary from ColumnDescriptor to OutputCell, so a descriptor finds its
 * own cell with parameter.Cells[this] and then colours, formats or sorts that cell's value.
 * Numeric values are converted from the row's InCodeUnit to its CurrentUnit; GetStringValue and
 * GetSortingValue use the converter passed in, while GetColor uses UnitConverter.MasterInstance.
 * The cell's CType_e chooses the path: strings and booleans skip unit conversion, and NumOfTypes
 * marks a cell whose type was never set.
 */
using System;
using System.Collections.Generic;
using Sumo.Engine;
using Sumo.Support.Conversion;
using static Sumo.Support.DataManipulation.Constants;
using System.Drawing;
using Sumo.Support.DataManipulation;
using Sumo.GUI.Charts.Tables;

namespace Sumo.GUI.Basic.TableViews.OutputDescriptors
{
    /// <summary>
    /// Used as the key into each OutputRow.Cells, so every row shown must hold an entry for each
    /// column, or the dictionary indexer throws KeyNotFoundException.
    /// </summary>
    internal class ColumnDescriptor : DescriptorBase<OutputRow>
    {


        /// <summary>
        /// Set by the constructor and later replaced only through SetTitle; ToString and Title both
        /// return it.
        /// </summary>
        private string _title = "";

        public override bool Formatable
        {
            get
            {
                return true;
            }
        }

        public override string Title
        {
            get
            {
                return _title;
            }
        }

        public override bool CustomSort
        {
            get
            {
                return true;
            }
        }

        public ColumnDescriptor(string title, VariableItem reference, int index)
        {
            _title = title;
            Reference = reference;
            ColumnIndex = index;
        }

        public int ColumnIndex { get; set; }

        public VariableItem Reference { get; set; }
        public float StartX { get; set; }

        public float EndX { get; set; }

        /// <summary>
        /// Picks a background colour for this column's cell in the row; every case it cannot
        /// colour, including a failed conversion, yields Col_Transparent instead of throwing.
        /// </summary>
        public Color GetColor(OutputRow parameter)
        {
            if (parameter.Coloring == null)
                return SumoSettings.CommonColors.Col_Transparent;

            switch (parameter.Cells[this].Type)
            {
                case Sumo.Engine.CType_e.STRING:
                    return SumoSettings.CommonColors.Col_Transparent;
                case Sumo.Engine.CType_e.BOOL:
                    // Any nonzero value counts as true, so a BOOL cell holding 2 gets the same
                    // colour as one holding 1.
                    if (parameter.Cells[this].Value == 0)
                    {
                        return parameter.Coloring.GetColor(0);
                    }
                    else
                    {
                        return parameter.Coloring.GetColor(1);
                    }
                // NumOfTypes is the type a fresh OutputCell starts with, so a cell that was never
                // filled in stays uncoloured.
                case Sumo.Engine.CType_e.NumOfTypes:
                    return SumoSettings.CommonColors.Col_Transparent;
                default:
                    {
                        // NaN is checked before conversion, so an empty numeric cell stays
                        // uncoloured instead of reaching the colour scale.
                        if (Double.IsNaN(parameter.Cells[this].Value))
                        {
                            return SumoSettings.CommonColors.Col_Transparent;
                        }

                        Color color;
                        try
                        {
                            // This method has no converter parameter, so it uses the shared
                            // MasterInstance; the colour scale receives the value after conversion
                            // to CurrentUnit.
                            double value = UnitConverter.MasterInstance.FromInCode(
                                parameter.Cells[this].Value, parameter.CurrentUnit, parameter.InCodeUnit);

                            color = parameter.Coloring.GetColor(value);
                        }
                        catch (Exception)
                        {
                            //value is not in parameter.Coloring's range
                            color = SumoSettings.CommonColors.Col_Transparent;
                        }

                        return color;
                    }
            }
        }

        /// <summary>
        /// Turns the cell into display text: strings verbatim, booleans as translated true or
        /// false, unset cells as an empty string, and numbers converted to CurrentUnit and passed
        /// through the given formatter.
        /// </summary>
        public override string GetStringValue(OutputRow parameter, IFormatter format, IUnitConverter conv)
        {
            switch (parameter.Cells[this].Type)
            {
                case Sumo.Engine.CType_e.STRING:
                    return parameter.Cells[this].StringValue;
                case Sumo.Engine.CType_e.BOOL:
                    if (parameter.Cells[this].Value == 0)
                    {
                        return LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_FALSE");
                    }
                    else
                    {
                        return LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_TRUE");
                    }
                case Sumo.Engine.CType_e.NumOfTypes:
                    return "";
                default:
                    {
                        // NaN is returned as the literal text NaN before any conversion is
                        // attempted.
                        if (Double.IsNaN(parameter.Cells[this].Value))
                        {
                            return "NaN";
                        }

                        string returner;
                        try
                        {
                            // If conversion or formatting throws, the cell shows a translated
                            // error message naming both units instead of a number, so the row
                            // still renders.
                            double value = conv.FromInCode(
                                parameter.Cells[this].Value, parameter.CurrentUnit, parameter.InCodeUnit);

                            returner = format.Format(value);
                        }
                        catch (Exception)
                        {
                            returner = LanguageSupport.Instance().Translate("@ERROR_UNITCONVERSION_NOTAVAILABLE_VALUE",
                                DConv.ToSafeString(parameter.InCodeUnit), DConv.ToSafeString(parameter.CurrentUnit));
                        }

                        return returner;
                    }
            }
            
        }

        /// <summary>
        /// Sorts on the converted numeric value whatever the cell type; a failed conversion sorts
        /// as 0.0, so such rows group with real zeros.
        /// </summary>
        public override IComparable GetSortingValue(OutputRow parameter, IUnitConverter conv)
        {
            try
            {
                return (IComparable)conv.FromInCode(parameter.Cells[this].Value, parameter.CurrentUnit, parameter.InCodeUnit);
            }
            catch (Exception)
            {
                return (IComparable)0.0;
            }
        }

        public void SetTitle(String title)
        {
            _title = title;
        }


        public override int AutoSizeColumnMinWidth
        {
            get { return 20; }
        }

        public override string ToString()
        {
            return _title;
        }
    }

    /// <summary>
    /// One row of an output table: its cells keyed by column, the units used to convert every
    /// numeric cell, an optional colour scale, and layout coordinates.
    /// </summary>
    internal class OutputRow
    {
        public Dictionary<ColumnDescriptor, OutputCell> Cells { get; private set; }

        /// <summary>
        /// Starts as a DecimalFormatter with the variable's preferred decimals, or with 0 decimals
        /// when the parameterless constructor is used.
        /// </summary>
        public IFormatter Formatter { get; set; }

        public String InCodeUnit { get; set; }

        /// <summary>
        /// Holds either a unit name or the marker !!SystemDefault!!, which UnitDescriptor resolves
        /// through the converter before display.
        /// </summary>
        public String CurrentUnit { get; set; }

        public VariableItem Variable { get; set; }

        public float StartY { get; set; }

        public float EndY { get; set; }

        public string FormattedName { get; set; }
        /// <summary>
        /// Null turns colouring off: GetColor then returns transparent for every cell of the row.
        /// </summary>
        public CellColorConfig Coloring { get; set; }

        public float TransposedWidth { get; set; }

        /// <summary>
        /// var must not be null, because its PreferredDecimals is read here.
        /// </summary>
        public OutputRow(VariableItem var)
        {
            Cells = new Dictionary<ColumnDescriptor, OutputCell>();
            Variable = var;
            Formatter = new DecimalFormatter(var.PreferredDecimals);
            InCodeUnit = "?";
            CurrentUnit = "!!SystemDefault!!";
            Coloring = null;
            TransposedWidth = 100;
        }

        public OutputRow()
        {
            Cells = new Dictionary<ColumnDescriptor, OutputCell>();
            Formatter = new DecimalFormatter(0);
            InCodeUnit = "?";
            CurrentUnit = "!!SystemDefault!!";
            Coloring = null;
            TransposedWidth = 100;
        }
    }

    /// <summary>
    /// A single table cell; Type decides whether Value or StringValue carries the content.
    /// </summary>
    internal class OutputCell
    {

        public double Value { get; set; }

        public string StringValue { get; set; }

        public CType_e Type { get; set; }

        /// <summary>
        /// A new cell is unset: NaN value, empty text and type NumOfTypes, which GetColor and
        /// GetStringValue treat as blank and IsError ignores.
        /// </summary>
        public OutputCell()
        {
            Value = Double.NaN;
            StringValue = "";
            Type = CType_e.NumOfTypes;
        }


        /// <summary>
        /// Unset and string cells never count as errors; a BOOL cell errs unless it is exactly 0 or
        /// 1 (0.5 errs), and other types err on NaN or infinity.
        /// </summary>
        public bool IsError()
        {
            if (Type == CType_e.NumOfTypes)
            {
                return false;
            }

            if (Type == CType_e.STRING)
            {
                return false;
            }

            if (Type == CType_e.BOOL)
            {
                return !(Value == 0 || Value == 1);
            }
            return Double.IsNaN(Value) || Double.IsInfinity(Value);
        }
    }
}
