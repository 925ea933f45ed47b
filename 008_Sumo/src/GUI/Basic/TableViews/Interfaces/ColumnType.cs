/*
 * Declares the column kinds, the set-result flags and the color schemes that table views share.
 */
using System;

namespace Sumo.GUI.Basic.TableViews.Interfaces
{
    enum ColumnType { Text, ComboBox, PictureColumn, CheckBox};

    /// <summary>
    /// SetEvent is a bit set, so values combine with OR; for example, Succeed | ValueChanged equals
    /// 3, and Failed (0) means no bit is set.
    /// </summary>
    [Flags]
    enum SetEvent { 
        Failed = 0, 
        Succeed = 1,
        ValueChanged = 2,
        UnitChanged = 4,
        FormatChanged = 8
    }

    public enum STVColorScheme {Normal, Controlled, Disabled};


}
