/*
 * Provides the editable unit column for parameter tables. It shows a parameter's display unit,
 * offers the units it can convert to as a combo box, and writes the chosen unit back into
 * CurrentUnit. Choosing the system-default entry stores the "!!SystemDefault!!" marker, which is
 * resolved through the converter each time the cell is displayed. Copying a cell copies the same
 * translated text that is shown.
 */
using System.Collections.Generic;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;
using static Sumo.Support.DataManipulation.Constants;
using Sumo.GUI.Basic.TableViews;

namespace Sumo.GUI.Basic.TableViews.ParameterDescriptors
{
  internal class UnitDescriptor : DescriptorBase<TableViewParameter>
  {
    public static readonly UnitDescriptor Instance = new UnitDescriptor();
    private UnitDescriptor()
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
      get { return true; }
    }

    public override string GetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv)
    {
      // The resolved name passes through RemoveUnknown, and a name with no translation entry is
      // shown as it stands.
      var realUnit = parameter.CurrentUnit == "!!SystemDefault!!" ? conv.GetCurrentUnitForInCodeUnit(parameter.InCodeUnit) : parameter.CurrentUnit;
      var cleanUnit = UnitConversion.RemoveUnknown(realUnit);
      return LanguageSupport.Instance().TranslateEntryWithDefault(cleanUnit, cleanUnit);
    }

    public override string CopyTitle()
    {
      return LanguageSupport.Instance().Translate("@TR_GUI_LABEL_MENUITEM_COPY");
    }

    public override string GetCopyContent(TableViewParameter parameter, IFormatter format, IUnitConverter conv)
    {
      return this.GetStringValue(parameter, format, conv);
    }

    public override List<string> GetComboBox(TableViewParameter parameter, IUnitConverter conv)
    {
      List<string> result = new List<string>();
      foreach (string entry in conv.GetAvailableConversions(parameter.InCodeUnit))
      {
        result.Add(LanguageSupport.Instance().TranslateEntryWithDefault(entry, entry));
      }
      // With only one available conversion there is nothing to choose, so the system-default entry
      // is left out.
      if (result.Count > 1)
      {
        result.Insert(0, LanguageSupport.Instance().Translate("@TR_UNITCONVERSION_SYSTEMDEFAULT"));
      }
      return result;
    }

    public override SetEvent SetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv, string value)
    {
      if (value == LanguageSupport.Instance().Translate("@TR_UNITCONVERSION_SYSTEMDEFAULT"))
      {
        parameter.CurrentUnit = "!!SystemDefault!!";
      }
      else
      {
        // The translated list text is matched back to its raw unit name. Text that matches nothing
        // leaves CurrentUnit unchanged, though UnitChanged is still returned.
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
