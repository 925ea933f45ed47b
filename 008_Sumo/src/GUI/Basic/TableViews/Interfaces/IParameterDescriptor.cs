/*
 * Contract for one item: it resets the item against a SumoCore and gives the item's IFormatter.
 */
using Sumo.Support.Conversion;
using Sumo.Engine;

namespace Sumo.GUI.Basic.TableViews.Interfaces
{
    interface IParameterDescriptor<P>
    {
        void Reset(SumoCore core, P param);
        IFormatter Format(P param);
    }
}
