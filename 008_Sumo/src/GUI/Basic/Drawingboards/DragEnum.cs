/*
 * Lists the drag and edit modes of a drawing board. The enum is not marked as flags, so a value
 * holds exactly one mode at a time. None has value zero and is the default.
 */
namespace Sumo.GUI.Basic.Drawingboards
{
    enum DragEnum
    {
        None,
        CreatePipe,
        PipeReconnectInput,
        PipeReconnectOutput,
        UnitRename,
        PipeRename,
        PipePointDrag,
        PopupMove,
        UnitMove,
        PrepareUnitMove,
        CreateUnit,
        DragBoard,
        UnitRotate,
        PreparePopupMove,
        PrepareUnitMoveDisabled

    }
}
