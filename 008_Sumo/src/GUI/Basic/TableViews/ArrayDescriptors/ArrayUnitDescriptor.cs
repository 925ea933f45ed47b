/*
 * Shows an array row's display unit and lists the units it can switch to, translating between raw
 * unit names and the text in the list. The column reports Editable as false. The shared instance's
 * ShowComboBox flag decides whether it is drawn as a combo box or as text.
 */
using System.Collections.Generic;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;
using static Sumo.Support.DataManipulation.Constants;
using Sumo.GUI.Basic.TableViews;

namespace Sumo.GUI.Basic.TableViews.ArrayDescriptors
{
  internal class ArrayUnitDescriptor : DescriptorBase<ArrayRow>
	{
    public static readonly ArrayUnitDescriptor Instance = new ArrayUnitDescriptor();

    private ArrayUnitDescriptor()
    {
      ColumnWidth = 80;
      ShowComboBox = true;
    }

    public bool ShowComboBox { get; set; }

    public override string Title
    {
      get { return "@TR_TABLEVIEW_HEADER_UNIT"; }
    }

    public override ColumnType ColumnType
    {
      get
      {
        if (ShowComboBox)
          return ColumnType.ComboBox;
        else
          return ColumnType.Text;
      }
    }

    public override bool Editable
    {
      get { return false; }
    }

    public override string GetStringValue(ArrayRow parameter, IFormatter format, IUnitConverter conv)
    {
      // The "!!SystemDefault!!" marker is first resolved through the converter to the unit
      // currently chosen for the in-code unit. The name then passes through RemoveUnknown, and a
      // name with no translation is shown as it stands.
      var realUnit = parameter.CurrentUnit == "!!SystemDefault!!" ? conv.GetCurrentUnitForInCodeUnit(parameter.InCodeUnit) : parameter.CurrentUnit;
      var cleanUnit = UnitConversion.RemoveUnknown(realUnit);
      return LanguageSupport.Instance().TranslateEntryWithDefault(cleanUnit, cleanUnit);
    }

    public override List<string> GetComboBox(ArrayRow parameter, IUnitConverter conv)
    {
      List<string> result = new List<string>();
      foreach (string entry in conv.GetAvailableConversions(parameter.InCodeUnit))
      {
        result.Add(LanguageSupport.Instance().TranslateEntryWithDefault(entry, entry));
      }
      // The system-default entry is offered only when there are at least two conversions to choose
      // from.
      if (result.Count > 1)
      {
        result.Insert(0, LanguageSupport.Instance().Translate("@TR_UNITCONVERSION_SYSTEMDEFAULT"));
      }
      return result;
    }

    public override SetEvent SetStringValue(ArrayRow parameter, IFormatter format, IUnitConverter conv, string value)
    {
      if (value == LanguageSupport.Instance().Translate("@TR_UNITCONVERSION_SYSTEMDEFAULT"))
      {
        parameter.CurrentUnit = "";
      }
      else
      {
        // The chosen text is mapped back by translating each available raw unit and comparing.
        // When nothing matches, CurrentUnit keeps its old value, but UnitChanged is still
        // returned.
        foreach (string entry in conv.GetAvailableConversions(parameter.InCodeUnit))
        {
          if (LanguageSupport.Instance().TranslateEntryWithDefault(entry, entry) == value)
          {
            parameter.CurrentUnit = entry;
            break;
          }
        }
      }
      return SetEvent.UnitChanged;
    }
	}
}
