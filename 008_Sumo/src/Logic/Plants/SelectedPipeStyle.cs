using System.Windows.Forms;
using System.Drawing;

namespace Sumo.Logic.Plants
{
    class SelectedPipeStyle : PipeStyle
    {
        /// <summary>
        /// A red band of width 13 lies under a white one of width 10, which leaves red edges 1.5
        /// wide on each side.
        /// </summary>
        public SelectedPipeStyle(string name) : base(name) {
            _layers.Add(new SolidPipeStyleLayer(Color.Red, 13));
            _layers.Add(new SolidPipeStyleLayer(Color.White, 10));
        }
    }
}
