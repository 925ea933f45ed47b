/*
 * A DataGridView subclass whose constructor adds nothing beyond the base constructor.
 */
using System.Windows.Forms;

namespace Sumo.GUI.Basic.TableViews
{
    internal class DoubleBufferedDGV : DataGridView
    {
        public DoubleBufferedDGV()
        {
        }
    }
}
