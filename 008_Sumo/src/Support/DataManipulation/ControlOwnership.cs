/*
 * Ownership levels; NotOwned has value zero and is the default.
 */
namespace Sumo.Support.DataManipulation
{
    enum ControlOwnership{NotOwned, Owned, Active, Unique}
}
