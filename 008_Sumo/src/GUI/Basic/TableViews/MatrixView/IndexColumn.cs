/*
 * Renders the matrix view's index column. Positive indices show as "#n". The row with index zero
 * or below, which the value columns use to show units, shows "-".
 */
using System;
using Sumo.GUI.Basic.TableViews.Interfaces;

namespace Sumo.GUI.Basic.TableViews.MatrixView
{
  internal class IndexColumn : DescriptorBase<MatrixRow>
  {
    public static readonly IndexColumn Instance = new IndexColumn();
		public IndexColumn()
		{
      ColumnWidth = 50;
		}

    public override string Title
    {
      get { return "Index"; }
    }

    public override string GetStringValue(MatrixRow parameter, Support.Conversion.IFormatter format, Support.Conversion.IUnitConverter conv)
    {
      if (parameter.Index > 0)
        return "#" + parameter.Index.ToString();
      return "-";
    }
  }
}
