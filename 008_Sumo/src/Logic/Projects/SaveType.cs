/*
 * Internal save modes; Debug has value zero and is the default.
 */
namespace Sumo.Logic.Projects
{
    internal enum SaveType { Debug, Normal, Email, ForSupport }
}
