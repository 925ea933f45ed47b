/*
 * Supplies the row-level behaviour of the matrix view. Reset does nothing. Each row's Decimals,
 * three unless changed, chooses the formatter, and a negative count gives none.
 */
using System;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Engine;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.TableViews;

namespace Sumo.GUI.Basic.TableViews.MatrixView
{
  internal class MatrixDescriptor : IParameterDescriptor<MatrixRow>
  {
    public static readonly MatrixDescriptor Instance = new MatrixDescriptor();
    private MatrixDescriptor()
    {
    }

    /// <summary>
    /// A matrix row holds only Index and Decimals, so there is no row value to restore.
    /// </summary>
    public void Reset(SumoCore core, MatrixRow param)
    {

    }

    public IFormatter Format(MatrixRow param)
    {
      if (param.Decimals < 0)
        return null;
      return new DecimalFormatter() { Decimals = param.Decimals };
    }
  }

  internal class MatrixRow
  {
    public MatrixRow()
    {
      Decimals = 3;
    }
    public int Index { get; set; }
    public int Decimals { get; set; }
  }
}
