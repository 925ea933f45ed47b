/*
 * Build phases in declared order; Starting has value zero.
 */
namespace Sumo.Support.EventArguments
{
    enum BuildState { Starting, Translation, Intermediate, Compilation, Finishing }
}
