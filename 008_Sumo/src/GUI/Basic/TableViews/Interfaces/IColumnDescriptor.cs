/*
 * Describes one column of a table whose rows are items of type P. The column reports its title,
 * width and editing and sorting options. For each row item it gets and sets string values, gives
 * combo entries, a sort key, a tooltip, an image and color states, and supplies copy content.
 * Value access takes an IFormatter and an IUnitConverter. SetStringValue reports its outcome as
 * combinable SetEvent flags.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.ComponentModel;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using Sumo.Engine;
using AlriBex.Support;

namespace Sumo.GUI.Basic.TableViews.Interfaces
{
    interface IColumnDescriptor<P>
    {
        string Title { get; }

        bool Editable { get; }
        bool Formatable { get; }
        ColumnType ColumnType { get; }
        bool CustomSort { get; }
        float ColumnWidth { get; set; }
        int AutoSizeColumnMinWidth { get; }

        List<string> GetComboBox(P parameter, IUnitConverter conv);
        string GetStringValue(P parameter, IFormatter format, IUnitConverter conv);
        SetEvent SetStringValue(P parameter, IFormatter format, IUnitConverter conv, string value);
        /// <summary>
        /// Returns IComparable, so rows can be ordered by comparing these keys.
        /// </summary>
        IComparable GetSortingValue(P parameter, IUnitConverter conv);
        bool Highlighted(P parameter);
        bool Errorous(P parameter);
        STVColorScheme ColorScheme(P parameter);
        string GetToolTip(P parameter);
        Image GetImage(P parameter);
        bool Extendable(P parameter);

        /// <summary>
        /// The Copy and Copy2 pairs each give a header plus content for each row, which makes two
        /// separate copy formats.
        /// </summary>
        string CopyTitle();
        string GetCopyContent(P parameter, IFormatter format, IUnitConverter conv);
        string Copy2Title();
        string GetCopy2Content(P parameter, IFormatter format, IUnitConverter conv);
    
    }
}
