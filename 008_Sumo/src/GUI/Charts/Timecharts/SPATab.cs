/*
 * Shows a state point analysis chart for one process unit, selected through ProcessUnitId, which
 * is set by dropping a unit or connector on the tab or by reading project XML. The constructor
 * builds four series: the state point and three curves named settling, overflow and underflow.
 * Their order in Chart.TimeLines is the index that ObjectXML and FromXML use to match "serie"
 * elements. Paint draws the chart, the unit's name, the legend and any error text under DrawLock.
 * SimpleBinaryTimeChartSerializer writes and reads a whole TimeChart as a flat binary file of X
 * records and Y records.
 */
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using Sumo.GUI.Basic;
using Sumo.GUI.Basic.ToolTips;
using Sumo.GUI.Charts.Styles;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using static Sumo.Support.Conversion.UnitConverter;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using SumoGUITools;
using SumoOpc;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Sumo.GUI.Charts.Timecharts
{
    /// <summary>
    /// Output tab holding one TimeChart; one pooled listener keyed on "Sumo__Time" is registered
    /// for it in RegisterListeners.
    /// </summary>
    internal class SPATab : OutputTab
    {
        public override System.Drawing.Image ITCPage_Icon
        {
            get
            {
                return Sumo.Support.DataManipulation.ImageCache.SPA;
            }
        }

        /// <summary>
        /// True while this tab has a tooltip open, so later mouse moves move that tooltip instead
        /// of opening a new one, and it is hidden once when the pointer leaves.
        /// </summary>
        private bool _showingTooltip;
        /// <summary>
        /// Assigned in the constructor in the order Line, Settling, Overflow, Underflow, which is
        /// also their index order in Chart.TimeLines.
        /// </summary>
        public Sumo.GUI.Charts.Timecharts.CustomCharts.TimeLine Settling;
        public Sumo.GUI.Charts.Timecharts.CustomCharts.TimeLine Overflow;
        public Sumo.GUI.Charts.Timecharts.CustomCharts.TimeLine Underflow;
        public Sumo.GUI.Charts.Timecharts.CustomCharts.TimeLine Line;

        public override bool IsRegistered
        {
            get
            {
                return _listeners.IsRegistered;
            }
        }

        /// <summary>
        /// Filled only by RegisterListeners; IsRegistered reports this pool's state.
        /// </summary>
        private Sumo.Engine.Interfaces.IVariablesListenersCollection _listeners = new Sumo.Engine.ListenersPool();
        /// <summary>
        /// Hands out one color per AddLine call, so the color of each series depends on the order
        /// in which the constructor adds them.
        /// </summary>
        private Sumo.GUI.Charts.Styles.SimpleDataStyleMgr _styler = new Sumo.GUI.Charts.Styles.SimpleDataStyleMgr();
        /// <summary>
        /// Translation key of a message drawn centered over the chart; "" means no message. Paint
        /// sets it when the unit id is not in the working table, and ExecuteDrop clears it.
        /// </summary>
        public string Error = "";
        public Sumo.GUI.Charts.Timecharts.CustomCharts.TimeChart Chart = new Sumo.GUI.Charts.Timecharts.CustomCharts.TimeChart();
        /// <summary>
        /// Default unit id, also used by FromXML when the "pu" attribute is missing; Paint reports
        /// an error when no unit in the working table has this id.
        /// </summary>
        public int ProcessUnitId = -9999;
        /// <summary>
        /// Every paint runs inside DrawLock.Protect.
        /// </summary>
        public AlriBex.Support.Lock DrawLock = new AlriBex.Support.Lock();
        /// <summary>
        /// StopUpdate repaints only while this is true, and PleaseRefresh sets it back to false.
        /// </summary>
        public bool Redraw = true;

        /// <summary>
        /// All four series share one conversion from g.m-2.d-1 to the system default unit. Both
        /// axes get fixed ranges: auto min and max are switched off, X runs from 0 to SPAMaxX and Y
        /// runs from 0 to 10.
        /// </summary>
        public SPATab() : base("spatab")
        {
            var uc = Sumo.Support.Conversion.UnitConverter.MasterInstance.GetConversion("g.m-2.d-1", "!!SystemDefault!!");
            Line = AddLine("state point", uc);

            Settling = AddLine("settling", uc);

            Overflow = AddLine("overflow", uc);

            Underflow = AddLine("underflow", uc);

            // The state point is drawn as squares of radius 3 with no connecting line; AddLine
            // gives the other three series lines of width 2 and no points.
            Line.PRadius = 3;
            Line.Line = 0;

            Chart.XAxleConversion = Sumo.Support.Conversion.UnitConverter.MasterInstance.GetConversion("g.m-3", "!!SystemDefault!!");
            Chart.XAxle = "X";
            // Read from the settings key SPAMaxX, with 20000 as the fallback; ApplyUserSettings
            // reads it again.
            Chart.MaxX = GSE.Settings.INI.GetDouble("SPAMaxX", 20000);
            Chart.AutoYMax = false;
            Chart.AutoYMin = false;
            Chart.AutoXMin = AutoMode.None;
            Chart.AutoXMax = AutoMode.None;
            Chart.AutoScale = true;
            Chart.MinY = 0;
            Chart.MinX = 0;
            Chart.MaxY = 10;

            Chart.YAxle = Sumo.Support.Conversion.LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_SPA_YAXIS");
            Text = Sumo.Support.Conversion.LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_SPA_TITLE");

            this.Paint += SPATab_Paint;
            this.Resize += SPATab_Resize;
            // Load is wired to the resize handler too, so the chart takes the client size before
            // the first paint.
            this.Load += SPATab_Resize;
            this.MouseMove += SPATab_MouseMove;

            // Keeps the axis label and unit conversions up to date when the language or the unit
            // system changes at runtime.
            Sumo.Support.Conversion.LanguageSupport.Instance().LanguageChanged.RegisterProject(LanguageChanged);
            Sumo.Support.Conversion.UnitConverter.MasterInstance.CurrentUnitSystemChanged.RegisterProject(SPATAB_CurrentUnitSystemChanged);
        }

        /// <summary>
        /// Reads the X limit from the settings again, clears Chart.Fast the same way the
        /// unit-system handler does, and repaints.
        /// </summary>
        public override void ApplyUserSettings()
        {
            Chart.MaxX = GSE.Settings.INI.GetDouble("SPAMaxX", 20000);
            Chart.Fast = false;
            Refresh();
        }

        /// <summary>
        /// Rebuilds the X conversion from the unit's XTSS_SPA symbol unit, or from g.m-3 when there
        /// is no unit or no such symbol. It then converts each series from its own InCodeUnit to
        /// the new system default. Finally it rescales both axes from the settling curve, which
        /// replaces the SPAMaxX limit.
        /// </summary>
        private void SPATAB_CurrentUnitSystemChanged(object sender, EventArgs e)
        {
            var unit = GSE.WorkingTable.GetUnitByID(ProcessUnitId);
            string code = "g.m-3";
            if (unit != null)
            {
                // Refreshes the unit's code before CodeByCppSymbol is looked up.
                GSE.UnitExpander.UpdateUnitCode(GSE.WorkingTable, unit);
                if (unit.Code.CodeByCppSymbol.ContainsKey("XTSS_SPA"))
                {
                    code = unit.Code.CodeByCppSymbol["XTSS_SPA"].Unit;
                }
            }
            Chart.XAxleConversion = Sumo.Support.Conversion.UnitConverter.MasterInstance.GetConversion(code, "!!SystemDefault!!");

            foreach (var t in Chart.TimeLines)
            {
                t.UnitConversion = Sumo.Support.Conversion.UnitConverter.MasterInstance.GetConversion(t.UnitConversion.InCodeUnit, "!!SystemDefault!!");
            }
            // Adds 20% headroom to the settling curve's largest Y value before rounding; for
            // example, a maximum of 5 passes 6.0 to FirstBiggerRound.
            Chart.MaxY = Sumo.Support.Conversion.DConv.FirstBiggerRound(Settling.MaxY(Settling.UnitConversion, Chart.AlterFunction) * 1.2, 1.2);
            Chart.MaxX = Settling.MaxX(Chart.XAxleConversion);
            Chart.Fast = false;
            Refresh();
        }

        /// <summary>
        /// Only the Y axis label is translated here; Paint translates the series names again each
        /// time it runs.
        /// </summary>
        private void LanguageChanged(object sender, EventArgs e)
        {
            Chart.YAxle = Sumo.Support.Conversion.LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_SPA_YAXIS");
        }

        /// <summary>
        /// Chart.Pointing returns the text for the point under the cursor, or an empty or null
        /// string when there is none. The tooltip's hot area is a 10 by 10 pixel box centered on
        /// the cursor.
        /// </summary>
        private void SPATab_MouseMove(object sender, MouseEventArgs e)
        {
            string result = Chart.Pointing(e.X, e.Y);
            // Pointing can change the chart's highlight state, so the tab is repainted only when
            // the chart reports a change.
            if (Chart.Changed)
            {
                Refresh();
            }
            if (!string.IsNullOrEmpty(result))
            {
                if (_showingTooltip)
                {
                    ToolTipWindow.UpdateToolTip("", result);
                    ToolTipWindow.UpdateToolTipPosition(e.X - 5, e.Y - 5, e.X + 5, e.Y + 5, e.X, e.Y);
                }
                else
                {
                    ToolTipWindow.ShowToolTip("", result, e.X - 5, e.Y - 5, e.X + 5, e.Y + 5, e.X, e.Y);
                    _showingTooltip = true;
                }
            }
            else if (_showingTooltip)
            {
                ToolTipWindow.HideToolTip();
                _showingTooltip = false;
            }
        }

        /// <summary>
        /// The chart fills the whole client area because Paint draws it at the origin.
        /// </summary>
        private void SPATab_Resize(object sender, EventArgs e)
        {
            Chart.Width = ClientRectangle.Width;
            Chart.Height = ClientRectangle.Height;
        }

        /// <summary>
        /// Creates a series with the given conversion and default square points of radius 0 and
        /// line width 2. It takes the next styler color and appends the series to Chart.TimeLines,
        /// so the order of calls fixes each series' index.
        /// </summary>
        private Sumo.GUI.Charts.Timecharts.CustomCharts.TimeLine AddLine(string name, Sumo.Support.Conversion.UnitConverter.Conversion uc)
        {
            var line = new Sumo.GUI.Charts.Timecharts.CustomCharts.TimeLine(uc);
            line.PointStyle = Sumo.GUI.Charts.Timecharts.CustomCharts.PointStyle.Square;
            line.PRadius = 0f;
            line.Line = 2f;
            line.FormattedName = name;
            line.Color = _styler.GetNextStyle();
            line.Parent = Chart;
            line.DrawCheckBox = false;
            Chart.TimeLines.Add(line);
            return line;
        }

        /// <summary>
        /// Draws the chart first, then the title at the top right, the legend below it and any
        /// error text centered over everything. Exceptions are logged and not rethrown, so a failed
        /// paint does not escape the paint event.
        /// </summary>
        private void SPATab_Paint(object sender, PaintEventArgs e)
        {
            DrawLock.Protect(() =>
            {
                try
                {
                    using (var sf = new System.Drawing.StringFormat())
                    {
                        var title = "";
                        // With no matching unit the title stays "" and Error is set, so the
                        // warning is drawn on this paint.
                        if (!GSE.WorkingTable.Units.ContainsKey(ProcessUnitId))
                        {
                            Error = "@WARNING_MONITOR_LABEL_SPA_NOUNIT";
                        }
                        else
                        {
                            title = GSE.WorkingTable.Units[ProcessUnitId].VisibleName;
                        }
                        var g = e.Graphics;
                        g.Save();
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        sf.LineAlignment = StringAlignment.Near;
                        sf.Alignment = StringAlignment.Far;
                        Chart.Paint(g, 0, 0);

                        // The series names are translated on every paint, so the legend follows a
                        // language change without a separate handler.
                        Line.FormattedName = Sumo.Support.Conversion.LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_SPA_STATEPOINT");
                        Settling.FormattedName = Sumo.Support.Conversion.LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_SPA_SETTLING");
                        Overflow.FormattedName = Sumo.Support.Conversion.LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_SPA_OVERFLOW");
                        Underflow.FormattedName = Sumo.Support.Conversion.LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_SPA_UNDERFLOW");
                        g.DrawString(title, SumoGUITools.GUIUtility.DefaultFont, SumoSettings.CommonColors.Br_Black, ClientRectangle, sf);
                        float legH = Chart.Legend.Size(g).Height;
                        // The legend starts 1.5 title heights from the top; with a title 14 px
                        // high it starts at 21 px.
                        Chart.Legend.PaintFromRight(g, Width, g.MeasureString(title, SumoGUITools.GUIUtility.DefaultFont).Height * 1.5f);


                        // Alignment is switched to center only after the title and legend are
                        // drawn, so the error text sits in the middle of the client rectangle.
                        if (Error != "")
                        {
                            sf.LineAlignment = StringAlignment.Center;
                            sf.Alignment = StringAlignment.Center;
                            g.DrawString(Sumo.Support.Conversion.LanguageSupport.Instance().Translate(Error), SumoGUITools.GUIUtility.DefaultFont, SumoSettings.CommonColors.Br_Black, this.ClientRectangle, sf);
                        }
                    }
                }
                catch (Exception ex)
                {
                    GSE.Logger.LogException(ex);
                }
            });
        }

        /// <summary>
        /// Leaves each series with exactly one empty point list, tagged with the engine's current
        /// run meta.
        /// </summary>
        public override void SimulationReset()
        {
            foreach (var serie in Chart.TimeLines)
            {
                serie.Data.Clear();
                serie.Data.Add(new ValueTuple<Sumo.Engine.SimRunMeta, Sumo.Support.DataManipulation.PointDList>(GSE.Engine.CurrentMeta, new PointDList()));
            }
        }

        /// <summary>
        /// Only the unit id is copied; the clone starts with the constructor's series and axes and
        /// has no data.
        /// </summary>
        public override object Clone()
        {
            return new SPATab()
            {
                ProcessUnitId = ProcessUnitId
            };
        }

        /// <summary>
        /// Accepts only drawing board drops that carry exactly one connector or process unit in
        /// total; one unit plus one connector is 2, so that drop is rejected.
        /// </summary>
        public override bool EnableDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(DropDrawingboardObjectArgs)))
            {
                var item = (DropDrawingboardObjectArgs)e.Data.GetData(typeof(DropDrawingboardObjectArgs));
                if (item.Connectors.Count + item.ProcUnits.Count == 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A dropped process unit is used directly; for a connector, its owner's identifier is
        /// used. If neither count is 1, the id stays unchanged, but Error is still cleared.
        /// </summary>
        public override void ExecuteDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(DropDrawingboardObjectArgs)))
            {
                var item = (DropDrawingboardObjectArgs)e.Data.GetData(typeof(DropDrawingboardObjectArgs));
                if (item.ProcUnits.Count == 1)
                {
                    ProcessUnitId = item.ProcUnits[0].Identifier;
                }
                else if (item.Connectors.Count == 1)
                {
                    ProcessUnitId = item.Connectors[0].Owner.Identifier;
                }
                Error = "";
                // With a model loaded, a separate SPAListener built with true is asked once to
                // LoadSystemStateValue with an empty ListenedVariable and 0, before the repaint.
                if (GSE.Engine.IsModelLoaded)
                {
                    var spaListener = new SPAListener(this, true);
                    spaListener.LoadSystemStateValue(new ListenedVariable(), 0);
                }
                this.Refresh();
            }
        }

        /// <summary>
        /// Restores the unit id, then series data from the binary file named by "datasrc". It
        /// returns early, keeping the constructor's empty series, when the file is absent or the
        /// number of child nodes differs from the number of series.
        /// </summary>
        public override void FromXML(XmlNode node)
        {
            base.FromXML(node);
            ProcessUnitId = Sumo.Support.Conversion.ProjectXmlHelper.ReadParamInt(node, "pu", -9999);
            var sFile = Sumo.Support.Conversion.ProjectXmlHelper.ReadParamString(node, "datasrc", "");
            if (sFile == "" || !SumoFileHandler.Exists(System.IO.Path.Combine(GSE.Project.ProjectDataPath, sFile)))
            {
                return;
            }
            if (node.ChildNodes.Count != Chart.TimeLines.Count)
            {
                return;
            }
            // Read only after both checks pass; a missing attribute keeps the current chart value.
            Chart.MaxY = Sumo.Support.Conversion.ProjectXmlHelper.ReadParamDouble(node, "maxy", Chart.MaxY);
            Chart.MinX = Sumo.Support.Conversion.ProjectXmlHelper.ReadParamDouble(node, "minx", Chart.MinX);
            Chart.MinY = Sumo.Support.Conversion.ProjectXmlHelper.ReadParamDouble(node, "miny", Chart.MinY);

            var listner = Sumo.Support.Conversion.BinaryListLoader.Load(GSE.Project.ProjectDataPath, sFile);
            var i = 0;
            // Each "serie" node fills the series at the same position. Any other node name stops
            // the load, and series already filled keep their data.
            foreach (XmlNode serie in node.ChildNodes)
            {
                if (serie.Name != "serie")
                {
                    return;
                }
                var chartline = Chart.TimeLines[i];
                chartline.Data.Clear();
                foreach (XmlNode line in serie.ChildNodes)
                {
                    if (line.Name == "line")
                    {
                        int metaId = Sumo.Support.Conversion.ProjectXmlHelper.ReadParamInt(line, "meta", 0);
                        var columnId = Sumo.Support.Conversion.ProjectXmlHelper.ReadParamInt(line, "xid", -1);
                        var columnIdY = Sumo.Support.Conversion.ProjectXmlHelper.ReadParamInt(line, "yid", -1);
                        // A line is used only when both column indices fall inside the loaded
                        // list; otherwise it is skipped.
                        if (columnId >= 0 && columnIdY >= 0 && columnId < listner.Count && columnIdY < listner.Count)
                        {
                            var meta = GSE.Simulate.GetSimRunMetaById(metaId);

                            var points = new PointDList();
                            // Points are paired up to the shorter column, so 5 X values and 3 Y
                            // values give 3 points.
                            for (var p = 0; p < listner[columnId].Count && p < listner[columnIdY].Count; p++)
                            {
                                points.Add(new PointD(listner[columnId][p], listner[columnIdY][p]));
                            }
                            chartline.Data.Add(new ValueTuple<SimRunMeta, PointDList>(meta, points));
                        }
                    }
                }
                // A series with no usable line gets one empty entry with SimRunMeta.Empty, so
                // every series holds at least one entry.
                if (chartline.Data.Count == 0)
                {
                    chartline.Data.Add(new ValueTuple<SimRunMeta, PointDList>(SimRunMeta.Empty, new PointDList()));
                }
                i++;
            }
        }

        /// <summary>
        /// Writes each data entry of each series as an X list followed by a Y list in a binary
        /// file. The XML records the indices that WriteListSize returned as xid and yid, which
        /// FromXML uses to look up the loaded lists.
        /// </summary>
        public override void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            // The file name is built from the tab's identifier, for example "spa7.blst" when
            // UniqueIdentifier is 7.
            var file = string.Format("spa{0}.blst", UniqueIdentifier);
            using (var writer = new Sumo.Support.Conversion.BinaryListSaver(GSE.Project.GetSavingPath(), file))
            {
                sbuilder.IncludeFile(file);
                Sumo.Support.Conversion.ProjectXmlHelper.StartXmlTag(sbuilder, "spatab");
                Sumo.Support.Conversion.ProjectXmlHelper.AddXmlParam(sbuilder, "name", Text);
                Sumo.Support.Conversion.ProjectXmlHelper.AddXmlParam(sbuilder, "color", Sumo.Support.Conversion.DConv.ColorToHex4(ITCPage_Color));
                Sumo.Support.Conversion.ProjectXmlHelper.AddXmlParam(sbuilder, "pu", ProcessUnitId.ToString());
                Sumo.Support.Conversion.ProjectXmlHelper.AddXmlParam(sbuilder, "id", UniqueIdentifier.ToString());
                Sumo.Support.Conversion.ProjectXmlHelper.AddXmlParam(sbuilder, "datasrc", file);
                Sumo.Support.Conversion.ProjectXmlHelper.AddXmlParam(sbuilder, "maxx", AlriBex.Support.SumoConverter.ToString(Chart.MaxX));
                Sumo.Support.Conversion.ProjectXmlHelper.AddXmlParam(sbuilder, "maxy", AlriBex.Support.SumoConverter.ToString(Chart.MaxY));
                Sumo.Support.Conversion.ProjectXmlHelper.AddXmlParam(sbuilder, "minx", AlriBex.Support.SumoConverter.ToString(Chart.MinX));
                Sumo.Support.Conversion.ProjectXmlHelper.AddXmlParam(sbuilder, "miny", AlriBex.Support.SumoConverter.ToString(Chart.MinY));
                // StartXmlTag leaves the tag open for AddXmlParam, so ">" is appended here to
                // close the opening tag.
                sbuilder.Append(">\n");
                foreach (var serie in Chart.TimeLines)
                {
                    Sumo.Support.Conversion.ProjectXmlHelper.StartXmlTag(sbuilder, "serie");
                    sbuilder.Append(">\n");
                    foreach (var pair in serie.Data)
                    {
                        var count = pair.Item2.Count;
                        var x = writer.WriteListSize(count);
                        var sp = pair.Item2.Start;
                        // Walks the linked point list from Start through Next for Count steps; the
                        // X pass and the Y pass each start again from Start.
                        for (var i = 0; i < count; i++)
                        {
                            writer.WriteElement(sp.Value.X);
                            sp = sp.Next;
                        }
                        var y = writer.WriteListSize(count);
                        sp = pair.Item2.Start;
                        for (var i = 0; i < count; i++)
                        {
                            writer.WriteElement(sp.Value.Y);
                            sp = sp.Next;
                        }
                        Sumo.Support.Conversion.ProjectXmlHelper.StartXmlTag(sbuilder, "line");
                        Sumo.Support.Conversion.ProjectXmlHelper.AddXmlParam(sbuilder, "meta", pair.Item1.ID.ToString());
                        Sumo.Support.Conversion.ProjectXmlHelper.AddXmlParam(sbuilder, "xid", x.ToString());
                        Sumo.Support.Conversion.ProjectXmlHelper.AddXmlParam(sbuilder, "yid", y.ToString());
                        // Each data entry becomes one self-closed "line" element.
                        sbuilder.Append("/>\n");
                    }
                    Sumo.Support.Conversion.ProjectXmlHelper.CloseXmlTag(sbuilder, "serie");
                }
                Sumo.Support.Conversion.ProjectXmlHelper.CloseXmlTag(sbuilder, "spatab");
            }
        }

        /// <summary>
        /// Clearing the pool first keeps repeated calls from piling up listeners; one SPAListener
        /// built with false is keyed on "Sumo__Time".
        /// </summary>
        public override void RegisterListeners(bool simStart)
        {
            this._listeners.Clear();
            this._listeners.AddListener("Sumo__Time", new Sumo.GUI.Charts.Timecharts.SPAListener(this, false));
            this._listeners.RegisterListeners(simStart);
        }

        /// <summary>
        /// Has no work to do; SimulationReset clears the series data.
        /// </summary>
        public override void Reset()
        {
        }

        public override void StartUpdate()
        {
        }

        /// <summary>
        /// Repaints only when Redraw is set and the tab is visible. PleaseRefresh clears the flag,
        /// so later calls skip the repaint until Redraw is true again.
        /// </summary>
        public override void StopUpdate()
        {
            if (this.Redraw && this.Visible)
            {
                this.PleaseRefresh();
            }
        }

        public void PleaseRefresh()
        {
            this.Refresh();
            this.Redraw = false;
        }

        public override void UnregisterListeners()
        {
            this._listeners.UnregisterListeners();
        }

        public override void UpdateFromEngine(Sumo.Engine.ProtoEngine engine)
        {
        }
    }

    /// <summary>
    /// The file is a sequence of records. An X record is byte 0x00, an int32 count and that many
    /// doubles. A Y record is byte 0x02, the int32 index of an X record and as many doubles as that
    /// record holds. Both use BitConverter's native byte order.
    /// </summary>
    internal class SimpleBinaryTimeChartSerializer : ITimeChartSerializer
    {
        /// <summary>
        /// 1024 bytes hold exactly maxlen (128) doubles, so LoadDoubleList fills this buffer in
        /// chunks of at most 128 values.
        /// </summary>
        private byte[] _buffer = new byte[1024];

        private const byte Header_X = 0x00;
        private const byte Header_Y = 0x02;

        /// <summary>
        /// Count the X and Y records written or read; Save and Load reset both to 0.
        /// </summary>
        private int _xLine = 0;
        private int _yLine = 0;

        private const int maxlen = 128;

        private void WriteDouble(FileStream fs, double d)
        {
            var bytes = BitConverter.GetBytes(d);
            fs.Write(bytes, 0, bytes.Length);
        }

        private void WriteInt(FileStream fs, int d)
        {
            var bytes = BitConverter.GetBytes(d);
            fs.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Counts the points first so the count can precede the values. Returns this record's
        /// index, then increments the counter.
        /// </summary>
        private int SaveXLine(FileStream fs,
          Sumo.GUI.Charts.Timecharts.CustomCharts.TimeLine tl, out int count)
        {
            fs.WriteByte(Header_X);
            count = 0;
            for (var pl = tl.Points.Start; pl != null; pl = pl.Next)
            {
                count++;
            }
            WriteInt(fs, count);
            var pl1 = tl.Points.Start;
            for (var i = 0; i < count; i++)
            {
                if (pl1 != null)
                {
                    WriteDouble(fs, pl1.Value.X);
                    pl1 = pl1.Next;
                }
                else
                {
                    WriteDouble(fs, 0.0);
                }
            }
            return _xLine++;
        }

        /// <summary>
        /// Writes exactly count Y values, the length of the X record it refers to. A series with
        /// fewer points is padded with 0.0, and a series with more points is cut at count.
        /// </summary>
        private int SaveYLine(FileStream fs, Sumo.GUI.Charts.Timecharts.CustomCharts.TimeLine tl, int xIndex, int count)
        {
            fs.WriteByte(Header_Y);
            WriteInt(fs, xIndex);
            var pl = tl.Points.Start;
            for (var i = 0; i < count; i++)
            {
                if (pl != null)
                {
                    WriteDouble(fs, pl.Value.Y);
                    pl = pl.Next;
                }
                else
                {
                    WriteDouble(fs, 0.0);
                }
            }
            return _yLine++;
        }

        /// <summary>
        /// With saveAllX false, every series with a Reference shares one X record taken from the
        /// first such series; every other series gets its own. For series [A ref, B ref, C none],
        /// the file is X0 from A, Y(0) for A, Y(0) for B, X1 from C, then Y(1) for C.
        /// </summary>
        public void Save(Sumo.GUI.Charts.Timecharts.CustomCharts.TimeChart chart,
          Sumo.Logic.Projects.V1.BasicProject project,
          string filename,
          bool saveAllX = false)
        {
            _xLine = 0;
            _yLine = 0;
            var xPos = -1;
            var count = 0;
            // FileMode.Create replaces any existing file with the same name.
            var fs = new FileStream(filename, FileMode.Create);
            foreach (Sumo.GUI.Charts.Timecharts.CustomCharts.TimeLine tl in chart.TimeLines)
            {
                if (tl.Reference != null && !saveAllX)
                {
                    if (xPos < 0)
                    {
                        xPos = SaveXLine(fs, tl, out count);
                    }
                    SaveYLine(fs, tl, xPos, count);
                }
                else
                {
                    var xp2 = SaveXLine(fs, tl, out var c2);
                    SaveYLine(fs, tl, xp2, c2);
                }
            }
            fs.Close();
        }

        /// <summary>
        /// Reads length doubles in chunks and scales each by xmulti; a length of 300 is read as
        /// 128, 128 and 44.
        /// </summary>
        private List<double> LoadDoubleList(FileStream fs, int length, double xmulti)
        {
            var dl = new List<double>();
            while (length > 0)
            {
                var count = length > maxlen ? maxlen : length;
                length -= count;
                fs.Read(_buffer, 0, count * 8);
                for (var i = 0; i < count; i++)
                {
                    dl.Add(BitConverter.ToDouble(_buffer, i * 8) * xmulti);
                }
            }
            return dl;
        }

        /// <summary>
        /// X records are kept in the order they are read. The nth Y record fills
        /// chart.TimeLines[n], replacing its points, and only X values are scaled by xmulti. An
        /// unknown header or any other failure closes the file, logs the exception and adds a
        /// translated warning to the project's error list; series loaded before the failure keep
        /// their points.
        /// </summary>
        public void Load(Sumo.GUI.Charts.Timecharts.CustomCharts.TimeChart chart, Sumo.Logic.Projects.V1.BasicProject project, string filename, double xmulti)
        {
            FileStream fs = null;
            try
            {
                var xLines = new List<List<double>>();
                _xLine = 0;
                _yLine = 0;
                fs = new FileStream(filename, FileMode.Open);
                // Reads records until the stream position reaches the file length.
                while (fs.Position < fs.Length)
                {
                    var h = fs.ReadByte();
                    switch (h)
                    {
                        case Header_X:
                            {
                                fs.Read(_buffer, 0, 4);
                                var length = BitConverter.ToInt32(_buffer, 0);
                                xLines.Add(LoadDoubleList(fs, length, xmulti));
                            }
                            break;
                        case Header_Y:
                            {
                                fs.Read(_buffer, 0, 4);
                                var xLine = BitConverter.ToInt32(_buffer, 0);
                                // The number of Y values is taken from the referenced X record, so
                                // that X record must appear earlier in the file.
                                var yLine = LoadDoubleList(fs, xLines[xLine].Count, 1);
                                var tl = chart.TimeLines[_yLine];
                                tl.Points.Clear();
                                for (var i = 0; i < yLine.Count; i++)
                                {
                                    chart.AddDataPoint(tl, new Support.DataManipulation.PointD(xLines[xLine][i], yLine[i]), false);
                                }
                                _yLine++;
                            }
                            break;
                        default:
                            throw new Exception("Damaged");
                    }
                }
                fs.Close();
            }
            catch (Exception exc)
            {
                if (fs != null)
                {
                    fs.Close();
                }
                GSE.Logger.LogException(exc);
                project.ErrorManager.AddError(Sumo.Logic.Projects.BasicErrorTypes.Warning,
                  Sumo.Support.Conversion.LanguageSupport.Instance().Translate("@PROJECTISSUES_TIMECHART_DATADAMAGED"),
                  Sumo.Support.Conversion.LanguageSupport.Instance().Translate("@PROJECTISSUES_TIMECHART_DATADAMAGED_SUGGESTION"));
            }
        }
    }
}
