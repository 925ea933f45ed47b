/*
 * A pipe drawn as one solid red layer of width 7.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Sumo.Logic.Plants
{
    class RedPipeStyle : PipeStyle
    {
        public RedPipeStyle(string name)
            : base(name)
        {
            _layers.Add(new SolidPipeStyleLayer(Color.Red, 7));
        }
    }
}
