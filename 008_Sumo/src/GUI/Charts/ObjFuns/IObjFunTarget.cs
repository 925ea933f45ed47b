/*
 * Disposable target fed with ObjFunEntry values. It can be reset, receive datapoints, update its
 * target line and produce cell and save text.
 */
using System;


using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Charts.ObjFuns
{
    interface IObjFunTarget : IDisposable
    {
        void Reset();
        string GetCellText(ObjFunEntry entry);
        string GetSaveString(IStringBuilder sbuilder);

        void AddDatapoint(ObjFunEntry entry);

        void UpdateTargetLine(ObjFunEntry entry);
    }
}
