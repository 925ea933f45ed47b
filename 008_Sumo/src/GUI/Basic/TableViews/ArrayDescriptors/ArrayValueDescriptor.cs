/*
 * Singleton descriptor for the editable value column of an ArrayRow table. Values are stored in an
 * in-code unit and converted to and from the row's current unit for display, editing and sorting.
 * Edits are refused when the units cannot be converted, or when the owner's rule is marked static
 * while the engine is running. The same condition greys the cell out in ColorScheme. Entering text
 * with more decimal places than the formatter shows can widen the formatter and report a format
 * change.
 */
using System;
using System.Windows.Forms;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using AlriBex.Support;

namespace Sumo.GUI.Basic.TableViews.ArrayDescriptors
{
    class ArrayValueDescriptor : DescriptorBase<ArrayRow>
    {
        public static readonly ArrayValueDescriptor Instance= new ArrayValueDescriptor();
        private ArrayValueDescriptor()
        {
            ColumnWidth = 100;
        }
        public override string Title
        {
            get { return "@TR_TABLEVIEW_HEADER_VALUE";
            }
        }
        public override bool Editable
        {
            get { return true; }
        }
        public override bool Formatable
        {
            get { return true; }
        }
        public override bool CustomSort
        {
            get { return true; }
        }
        public override ColumnType ColumnType
        {
            get { return ColumnType.Text; }
        }
        /// <summary>
        /// Converts the stored value into the row's current unit before formatting. Any exception
        /// during conversion or formatting yields a translated message naming both units, instead
        /// of a number.
        /// </summary>
        public override string GetStringValue(ArrayRow parameter, IFormatter format, IUnitConverter conv)
        {
            try
            {
                var value = conv.FromInCode(parameter.Value, parameter.CurrentUnit, parameter.InCodeUnit);
                return format.Format(value);
            }
            catch (Exception)
            {
                return LanguageSupport.Instance().Translate("@ERROR_UNITCONVERSION_NOTAVAILABLE_VALUE", new[]
                {
                    parameter.InCodeUnit.ToSafeString(), parameter.CurrentUnit.ToSafeString()
                });
                
            }
        }

        /// <summary>
        /// Wraps the project converter. Any exception it throws becomes a false result with parsed
        /// set to 0.
        /// </summary>
        bool DoubleTryParse(string value, out double parsed)
        {
            try
            {
                parsed = SumoConverter.ToDouble(value);
                return true;
            }
            catch (Exception e)
            {
                parsed = 0;
                return false;
            }
        }

        public override SetEvent SetStringValue(ArrayRow parameter, IFormatter format, IUnitConverter conv,
            string value)
        {
            double val = 0;
            if (!conv.CanConvert(parameter.InCodeUnit, parameter.CurrentUnit))
            {
                return SetEvent.Failed;
            }

            // Edits to a static-ruled parameter are refused only while the engine runs. The user
            // is told why, and nothing is changed.
            if (!string.IsNullOrEmpty(parameter.Owner.Rule.Static) && GSE.Engine.IsRunning)
            {
                val = parameter.Value;
                SumoMessageBox.Show(LanguageSupport.Instance()
                        .Translate("@ERROR_DATAINPUT_PARAMETERSTATIC_" + parameter.Owner.Rule.Static),
                    LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"),
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return SetEvent.Failed;
            }

            // Clearing the cell restores the row's default value instead of failing to parse.
            if (value == "")
            {
                parameter.Value = parameter.Default;
                return SetEvent.ValueChanged;
            }
            var okparsed = DoubleTryParse(value, out val);
            if (okparsed)
            {
                if(parameter.CurrentUnit == "!!SystemDefault!!")
                    conv.GetCurrentUnitForInCodeUnit(parameter.InCodeUnit);
                // The typed number is taken to be in the current unit and is stored back in the
                // in-code unit.
                val = conv.ToInCode(val, parameter.CurrentUnit, parameter.InCodeUnit);
                parameter.Value = val;
                // Format change.
                var ix = value.IndexOf(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                int dec = format.Decimals;
                // ix counts the separator and every character after it. For "1.2345" the separator
                // is at index 1 and the length is 6, so ix = 5.
                ix = ix >= 0 ? value.Length - ix : 0;

                // The formatter is widened to ix decimals, and trailing zeros before any exponent
                // 'E' are trimmed. For example, if the text ends in one zero, Decimals drops by
                // one. If the result would fall below the old setting, the old setting is kept and
                // only ValueChanged is reported.
                if (ix > dec)
                {
                    format.Decimals = ix;
                    var sss = format.Format(conv.FromInCode(parameter.Value, parameter.CurrentUnit, parameter.InCodeUnit));
                    ix = sss.IndexOf('E');

                    ix = ix < 0 ? sss.Length - 1 : ix - 1;
                    int zc=0;
                    while (ix > 0  && sss[ix]=='0') { ix--; zc++;}
                    format.Decimals -= zc;
                    if (format.Decimals < dec)
                        format.Decimals = dec;
                    else
                        return SetEvent.ValueChanged | SetEvent.FormatChanged;
                }
                return SetEvent.ValueChanged;
            }
            return SetEvent.Failed;
        }

        /// <summary>
        /// Sorts on the value in the current unit. Rows whose conversion throws sort as 0.0.
        /// </summary>
        public override IComparable GetSortingValue(ArrayRow parameter, IUnitConverter conv)
        {
            try
            {
                return conv.FromInCode(parameter.Value, parameter.CurrentUnit, parameter.InCodeUnit);
            }
            catch (Exception)
            {
                return 0.0;
                
            }
        }

        public override STVColorScheme ColorScheme(ArrayRow parameter)
        {
            if (!string.IsNullOrEmpty(parameter.Owner.Rule.Static) && GSE.Engine.IsRunning)
            {
                return STVColorScheme.Disabled;
            }
            return STVColorScheme.Normal;
        }

        /// <summary>
        /// A cell is highlighted whenever its value differs from the row's default.
        /// </summary>
        public override bool Highlighted(ArrayRow parameter)
        {
            return !(parameter.Default == parameter.Value);
        }
    }
}
