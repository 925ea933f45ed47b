/*
 * Public process unit kinds; Regular has value zero and is the default.
 */
using Sumo.Logic.Plants;

namespace Sumo.Logic.Plants
{
    public enum ProcUnitType { Regular, Plantwide, Energy, Hidden, Child}

}
