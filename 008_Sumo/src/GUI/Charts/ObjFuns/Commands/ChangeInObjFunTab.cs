/*
 * An undoable command that changes one property of an objective-function row through
 * caller-supplied get and set delegates. Execute and Redo apply the new value, and Undo writes
 * back the value captured at construction through the same setter.
 */
using System;
using Sumo.GUI.Charts.Tables.Commands;

namespace Sumo.GUI.Charts.ObjFuns.Commands;

class ChangeInObjFunTab<T> : OutputTabModifyingCommand
{
    T _new, _old;
    ObjFunEntry _row;
    string _msg;
    Action<ObjFunEntry, T> _set;
    public ChangeInObjFunTab(ObjFunTab tab, ObjFunEntry row, T newValue, Action<ObjFunEntry, T> set, Func<ObjFunEntry, T> get, string message) : base(tab)
    {
        _new = newValue;
        // The old value is read once here, so the command must be built before the row is changed;
        // otherwise Undo would restore the new value.
        _old = get(row);
        _row = row;
        _msg = message;
        _set = set;
    }

    public override void Execute()
    {
        _set(_row, _new);
    }

    public override void Undo()
    {
        _set(_row, _old);
    }

    public override void Redo()
    {
        _set(_row, _new);
    }

    public override string Message()
    {
        return _msg;
    }
}
