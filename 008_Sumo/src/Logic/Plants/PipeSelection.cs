/*
 * Pipe selection points; None has value zero and is the default.
 */
namespace Sumo.Logic.Plants
{
    enum PipeSelection{None, InputPoint, OutputPoint, MidPoint}
}
