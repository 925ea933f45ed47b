/*
 * Contract with a single method that takes four integers: x, y, w and h.
 */
using Sumo.Support.DataManipulation;


namespace Sumo.GUI.Basic.Panels
{
    interface ILayoutTree
    {
        void Order(int x, int y, int w, int h);
    }
}
