/*
 * Provides the read-only column that shows each array row's default value in the row's current
 * unit, through one shared instance. The cell text and the sort key both come from converting the
 * row's Default out of its in-code unit. A failed conversion becomes a translated error text for
 * display and 0.0 for sorting.
 */
using System;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.TableViews;

namespace Sumo.GUI.Basic.TableViews.ArrayDescriptors
{
  internal class ArrayDefaultDescriptor : DescriptorBase<ArrayRow>
	{
    public static readonly ArrayDefaultDescriptor Instance = new ArrayDefaultDescriptor();
		private ArrayDefaultDescriptor()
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

    public override string GetStringValue(ArrayRow parameter, IFormatter format, IUnitConverter conv)
		{
      try
      {
        // Any exception from the converter or the formatter is caught below, so the cell shows a
        // message naming both units instead.
        return format.Format(conv.FromInCode(parameter.Default, parameter.CurrentUnit, parameter.InCodeUnit));
      }
      catch (Exception)
      {
        return LanguageSupport.Instance().Translate(
          "@ERROR_UNITCONVERSION_NOTAVAILABLE_VALUE",
          parameter.InCodeUnit,
          parameter.CurrentUnit);
      }
		}

    public override IComparable GetSortingValue(ArrayRow parameter, IUnitConverter conv)
    {
      try
      {
        return (IComparable)conv.FromInCode(parameter.Default, parameter.CurrentUnit, parameter.InCodeUnit);
      }
      catch (Exception)
      {
        // Rows whose unit cannot be converted sort as if their default were zero.
        return 0.0;
      }
    }
  }
}
