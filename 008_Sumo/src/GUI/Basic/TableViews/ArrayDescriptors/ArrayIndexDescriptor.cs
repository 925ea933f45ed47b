/*
 * Labels each array row with its owner's name and position, and sorts rows by the plain integer
 * Index, so ordering stays numeric whatever the label says.
 */
using System;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.GUI.Basic.TableViews;

namespace Sumo.GUI.Basic.TableViews.ArrayDescriptors
{
  internal class ArrayIndexDescriptor : DescriptorBase<ArrayRow>
  {
    public static readonly ArrayIndexDescriptor Instance = new ArrayIndexDescriptor();
    private ArrayIndexDescriptor()
    {
      ColumnWidth = 150;
    }

    public override string Title
    {
      get { return "@TR_TABLEVIEW_HEADER_INDEX"; }
    }

    public override int AutoSizeColumnMinWidth
    {
      get { return 20; }
    }

    public override bool CustomSort
    {
      get { return true; }
    }

    public override IComparable GetSortingValue(ArrayRow parameter, IUnitConverter conv)
    {
      return parameter.Index;
    }

    public override string GetStringValue(ArrayRow parameter, IFormatter format, IUnitConverter conv)
    {
        // Owner must be set. The Biofilm branch is taken only when the collection and its owning
        // unit both exist and the unit carries that attribute.
        if (parameter.Owner.Collection != null &&
          parameter.Owner.Collection.OwnerUnit != null &&
          parameter.Owner.Collection.OwnerUnit.Attributes.PULevelAttributes.ContainsKey("Biofilm")
          )
      {
        // Under Biofilm, index 1 is the bulk entry and later indices shift down by one, so index 3
        // reads "Name #2". Otherwise it reads "Name #3".
        if (parameter.Index > 1)
          return parameter.Name + " #" + (parameter.Index - 1).ToString();
        return parameter.Name + " " + LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_BULK");
      }
      return parameter.Name + " #" + parameter.Index.ToString();
    }
  }
}
