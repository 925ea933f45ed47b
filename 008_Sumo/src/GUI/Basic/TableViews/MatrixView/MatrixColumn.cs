/*
 * Makes one editable matrix column per TableViewParameter. Each row picks an element of
 * ArrayValues by Index minus one, so row 1 edits element 0. The row with Index zero or below shows
 * the unit instead and refuses edits. Edits are parsed, converted into the in-code unit, clamped
 * to the limits, stored in place, and may widen the formatter's decimals. The error flag lives on
 * the parameter's Tag, so every row of the column shares it.
 */
using System;
using System.Linq;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using Sumo.GUI.Basic.TableViews.Interfaces;
using System.Globalization;
using AlriBex.Support;
using Sumo.GUI.Basic.TableViews;

namespace Sumo.GUI.Basic.TableViews.MatrixView
{
  internal class MatrixColumn : DescriptorBase<MatrixRow>
  {
    public TableViewParameter Parameter { get; set; }
    public MatrixColumn(TableViewParameter param)
    {
      Parameter = param;
    }

    public override string Title
    {
      get { return Parameter.Name; }
    }

    public override bool Editable
    {
      get { return true; }
    }

    public override SetEvent SetStringValue(MatrixRow parameter, IFormatter format, IUnitConverter conv, string value)
    {
      // Edits fail without a message when the row is the unit row or the units cannot be
      // converted.
      if (parameter.Index <= 0 || 
        !conv.CanConvert(Parameter.InCodeUnit, Parameter.CurrentUnit))
        return SetEvent.Failed;

      double dvalue = 0.0;

      // An empty cell puts the parameter's default back into this one element only.
      if (value == "")
      {
        Parameter.ArrayValues[parameter.Index - 1] = Parameter.Default;
        Parameter.Tag.Errorous = false;
        return SetEvent.ValueChanged;
      }
      else if (SumoConverter.DoubleTryParse(value, out dvalue))
      {
        // The resolved unit name is used only as text in the limit messages below.
        var unit = Parameter.CurrentUnit;
        if (unit == "!!SystemDefault!!")
        {
          unit = conv.GetCurrentUnitForInCodeUnit(Parameter.InCodeUnit);
        }
        dvalue = conv.ToInCode(dvalue, Parameter.CurrentUnit, Parameter.InCodeUnit);
        Parameter.Tag.Errorous = false;

        // Input outside the limits is clamped to the nearest limit and still stored, with the
        // error flag set. The message shows that limit converted back to the display unit.
        if (dvalue < Parameter.Tag.LowLimit)
        {
          Parameter.Tag.Errorous = true;
          dvalue = Parameter.Tag.LowLimit;
          SumoMessageBox.Show(
            LanguageSupport.Instance().Translate(
              "@ERROR_TABLEVIEW_LOWLIMIT", 
              new string[] { format.Format(conv.FromInCode(Parameter.Tag.LowLimit, Parameter.CurrentUnit, Parameter.InCodeUnit)) + " " + unit }),
            LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"),
            System.Windows.Forms.MessageBoxButtons.OK,
            System.Windows.Forms.MessageBoxIcon.Error);
        }
        else if (dvalue > Parameter.Tag.HighLimit)
        {
          Parameter.Tag.Errorous = true;
          dvalue = Parameter.Tag.HighLimit;
          SumoMessageBox.Show(LanguageSupport.Instance().Translate(
            "@ERROR_TABLEVIEW_HIGHLIMIT", 
            new string[] { format.Format(conv.FromInCode(Parameter.Tag.HighLimit, Parameter.CurrentUnit, Parameter.InCodeUnit)) + " " + unit }),
            LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"),
            System.Windows.Forms.MessageBoxButtons.OK,
            System.Windows.Forms.MessageBoxIcon.Error);
        }

        Parameter.ArrayValues[parameter.Index - 1] = dvalue;

        // Adjust the precision shown in the table
        var decSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        var decPos = value.IndexOf(decSep);
        var decPresent = format.Decimals;
        // decPos becomes the length from the separator onward, which is one more than the typed
        // fractional digits. With "." and 3 current decimals, "1.2345" gives 5 and widens the
        // format, while "1.23" gives 3 and leaves it as it is.
        if (decPos >= 0)
          decPos = value.Length - decPos;
        else
          decPos = 0;

        if (decPos > decPresent)
        {
          format.Decimals = decPos;
          String sValue = format.Format(conv.FromInCode(Parameter.ArrayValues[parameter.Index - 1], Parameter.CurrentUnit, Parameter.InCodeUnit));
          // Trailing zeros are counted back from the last character, or from just before an 'E'
          // exponent, and subtracted from the widened count. If the result drops below the old
          // count, the old count is restored and only ValueChanged is reported.
          decPos = sValue.IndexOf('E');
          decPos = decPos < 0 ? sValue.Length - 1 : decPos - 1;
          int trailzero = 0;
          while (decPos > 0 && sValue[decPos] == '0')
          {
            --decPos;
            ++trailzero;
          }
          format.Decimals -= trailzero;
          if (format.Decimals < decPresent)
          {
            format.Decimals = decPresent;
          }
          else
            return SetEvent.ValueChanged | SetEvent.FormatChanged;
        }
        return SetEvent.ValueChanged;
      }
      else
        return SetEvent.Failed;
    }

    public override bool Highlighted(MatrixRow parameter)
    {
      return parameter.Index > 0 && Parameter.Default != Parameter.ArrayValues[parameter.Index - 1];
    }

    public override string GetStringValue(MatrixRow parameter, IFormatter format, IUnitConverter conv)
    {
      if (parameter.Index > 0)
      {
        try
        {
          return format.Format(conv.FromInCode(Parameter.ArrayValues[parameter.Index - 1], Parameter.CurrentUnit, Parameter.InCodeUnit));
        }
        catch (Exception)
        {
          return LanguageSupport.Instance().Translate(
            "@ERROR_UNITCONVERSION_NOTAVAILABLE_VALUE",
            DConv.ToSafeString(Parameter.InCodeUnit, ""),
            DConv.ToSafeString(Parameter.CurrentUnit, ""));
        }
      }
      else
      {
        if (Parameter.CurrentUnit == "!!SystemDefault!!")
          return conv.GetCurrentUnitForInCodeUnit(Parameter.InCodeUnit);
        else
          return Parameter.CurrentUnit;
      }
    }
  }
}
