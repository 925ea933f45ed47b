/*
 * Mutable struct with two public fields; assigning it copies both values.
 */
namespace Sumo.Plugins.OpcUa
{
    struct SumoControl
    {
        public double FastModeMultiplier;
        public bool SumoContinue;
    }
}
