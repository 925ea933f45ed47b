/*
 * Undo manager states; Inactive has value zero and is the default.
 */
namespace Sumo.Support.Undomanager
{
    enum UndoState
    {
        Inactive, Command, Undo, Redo
    }
}
