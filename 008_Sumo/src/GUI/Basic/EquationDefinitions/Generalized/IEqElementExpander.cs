/*
 * Extension for finding the topmost element of an equation tree by following Parent links.
 */
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    static class IEqElementExpander
    {
        public static IEqElement GetRoot(this IEqElement o)
        {
            // A null input returns null.
            IEqElement r = o;
            while (o != null)
            {
                r = o;
                o = o.Parent;
            }
            return r;
        }
    }
}
