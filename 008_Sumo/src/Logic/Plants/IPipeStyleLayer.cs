/*
 * Gives a pipe color and width for each PipeStyle and selection state; it can be cloned.
 */
using System.Drawing;

namespace Sumo.Logic.Plants
{
    interface IPipeStyleLayer
    {
        Color GetColor(PipeStyle p, bool selected);
        float GetWidth(PipeStyle p, bool selected);

        IPipeStyleLayer Clone();
    }
}
