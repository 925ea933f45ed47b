/*
 * Two start types; Initialize has value zero and is the default.
 */
namespace Sumo.Logic.Plants
{
    enum SCSType { Initialize, ColdStart }
}
