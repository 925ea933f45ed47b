using System.Linq;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;
using Sumo.GUI.Basic.TableViews.ArrayDescriptors;
using Sumo.GUI.Basic.TableViews.MatrixView;

namespace Sumo.GUI.Basic.TableViews
{
  /// <summary>
  /// The parameter table of the panels (the designer needs a non-generic class).
  /// </summary>
  internal class SumoFinalTableView : SumoTableView<TableViewParameter>
  {
    public SumoFinalTableView() : base(null)
    {
    }

    /// <summary>
    /// Bottom of the expansion button that is open, in the coordinates of this table's parent:
    /// where the array expander opens.
    /// </summary>
    public int ExpansionY => Top + (bt_extend != null ? bt_extend.Bottom : dgv.ColumnHeadersHeight);
  }

  /// <summary>
  /// The array expander of the parameter table.
  /// </summary>
  internal class SumoFinalArrayTable : SumoTableView<ArrayRow>
  {
    public SumoFinalArrayTable() : base(null)
    {
    }

    /// <summary>
    /// The width of the columns as their descriptors set it, with room for a vertical scroll bar.
    /// </summary>
    public int CalculatedWidth => (int)(Columns.Sum(c => c.ColumnWidth) * Constants.DPI.DPIScale) + SystemInformation.VerticalScrollBarWidth + 2;
  }

  /// <summary>
  /// The matrix parameter table.
  /// </summary>
  internal class SumoFinalMatrixTable : SumoTableView<MatrixRow>
  {
    public SumoFinalMatrixTable() : base(null)
    {
    }
  }
}
