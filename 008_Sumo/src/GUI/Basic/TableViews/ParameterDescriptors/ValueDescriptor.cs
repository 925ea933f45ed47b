/*
 * Drives the main value column of parameter tables. It formats a scalar or an array for display,
 * parses and validates typed input, and reports sort keys, highlighting, error state, colours and
 * tooltips. Values are stored in the in-code unit, and PlusOne parameters are stored one higher
 * than they are shown. Three conditions make SetStringValue refuse input, make ColorScheme return
 * Disabled and choose the tooltip: unique control, a Static rule while the engine runs, and AOST.
 * A successful edit may widen the formatter's decimals and report FormatChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.TableViews.Interfaces;
using System.Globalization;
using Sumo.Support.Logging;
using AlriBex.Support;
using Sumo.GUI.Basic.TableViews;

namespace Sumo.GUI.Basic.TableViews.ParameterDescriptors
{
  internal class ValueDescriptor : DescriptorBase<TableViewParameter>
  {
    public static readonly ValueDescriptor Instance = new ValueDescriptor();
    /// <summary>
    /// Every array display call reuses this builder and clears it first, so no new builder is
    /// created per cell.
    /// </summary>
    private static StringBuilder _sb = new StringBuilder();
    private ValueDescriptor()
    {
      ColumnWidth = 150;
    }

    public override int AutoSizeColumnMinWidth
    {
      get { return 50; }
    }

    public override string Title
    {
      get { return "@TR_TABLEVIEW_HEADER_VALUE"; }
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

    public override string GetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv)
    {
      // A NaN scalar shows as an empty cell. Array parameters skip this check.
      if (!parameter.IsArray && Double.IsNaN(parameter.Value))
        return "";

      double value = parameter.Value;
      // PlusOne values are stored one above what the user sees, so a stored 5 shows as 4. The
      // shift applies to scalars only, not to ArrayValues.
      if (parameter.Tag.Rule.PlusOne)
        --value;

      // When the units cannot be converted, the cell shows a translated error naming both units
      // instead of a number.
      if (!conv.CanConvert(parameter.InCodeUnit, parameter.CurrentUnit))
      {
        return LanguageSupport.Instance().Translate(
          "@ERROR_UNITCONVERSION_NOTAVAILABLE_VALUE",
          DConv.ToSafeString(parameter.InCodeUnit, ""),
          DConv.ToSafeString(parameter.CurrentUnit, ""));
      }

      if (parameter.IsArray)
      {
        if (parameter.ArrayValues.Count > 0)
        {
          _sb.Clear();
          foreach (var val in parameter.ArrayValues)
          {
            // Each element gets a "; " prefix, and Substring(2) drops the first one, so two
            // elements render as "{a; b}".
            _sb.Append("; ");
            _sb.Append(format.Format(conv.FromInCode(val, parameter.CurrentUnit, parameter.InCodeUnit)));
          }
          return "{" + _sb.ToString().Substring(2) + "}";
        }
        return "{empty}";
      }

      double final = conv.FromInCode(value, parameter.CurrentUnit, parameter.InCodeUnit);

      // Int and Dimension values are printed in invariant culture without the formatter. Bool
      // values read as true above 0.5, so 0.7 shows the translated true text.
      if (parameter.Tag.Rule.ScalarType == Sumo.Support.DataManipulation.ScalarType.Dimension ||
          parameter.Tag.Rule.ScalarType == Sumo.Support.DataManipulation.ScalarType.Int)
        return final.ToString(CultureInfo.InvariantCulture);
      else if (parameter.Tag.Rule.ScalarType == Sumo.Support.DataManipulation.ScalarType.Bool)
        return final > 0.5 ? LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_TRUE") : LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_FALSE");
      else
        return format.Format(final);
    }

    public override SetEvent SetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv, string value)
    {
      // Empty values are set to defaults!
      bool fromDefault = false;
      if (value == "")
      {
        // An empty entry resets to the default text, which is already in stored form.
        value = parameter.Tag.DefaultValue;
        fromDefault = true;
        parameter.Tag.Errorous = false;
      }

      double dvalue;

      if (SumoConverter.DoubleTryParse(value, out dvalue))
      {
        var unit = parameter.CurrentUnit;
        if (unit == "!!SystemDefault!!")
        {
          unit = conv.GetCurrentUnitForInCodeUnit(parameter.InCodeUnit);
        }
        // Default text skips this conversion and the PlusOne increment below, since neither
        // applies to it.
        if (!fromDefault)
          dvalue = conv.ToInCode(dvalue, parameter.CurrentUnit, parameter.InCodeUnit);
        parameter.Tag.Errorous = false;

        int pulevel = 0;

        if (parameter.Tag.Rule.PlusOne)
        {
          if (!fromDefault)
            dvalue += 1.0;
          // pulevel records the PlusOne offset so the limit messages can subtract it and state the
          // limits in the user's terms.
          pulevel += 1;
        }

        if (parameter.Tag.Rule.ScalarType == Sumo.Support.DataManipulation.ScalarType.Int ||
          parameter.Tag.Rule.ScalarType == Sumo.Support.DataManipulation.ScalarType.Dimension)
        {
          // The cast truncates toward zero, so 2.7 becomes 2 and -2.7 becomes -2.
          dvalue = (int)dvalue;
        }

        // A parameter under unique control rejects all input. The message lists each controlling
        // owner's blame name.
        if (parameter.Controlled == ControlOwnership.Unique)
        {
          List<string> controlledBy = new List<string>();

          foreach (var owner in parameter.Tag.Collection.OwnerUnit.ControlData.Get(parameter.Symbol))
          {
            controlledBy.Add(owner.GetBlameName());
          }

          SumoMessageBox.Show(
            LanguageSupport.Instance().Translate("@ERROR_DATAINPUT_PARAMETERCONTROLLED", new string[] { String.Join(", ", controlledBy) }),
            LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"),
            System.Windows.Forms.MessageBoxButtons.OK,
            System.Windows.Forms.MessageBoxIcon.Error);

          // Parameter cannot be changed by gui
          return SetEvent.Failed;
        }

        // A Static-rule parameter is locked only while the engine runs, and an AOST parameter
        // always is. In both cases the error flag is set and nothing is stored.
        if (!String.IsNullOrEmpty(parameter.Tag.Rule.Static) && GSE.Engine.IsRunning)
        {
          parameter.Tag.Errorous = true;
          dvalue = parameter.Value;
          SumoMessageBox.Show(
            LanguageSupport.Instance().Translate("@ERROR_DATAINPUT_PARAMETERSTATIC_" + parameter.Tag.Rule.Static),
            LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"),
            System.Windows.Forms.MessageBoxButtons.OK,
            System.Windows.Forms.MessageBoxIcon.Error);

          return SetEvent.Failed;
        }
        else if (parameter.AOST)
        {
          parameter.Tag.Errorous = true;
          dvalue = parameter.Value;
          SumoMessageBox.Show(
            LanguageSupport.Instance().Translate("@ERROR_DATAINPUT_PARAMETERAOST"),
            LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"),
            System.Windows.Forms.MessageBoxButtons.OK,
            System.Windows.Forms.MessageBoxIcon.Error);

          return SetEvent.Failed;
        }

        // Set value
        if (dvalue < parameter.Tag.LowLimit)
        {
          // Limits are compared in stored form, after conversion and the PlusOne increment. Input
          // outside them is clamped and stored with the error flag set. The message converts the
          // limit minus pulevel, so with PlusOne a stored low limit of 1 reads as 0.
          parameter.Tag.Errorous = true;
          dvalue = parameter.Tag.LowLimit;
          SumoMessageBox.Show(
            LanguageSupport.Instance().Translate(
              "@ERROR_TABLEVIEW_LOWLIMIT",
              new string[] {
                format.Format(
                  conv.FromInCode(
                    parameter.Tag.LowLimit - pulevel,
                    parameter.CurrentUnit, 
                    parameter.InCodeUnit)) +
                      " " +
                      unit }),
            LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"),
            System.Windows.Forms.MessageBoxButtons.OK,
            System.Windows.Forms.MessageBoxIcon.Error);
        }
        else if (dvalue > parameter.Tag.HighLimit)
        {
          parameter.Tag.Errorous = true;
          dvalue = parameter.Tag.HighLimit;
          SumoMessageBox.Show(
            LanguageSupport.Instance().Translate(
              "@ERROR_TABLEVIEW_HIGHLIMIT", 
              new string[] { 
                format.Format(
                  conv.FromInCode(
                    parameter.Tag.HighLimit - pulevel, 
                    parameter.CurrentUnit, 
                    parameter.InCodeUnit)) 
                      + " " 
                      + unit }),
            LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"),
            System.Windows.Forms.MessageBoxButtons.OK,
            System.Windows.Forms.MessageBoxIcon.Error);
        }

        // This is repeated after clamping, because a limit copied into dvalue has not been through
        // the first cast.
        if (parameter.Tag.Rule.ScalarType == Sumo.Support.DataManipulation.ScalarType.Dimension ||
          parameter.Tag.Rule.ScalarType == Sumo.Support.DataManipulation.ScalarType.Int)
        {
          dvalue = (int)dvalue; // cast to int
        }
        parameter.Value = dvalue;

        // Adjust the precision shown in the table
        var decSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        // decPos counts the separator plus the typed fractional digits. With "." and 3 current
        // decimals, "0.12340" gives 6 and the format widens to 6. If it then renders "0.123400",
        // the two trailing zeros bring it to 4, which is kept and reported as FormatChanged.
        var decPos = value.IndexOf(decSep);
        var decPresent = format.Decimals;
        if (decPos >= 0)
          decPos = value.Length - decPos;
        else
          decPos = 0;

        if (decPos > decPresent)
        {
          format.Decimals = decPos;
          String sValue = format.Format(conv.FromInCode(parameter.Value, parameter.CurrentUnit, parameter.InCodeUnit));
          decPos = sValue.IndexOf('E');
          // Scanning starts at the last character, or just before an 'E' exponent, so zeros in the
          // exponent are not counted.
          decPos = decPos < 0 ? sValue.Length - 1 : decPos - 1;

          int trailzero = 0;

          while (decPos > 0 && sValue[decPos] == '0')
          {
            --decPos;
            ++trailzero;
          }

          format.Decimals -= trailzero;
          // Falling back to the old count reports only ValueChanged, since the visible format is
          // unchanged.
          if (format.Decimals < decPresent)
          {
            format.Decimals = decPresent;
          }
          else
            return SetEvent.ValueChanged | SetEvent.FormatChanged;
        }

        return SetEvent.ValueChanged;
      }
      // Text that does not parse fails without a message, and so does default text that does not
      // parse.
      return SetEvent.Failed;
    }

    public override IComparable GetSortingValue(TableViewParameter parameter, IUnitConverter conv)
    {
      try
      {
        // Values that cannot be converted sort as 0.0, among real zeros.
        return (IComparable)conv.FromInCode(parameter.Value, parameter.CurrentUnit, parameter.InCodeUnit);
      }
      catch (Exception)
      {
        return 0.0;
      }
    }

    public override bool Highlighted(TableViewParameter parameter)
    {
      if (parameter.IsArray)
      {
        // An array is highlighted as soon as one element differs from Default. An empty array
        // never is.
        foreach (var val in parameter.ArrayValues)
          if (val != parameter.Default)
            return true;
        return false;
      }
      return parameter.Default != parameter.Value;
    }

    public override bool Errorous(TableViewParameter parameter)
    {
      return parameter.Tag.Errorous;
    }

    public override STVColorScheme ColorScheme(TableViewParameter parameter)
    {
      // These are the same conditions that make SetStringValue refuse input. Active control still
      // allows edits and changes only the colour.
      if (parameter.Controlled == ControlOwnership.Unique ||
        parameter.AOST ||
        (!String.IsNullOrEmpty(parameter.Tag.Rule.Static) && GSE.Engine.IsRunning))
        return STVColorScheme.Disabled;

      if (parameter.Controlled == ControlOwnership.Active)
        return STVColorScheme.Controlled;

      return STVColorScheme.Normal;
    }

    public override bool Extendable(TableViewParameter parameter)
    {
      return parameter.IsArray;
    }

    public override string GetToolTip(TableViewParameter parameter)
    {
      // Unique and active control both list the controlling owners. Control is checked first, so a
      // controlled Static or AOST parameter shows only the control text.
      if (parameter.Controlled == ControlOwnership.Unique ||
          parameter.Controlled == ControlOwnership.Active)
      {
        List<string> controlledBy = new List<string>();

        foreach (var owner in parameter.Tag.Collection.OwnerUnit.ControlData.Get(parameter.Symbol))
        {
          controlledBy.Add(owner.GetBlameName());
        }

        return 
          LanguageSupport.Instance().Translate(
            "@ERROR_DATAINPUT_PARAMETERCONTROLLED", 
            String.Join(", ", controlledBy));
      }
      else if (!String.IsNullOrEmpty(parameter.Tag.Rule.Static) && GSE.Engine.IsRunning)
      {
        return LanguageSupport.Instance().Translate("@ERROR_DATAINPUT_PARAMETERSTATIC_" + parameter.Tag.Rule.Static);
      }
      else if (parameter.AOST)
      {
        return LanguageSupport.Instance().Translate("@ERROR_DATAINPUT_PARAMETERAOST");
      }

      return "";
    }
  }
}
