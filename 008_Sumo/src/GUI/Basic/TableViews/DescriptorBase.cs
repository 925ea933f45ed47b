using System;
using System.Collections.Generic;
using System.Drawing;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.TableViews
{
  /// <summary>
  /// Base of the column descriptors: a read-only text column that shows nothing. Each descriptor
  /// overrides what its column does.
  /// </summary>
  internal abstract class DescriptorBase<P> : IColumnDescriptor<P>
  {
    protected DescriptorBase()
    {
      ColumnWidth = 100;
    }

    public float ColumnWidth { get; set; }

    public virtual string Title => "";
    public virtual bool Editable => false;
    public virtual bool Formatable => false;
    public virtual ColumnType ColumnType => ColumnType.Text;
    public virtual bool CustomSort => false;
    /// <summary>
    /// Used as the column's fill weight; 100 is the grid's own default.
    /// </summary>
    public virtual int AutoSizeColumnMinWidth => 100;

    public virtual List<string> GetComboBox(P parameter, IUnitConverter conv) => new List<string>();
    public virtual string GetStringValue(P parameter, IFormatter format, IUnitConverter conv) => "";
    public virtual SetEvent SetStringValue(P parameter, IFormatter format, IUnitConverter conv, string value) => SetEvent.Failed;
    public virtual IComparable GetSortingValue(P parameter, IUnitConverter conv) => "";
    public virtual bool Highlighted(P parameter) => false;
    public virtual bool Errorous(P parameter) => false;
    public virtual STVColorScheme ColorScheme(P parameter) => STVColorScheme.Normal;
    public virtual string GetToolTip(P parameter) => "";
    public virtual Image GetImage(P parameter) => null;
    public virtual bool Extendable(P parameter) => false;

    /// <summary>
    /// An empty title hides the copy menu item.
    /// </summary>
    public virtual string CopyTitle() => "";
    public virtual string GetCopyContent(P parameter, IFormatter format, IUnitConverter conv) => GetStringValue(parameter, format, conv);
    public virtual string Copy2Title() => "";
    public virtual string GetCopy2Content(P parameter, IFormatter format, IUnitConverter conv) => GetStringValue(parameter, format, conv);
  }
}
