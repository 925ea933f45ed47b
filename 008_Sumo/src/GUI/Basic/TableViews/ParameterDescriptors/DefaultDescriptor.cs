/*
 * Supplies the column showing each parameter's default value in the current display unit. The
 * default is converted from the in-code unit and then printed by scalar type: integers and
 * dimensions in invariant culture, booleans as translated true or false, and anything else through
 * the column's formatter. A failed conversion shows a translated error message instead, and
 * sorting compares the converted default.
 */
using System;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using System.Globalization;

namespace Sumo.GUI.Basic.TableViews.ParameterDescriptors
{
    internal class DefaultDescriptor : DescriptorBase<TableViewParameter>
    {
        public static readonly DefaultDescriptor Instance = new DefaultDescriptor();

        private DefaultDescriptor() : base()
        {
            ColumnWidth = 100;
        }


        public override string Title
        {
            get { return "@TR_TABLEVIEW_HEADER_DEFAULT"; }
        }

        public override bool CustomSort
        {
            get
            {
                return true;
            }
        }

        public override string GetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv)
        {
            double dval = parameter.Default;

            // PlusOne defaults are shown one lower, so a stored default of 5 displays as 4; the
            // sorting value below uses the unshifted default.
            if (parameter.Tag.Rule.PlusOne)
            {
                dval -= 1.0;
            }

            try
            {
                double conved = conv.FromInCode(dval, parameter.CurrentUnit, parameter.InCodeUnit);
                if (parameter.Tag.Rule.ScalarType == ScalarType.Dimension ||
                    parameter.Tag.Rule.ScalarType == ScalarType.Int)
                {
                    return conved.ToString(CultureInfo.InvariantCulture);
                }
                else if (parameter.Tag.Rule.ScalarType == ScalarType.Bool)
                {
                    // Booleans are split at 0.5 after conversion, so 0.7 shows as true and 0.3 as
                    // false.
                    return conved > 0.5 ? LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_TRUE") : LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_FALSE");
                }
                else
                {
                    return format.Format(conved);
                }
            }
            catch (Exception)
            {
                //We should not be here
                return LanguageSupport.Instance().Translate("@ERROR_UNITCONVERSION_NOTAVAILABLE_VALUE",
                    DConv.ToSafeString(parameter.InCodeUnit), DConv.ToSafeString(parameter.CurrentUnit));
            }
        }

        public override IComparable GetSortingValue(TableViewParameter parameter, IUnitConverter conv)
        {
            try
            {
                return (IComparable)conv.FromInCode(parameter.Default, parameter.CurrentUnit, parameter.InCodeUnit);
            }
            catch (Exception)
            {
                return (IComparable)0.0;
            }
        }
    }
}
