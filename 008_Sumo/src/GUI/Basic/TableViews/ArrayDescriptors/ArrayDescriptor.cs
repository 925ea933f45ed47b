/*
 * Holds the per-row data of an array table and the row-level behaviour that goes with it.
 * Resetting a row copies its Default into Value, and the row's Decimals count chooses the
 * formatter.
 */
using System;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Engine;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.GUI.Basic.TableViews;

namespace Sumo.GUI.Basic.TableViews.ArrayDescriptors
{
  internal class ArrayDescriptor : IParameterDescriptor<ArrayRow>
  {
    public static readonly ArrayDescriptor Instance = new ArrayDescriptor();
    private ArrayDescriptor()
    {
    }

    public void Reset(SumoCore core, ArrayRow param)
    {
      param.Value = param.Default;
    }

    public IFormatter Format(ArrayRow param)
    {
      // A negative decimal count gives no formatter. Otherwise each call builds a new formatter
      // with the row's count, which is three unless changed.
      if (param.Decimals < 0)
        return null;
      return new DecimalFormatter() { Decimals = param.Decimals };
    }
  }

  internal class ArrayRow
  {
    public ArrayRow()
    {
      Decimals = 3;
    }
    public int Index { get; set; }
    public double Value { get; set; }
    public double Default { get; set; }
    public String InCodeUnit { get; set; }
    public String CurrentUnit { get; set; }
    public String Name { get; set; }
    public Parameter Owner { get; set; }
    public int Decimals { get; set; }
  }
}
