using AlriBex.Support;
using Sumo.GUI.Charts.Styles;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.GUI.Charts.Timecharts.Commands;
using Sumo.Logic;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Sumo.Logic.Plants;
using Sumo.Support;
using Sumo.GUI.Basic.ToolTips;
using Sumo.GUI.Basic.ScrollBars;

namespace Sumo.GUI.Charts.Timecharts
{
    class TimeChart : UserControl, Sumo.Engine.Interfaces.IVariablesListenersContainer
    {
        public string Title { get; set; }
        public bool Redraw { get; set; }
        public CustomCharts.TimeChart Chart{get { return _chart; } }
        protected SimpleDataStyleMgr _styler = new SimpleDataStyleMgr();
        protected CustomCharts.TimeChart _chart = new CustomCharts.TimeChart();
        public int Identifier { get { return ParentTab.UniqueIdentifier; } }
        public OutputTab ParentTab { get; set; }
        protected TimeChartState _state;
        protected Point _zoomstart;
        protected Point _zoomcurr;
        protected static Pen _pn = new Pen(Color.Red);
        protected HashSet<ProcUnit> _referencedUnits = new HashSet<ProcUnit>();
        protected HashSet<Connector> _referencedConnectors = new HashSet<Connector>();
        protected VariableItem _defaultXAxis;
        protected LineSettingsForm _acw = new LineSettingsForm();
        public AlriBex.Support.Lock _modifyLock = new AlriBex.Support.Lock();
        private IVariablesListenersCollection _simulatedListeners = new ListenersPool();
        public bool IsRegistered { get { return _simulatedListeners.IsRegistered; } }
        bool _showing = false;
        private Dictionary<TimeLine, IVariablesListener> _simul = new Dictionary<TimeLine, IVariablesListener>();
        private List<TimeLine> _selected = new List<TimeLine>();
        public TimeChart(double stoptime)
        {
            InitializeComponent();
            pb_full.BackgroundImage = ImageCache.TimeChart_Full;
            pb_window.BackgroundImage = ImageCache.TimeChart_Window;
            sb_legend.ValueChanged.RegisterProject(new EventHandler<EventArgs>(sb_legend_ValueChanged));
            sb_legend.AttachedToControl = this;
            this.DoubleBuffered = true;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.Redraw = true;
            InitCharts(stoptime, "dynamic");
            UnitConverter.MasterInstance.CurrentUnitSystemChanged.RegisterProject(new EventHandler<EventArgs>(MasterInstance_CurrentUnitSystemChanged));

            LanguageSupport.Instance().AddControl(mi_settings, LanguageSupport.MenuItemText, "@TR_TIMECHART_CONTEXT_TIMELINE_SETTINGS");
            LanguageSupport.Instance().AddControl(mi_delete, LanguageSupport.MenuItemText, "@TR_TIMECHART_CONTEXT_TIMELINE_DELETE");
            LanguageSupport.Instance().AddControl(mi_jumptounit, LanguageSupport.MenuItemText, "@TR_TIMECHART_CONTEXT_TIMELINE_JUMPTOUNIT");

            LanguageSupport.Instance().AddControl(mi_y1_settings, LanguageSupport.MenuItemText, "@TR_AXISSETTINGS_PRIMARYY");
            LanguageSupport.Instance().AddControl(mi_y2_settings, LanguageSupport.MenuItemText, "@TR_AXISSETTINGS_SECONDARYY");
            LanguageSupport.Instance().AddControl(mi_x_settings, LanguageSupport.MenuItemText, "@TR_AXISSETTINGS_X");
            LanguageSupport.Instance().AddControl(mi_export, LanguageSupport.MenuItemText, "@TR_AXISSETTINGS_EXPORT");
            LanguageSupport.Instance().AddControl(mi_exportdata, LanguageSupport.MenuItemText, "@TR_AXISSETTINGS_EXPORTDATA");
            LanguageSupport.Instance().AddControl(mi_exportImage, LanguageSupport.MenuItemText, "@TR_AXISSETTINGS_EXPORTIMAGE");
        }

        private void sb_legend_ValueChanged(object sender, EventArgs e)
        {
            this.Refresh();
        }

        protected virtual void MasterInstance_CurrentUnitSystemChanged(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    this.MasterInstance_CurrentUnitSystemChanged(sender, e);
                });
                return;
            }
            _chart.Fast = false;
            if (_chart.AutoScale)
            {
                _chart.MinY = double.PositiveInfinity;
                _chart.MaxY = double.NegativeInfinity;
            }
            Refresh();
        }

        public virtual object Clone()
        {
            TimeChart clone = new TimeChart(this._chart.MaxX);
            this._chart.CloneTo(clone.Chart);
            clone._chart.TimeLines.Clear();
            foreach (CustomCharts.TimeLine tl in this._chart.TimeLines)
            {
                if (tl.Reference != null)
                {
                    clone.AddSimulatedParameter(tl.Reference);
                }
                else
                {
                    clone.AddMeasuredLine(tl.Clone(clone._chart));
                }
            }
            return clone;
        }

        protected virtual void InitCharts(double stoptime, string mode)
        {
            _defaultXAxis = _chart.SumoNameXAxle = VariableItem.Create(GSE.Engine, GSE.WorkingTable, "Sumo__Time", 3, null);
            _chart.YAxle = "Value";
            Scale(stoptime, mode);
        }

        public virtual void UpdateFromEngine(ProtoEngine engine)
        {
            _modifyLock.Protect(delegate
            {
                foreach (CustomCharts.TimeLine tl in _chart.TimeLines)
                {
                    if (tl.Reference != null)
                    {
                        tl.Reference.UpdateFromEngine(engine);
                        tl.Name = tl.Reference.GetIndexedSumoName();
                        if (tl.Reference.ReferredVariable != null)
                        {
                            tl.CheckUnitConv(true);
                            _chart.Fast = false;
                        }
                        tl.FormattedName = tl.Reference.ComputeFormattedName();
                    }
                }

                _chart.SumoNameXAxle.UpdateFromEngine(engine);
                if (_chart.SumoNameXAxle.ReferredVariable != null)
                {
                    _chart.XAxleConversion = UnitConverter.MasterInstance.GetConversion(
                        _chart.SumoNameXAxle.ReferredVariable.InCodeUnit, _chart.XAxleConversion.CurrentUnit);
                    if (_chart.XAxleConversion == null)
                    {
                        _chart.XAxleConversion = UnitConverter.MasterInstance.GetConversion(
                            _chart.SumoNameXAxle.ReferredVariable.InCodeUnit, "!!SystemDefault!!");
                    }
                    _chart.Fast = false;
                    if (_chart.AutoScale)
                    {
                        if (_chart.AutoXMax != AutoMode.None)
                        {
                            _chart.MaxX = double.NegativeInfinity;
                        }
                        if (_chart.AutoYMin)
                        {
                            _chart.MinY = double.PositiveInfinity;
                        }
                        if (_chart.AutoXMin != AutoMode.None)
                        {
                            _chart.MinX = double.PositiveInfinity;
                        }
                        if (_chart.AutoYMax)
                        {
                            _chart.MaxY = double.NegativeInfinity;
                        }
                    }
                }
            });
        }

        protected virtual Sumo.Engine.Interfaces.IVariablesListener GetNewVariableListener(TimeLine tl)
        {
            return new XYListener(this, tl, ListenerSteadyBehav.FirstPoint);
        }

        public CustomCharts.TimeLine AddSimulatedParameter(VariableItem reference)
        {
            return _modifyLock.Protect<CustomCharts.TimeLine>(delegate
            {
                CustomCharts.TimeLine tl = new CustomCharts.TimeLine(Sumo.Support.Conversion.UnitConverter.MasterInstance.GetConversion(
                        (reference.ReferredVariable == null ? "" : reference.ReferredVariable.InCodeUnit), "!!SystemDefault!!"));
                tl.Parent = _chart;
                tl.Name = reference.GetIndexedSumoName();
                tl.FormattedName = reference.ComputeFormattedName();
                tl.PointStyle = PointStyle.Square;
                tl.PRadius = 0F;
                tl.Line = 2F;
                tl.Reference = reference;
                tl.Color = _styler.GetNextStyle();
                _simul[tl] = GetNewVariableListener(tl);
                AddSerieToChart(tl);
                if (reference.OwnerUnit != null && !_referencedUnits.Contains(reference.OwnerUnit))
                {
                    _referencedUnits.Add(reference.OwnerUnit);
                }
                if (reference.OwnerConnector != null && !_referencedConnectors.Contains(reference.OwnerConnector))
                {
                    _referencedConnectors.Add(reference.OwnerConnector);
                }
                return tl;
            });
        }

        private void OwnerConnector_NameChanged(object sender, EventArgs e)
        {
            foreach(TimeLine tl in _chart.TimeLines)
            {
                if(tl.Reference != null && tl.Reference.OwnerConnector == sender)
                {
                    tl.Name = tl.Reference.GetIndexedSumoName();
                    tl.FormattedName = tl.Reference.ComputeFormattedName();
                }
            }
            _chart.Fast = false;
        }

        private void OwnerUnit_NameChanged(object sender, EventArgs e)
        {
            foreach (TimeLine tl in _chart.TimeLines)
            {
                if (tl.Reference != null && tl.Reference.OwnerUnit == sender)
                {
                    tl.Name = tl.Reference.GetIndexedSumoName();
                    tl.FormattedName = tl.Reference.ComputeFormattedName();
                }
            }
            _chart.Fast = false;
        }

        public void AddSerieToChart(CustomCharts.TimeLine s)
        {
            _modifyLock.Protect(delegate
            {
                _chart.TimeLines.Add(s);
                _chart.Fast = false;
                s.Parent = _chart;
                Refresh();
            });
        }

        private void cb_CheckedChanged(CustomCharts.TimeLine tl)
        {
            Chart.Fast = false;
            if (Chart.AutoScale)
            {
                if (Chart.AutoYMin)
                {
                    Chart.MinY = double.PositiveInfinity;
                }
                if (Chart.AutoYMax)
                {
                    Chart.MaxY = double.NegativeInfinity;
                }
            }
            Refresh();
        }

        public void AddMeasuredData(InputDataTable table)
        {
            _modifyLock.Protect(delegate
            {
                var referenceConversion = UnitConverter.MasterInstance.GetConversion(this.Chart.XAxleConversion.InCodeUnit, table.Columns[0].UnitConversion.InCodeUnit);
                if (referenceConversion == null)
                {
                    string importdimension = table.Columns[0].UnitConversion.CurrentUnit;
                    SumoMessageBox.Show(string.Format("X Axle is not measured in '{0}', try {1}", importdimension,
                        string.Join(", ", UnitConverter.MasterInstance.GetAvailableConversions(Chart.XAxleConversion.InCodeUnit))));
                        return;
                }
                TimeLine s = null;
                for (int c = 1; c < table.Columns.Count; c++)
                {
                    s = AddMeasuredParameter(table.Columns[c].ParameterSymbol, table.Columns[c].UnitConversion);
                    if (s != null)
                    {
                        for (int i = 0; i < table.Columns[c].Count; i++)
                        {
                            double val = table.Columns[c].GetNativeValue(i);
                            if (!double.IsNaN(val))
                            {
                                double timeFromData = table.Columns[0].GetNativeValue(i);
                                double time = referenceConversion.ConvertToNative(timeFromData);
                                _chart.AddDataPoint(s, new PointD(time, val), true);
                            }
                        }
                    }
                }
            });
        }

        public CustomCharts.TimeLine AddMeasuredParameter(string name, Sumo.Support.Conversion.UnitConverter.Conversion unit)
        {
            CustomCharts.TimeLine s = new CustomCharts.TimeLine(unit);
            s.Parent = _chart;
            if (name.StartsWith("Sumo__Plant__"))
            {
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@WARNING_DATAIMPORT_SUMONAME", name), LanguageSupport.Instance().Translate("@WARNING_DATAIMPORT_SUMONAME_SUGGESTION"), BasicErrorTypes.Warning));
                name = name.Substring("Sumo__Plant__".Length); //remove Sumo__Plant__ prefix
            }
            foreach (CustomCharts.TimeLine tl in _chart.TimeLines)
            {
                if (tl.Name == name)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@ERROR_DATAIMPORT_NAMEDUPLICATE", name), LanguageSupport.Instance().Translate("@ERROR_DATAIMPORT_NAMEDUPLICATE_SUGGESTION"), BasicErrorTypes.Error));
                    return null;
                }
            }
            s.Name = name;
            s.FormattedName = name;
            s.PointStyle = PointStyle.Diamond;
            s.Color = this._styler.GetNextStyle();
            s.PRadius = 4F;
            s.Line = 0F;
            AddSerieToChart(s);
            return s;
        }

        public void AddMeasuredLine(CustomCharts.TimeLine tl)
        {
            AddSerieToChart(tl);
        }

        public void Clear()
        {
            _chart.TimeLines.Clear();
        }

        public void SetParameterColor(string name, Color color)
        {
            CustomCharts.TimeLine tl = _chart.FindTimelineByName(name);
            if (tl != null)
            {
                tl.Color = color;
                _chart.Fast = false;
                return;
            }
        }

        private void doSetParameterData(string name, double time, double value)
        {
            CustomCharts.TimeLine a = _chart.FindTimelineByName(name);
            if (a != null)
            {
                _chart.AddDataPoint(a, new PointD(time, value), false);
            }
        }

        public CustomCharts.TimeLine ContainsParameter(string name)
        {
            foreach (CustomCharts.TimeLine tl in this._chart.TimeLines)
            {
                if (tl.Name == name)
                {
                    return tl;
                }
            }
            return null;
        }

        public void BindData(System.Data.OleDb.OleDbDataReader reader, string column)
        {
            throw new NotImplementedException("No binddata in the new timechart");
        }

        public void AlignSimulatedParameter(int id, double simulatedTime, double simulationStep, double realWorldTime)
        {
            doAlignSimulatedParameter(id, simulatedTime, simulationStep, realWorldTime);
        }

        private void doAlignSimulatedParameter(int id, double simulatedTime, double simulationStep, double realWorldTime)
        {
            throw new NotImplementedException("doAlignSimulatedParameter was never implemented");
        }


        public virtual void Scale(double stopTime, string mode)
        {
            _chart.Locked = (stopTime <= 0 && mode == "dynamic");
            if (_chart.SumoNameXAxle.FullName == "Sumo__Time")
            {
                if (stopTime > 0 && mode == "dynamic")
                {
                    _chart.AutoScale = true;
                    if (_chart.AutoXMin == AutoMode.Growing)
                        _chart.MinX = 0;
                    if (_chart.AutoXMax == AutoMode.Growing)
                        _chart.MaxX = stopTime;
                    _chart.HackFixXMaxAuto = stopTime;
                }
                else
                {
                    _chart.HackFixXMaxAuto = 0;
                }
            }
        }

        void MouseDownHandler(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _state = TimeChartState.Zooming;
                _zoomstart = e.Location;
            }
        }

        void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (_state == TimeChartState.Zooming)
            {
                if (_showing)
                {
                    ToolTipWindow.HideToolTip();
                    _showing = false;
                }
                _zoomcurr = e.Location;
                Refresh();
            }
            else
            {
                string text = "";
                
                text = _chart.Pointing(e.X, e.Y);

                if (_chart.Changed)
                {
                    Refresh();
                }
                if (!String.IsNullOrEmpty(text))
                {
                    if (_showing)
                    {
                        ToolTipWindow.UpdateToolTip("", text);
                        ToolTipWindow.UpdateToolTipPosition(e.X - 5, e.Y - 5, e.X + 5, e.Y + 5, e.X, e.Y);
                    }
                    else
                    {
                        ToolTipWindow.ShowToolTip("", text, e.X - 5, e.Y - 5, e.X + 5, e.Y + 5, e.X, e.Y);
                        _showing = true;
                    }
                }
                else
                {
                    if (_showing)
                    {
                        ToolTipWindow.HideToolTip();
                        _showing = false;
                    }
                } 
            }
        }

        void MouseDoubleClickHandler(object sender, MouseEventArgs e)
        {
            foreach (TimeLine tl in _chart.TimeLines)
            {
                if (tl.LegendPosition.Contains(e.X, e.Y))
                {
                    if (tl.LegendCheckbox.Contains(e.X, e.Y))
                    {
                        tl.Visible = !tl.Visible;
                        cb_CheckedChanged(tl);
                        return;
                    }
                    if (tl.LegendSwitchbox.Contains(e.X, e.Y))
                    {
                        tl.IsRight = !tl.IsRight;
                        cb_CheckedChanged(tl);
                        return;
                    }
                    _acw.ApplyChart(Chart, tl);
                    if (_acw.ShowDialog() == DialogResult.OK)
                    {
                        UndoManager.Instance.Execute(new CommandCopyTimechartSettings(GSE.Project, _acw.ModifiedChart, this._chart));
                        Refresh();
                    }
                    return;
                }
            }
        }

        public void RegisterListeners(bool simStart)
        {
            if (_defaultXAxis != null)
            {
                _chart.HideMeasuredData = GSE.Engine.CurrentMeta.HighlightedVariable != null;
                if (GSE.Engine.CurrentMeta.VerticalName != "Init" && simStart)
                {
                    if (GSE.Engine.CurrentMeta.HighlightedVariable != null)
                    {
                        _chart.SumoNameXAxle = GSE.Engine.CurrentMeta.HighlightedVariable;
                        _chart.AutoXMin = AutoMode.None;
                        _chart.AutoXMax = AutoMode.None;
                        _chart.MaxX = _chart.XAxleConversion.ConvertFromNative(GSE.Engine.CurrentMeta.HighlightedMax);
                        _chart.MinX = _chart.XAxleConversion.ConvertFromNative(GSE.Engine.CurrentMeta.HighlightedMin);
                    }
                    else if (_chart.SumoNameXAxle.FullName != _defaultXAxis.FullName)
                    {
                        _chart.SumoNameXAxle = _defaultXAxis;
                        _chart.FullView();
                    }
                }
            }
            _simulatedListeners.Clear();
            foreach (TimeLine tl in _chart.TimeLines)
            {
                if (_simul.ContainsKey(tl) && tl.Reference != null && GSE.Engine.Core.Variables.ContainsKey(tl.Reference.FullName))
                {
                    Variable variable = GSE.Engine.Core.Variables[tl.Reference.FullName];
                    if (tl.Reference.ArrayIndex >= 0)
                    {
                        _simulatedListeners.AddListener(_chart.SumoNameXAxle.FullName, _simul[tl]);
                        _simulatedListeners.AddListener(string.Format("{0}({1})", variable.FullName, tl.Reference.ArrayIndex), _simul[tl]);
                    }
                    else
                    {
                        _simulatedListeners.AddListener(_chart.SumoNameXAxle.FullName, _simul[tl]);
                        _simulatedListeners.AddListener(variable.FullName, _simul[tl]);
                    }
                }
            }
            _simulatedListeners.RegisterListeners(simStart);
        }

        public void UnregisterListeners()
        {
            _simulatedListeners.UnregisterListeners();
        }

        public void StartUpdate()
        {
        }

        public void StopUpdate()
        {
            if (Redraw)
            {
                Redraw = false;
                if (this.Visible)
                {
                    this.Refresh();
                }
            }
        }

        public virtual void ObjectXML(IStringBuilder sbuilder, string tab, string datPath)
        {
            string dataFile = string.Format("tc{0}.blst", Identifier);
            using (BinaryListSaver saver = new BinaryListSaver(datPath, dataFile))
            {
                sbuilder.IncludeFile(dataFile);
                sbuilder.Append(tab + "<timechart");
                ProjectXmlHelper.AddXmlParam(sbuilder, "title", Title);
                ProjectXmlHelper.AddXmlParam(sbuilder, "xaxle", _chart.SumoNameXAxle.FullName);
                ProjectXmlHelper.AddXmlParam(sbuilder, "autoscale", _chart.AutoScale.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "autoxmin", (_chart.AutoXMin == AutoMode.Growing).ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "autoxmax", (_chart.AutoXMax == AutoMode.Growing).ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "autoymin", _chart.AutoYMin.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "autoymax", _chart.AutoYMax.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "autoymin_right", _chart.AutoYMin_Right.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "autoymax_right", _chart.AutoYMax_Right.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "windowsize", AlriBex.Support.SumoConverter.ToString((double)_chart.AutoXWindow));
                ProjectXmlHelper.AddXmlParam(sbuilder, "windowmode", (_chart.AutoXMax == AutoMode.Window).ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "minx", AlriBex.Support.SumoConverter.ToString(_chart.MinX));
                ProjectXmlHelper.AddXmlParam(sbuilder, "maxx", AlriBex.Support.SumoConverter.ToString(_chart.MaxX));
                ProjectXmlHelper.AddXmlParam(sbuilder, "miny", AlriBex.Support.SumoConverter.ToString(_chart.MinY));
                ProjectXmlHelper.AddXmlParam(sbuilder, "maxy", AlriBex.Support.SumoConverter.ToString(_chart.MaxY));
                ProjectXmlHelper.AddXmlParam(sbuilder, "miny_right", AlriBex.Support.SumoConverter.ToString(_chart.MinY_Right));
                ProjectXmlHelper.AddXmlParam(sbuilder, "maxy_right", AlriBex.Support.SumoConverter.ToString(_chart.MaxY_Right));
                ProjectXmlHelper.AddXmlParam(sbuilder, "splitx", _chart.SplitX.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "splity", _chart.SplitY.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "decx", _chart.XFormat.Decimals.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "decy", _chart.YFormat.Decimals.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "xunit", _chart.XAxleConversion.CurrentUnit);
                ProjectXmlHelper.AddXmlParam(sbuilder, "datasrc", dataFile);
                ProjectXmlHelper.AddXmlParam(sbuilder, "yalter", ((int)_chart.AlterFunction).ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "xincode", _chart.XAxleConversion.InCodeUnit);
                ProjectXmlHelper.AddXmlParam(sbuilder, "hidemeasured", _chart.HideMeasuredData.ToString());
                sbuilder.Append(">\n");
                foreach (TimeLine tl in _chart.TimeLines)
                {
                    string tag = tl.Reference != null ? "simulated_serie" : "measured_serie";
                    sbuilder.Append(tab + "  <" + tag);
                    ProjectXmlHelper.AddXmlParam(sbuilder, "name", tl.Name);
                    ProjectXmlHelper.AddXmlParam(sbuilder, "color22", DConv.ColorToHex4(tl.Color));
                    ProjectXmlHelper.AddXmlParam(sbuilder, "enabled", tl.Visible.ToString());
                    ProjectXmlHelper.AddXmlParam(sbuilder, "lineWidth", AlriBex.Support.SumoConverter.ToString((double)tl.Line));
                    ProjectXmlHelper.AddXmlParam(sbuilder, "pRadius", AlriBex.Support.SumoConverter.ToString((double)tl.PRadius));
                    ProjectXmlHelper.AddXmlParam(sbuilder, "pStyle", ((int)tl.PointStyle).ToString());
                    ProjectXmlHelper.AddXmlParam(sbuilder, "incode_unit", tl.UnitConversion.InCodeUnit);
                    ProjectXmlHelper.AddXmlParam(sbuilder, "current_unit", tl.UnitConversion.CurrentUnit);
                    ProjectXmlHelper.AddXmlParam(sbuilder, "isrightaxis", tl.IsRight.ToString());
                    if (tl.Reference != null)
                    {
                        ProjectXmlHelper.AddXmlParam(sbuilder, "sumopath", tl.Reference.FullName);
                        ProjectXmlHelper.AddXmlParam(sbuilder, "arrayindex", tl.Reference.ArrayIndex.ToString());
                    }
                    sbuilder.Append(">\n");
                    foreach (ValueTuple<SimRunMeta, PointDList> linedata in tl.Data)
                    {
                        int count = linedata.Item2.Count;
                        int xid = saver.WriteListSize(count);
                        BlockListIterator<PointD> iter = linedata.Item2.Start;
                        for (int i = 0; i < count; i++)
                        {
                            saver.WriteElement(iter.Value.X);
                            iter = iter.Next;
                        }
                        int yid = saver.WriteListSize(count);
                        iter = linedata.Item2.Start;
                        for (int i = 0; i < count; i++)
                        {
                            saver.WriteElement(iter.Value.Y);
                            iter = iter.Next;
                        }
                        ProjectXmlHelper.StartXmlTag(sbuilder, "line");
                        ProjectXmlHelper.AddXmlParam(sbuilder, "meta", linedata.Item1.ID.ToString());
                        ProjectXmlHelper.AddXmlParam(sbuilder, "xid", xid.ToString());
                        ProjectXmlHelper.AddXmlParam(sbuilder, "yid", yid.ToString());
                        sbuilder.Append("/>\n");
                    }
                    ProjectXmlHelper.CloseXmlTag(sbuilder, tag);
                }
                sbuilder.Append(tab + "</timechart>\n");
            }
        }

        public virtual void FromXML(XmlNode node)
        {
            double xMultiplier = 1;
            Title = node.Attributes["title"].Value;
            _chart.AutoScale = ProjectXmlHelper.ReadParamBool(node, "autoscale", _chart.AutoScale);
            _chart.AutoXMin = ProjectXmlHelper.ReadParamBool(node, "autoxmin", _chart.AutoXMin == AutoMode.Growing) ? AutoMode.Growing : AutoMode.None;
            _chart.AutoXMax = ProjectXmlHelper.ReadParamBool(node, "autoxmax", _chart.AutoXMax == AutoMode.Growing) ? AutoMode.Growing : AutoMode.None;
            _chart.AutoYMin = ProjectXmlHelper.ReadParamBool(node, "autoymin", _chart.AutoYMin);
            _chart.AutoYMax = ProjectXmlHelper.ReadParamBool(node, "autoymax", _chart.AutoYMax);
            _chart.AutoYMin_Right = ProjectXmlHelper.ReadParamBool(node, "autoymin_right", _chart.AutoYMin);
            _chart.AutoYMax_Right = ProjectXmlHelper.ReadParamBool(node, "autoymax_right", _chart.AutoYMax);
            string xaxle = ProjectXmlHelper.ReadParamString(node, "xaxle", "Sumo__Time");
            string xunit = ProjectXmlHelper.ReadParamString(node, "xunit", "!!SystemDefault!!");
            string xincode = ProjectXmlHelper.ReadParamString(node, "xincode", "?");
            if (node.Attributes["xincode"] == null)
            {
                xMultiplier = Sumo.Support.DataManipulation.Constants.UnitConversion.DAY_TO_MS;
            }
            int yalter = ProjectXmlHelper.ReadParamInt(node, "yalter", 0);
            VariableItem xvariable = VariableItem.Create(null, GSE.WorkingTable, xaxle, 0, null);
            if (xvariable.Type != VariableType.Undefined)
            {
                _chart.SumoNameXAxle = xvariable;
                _chart.XAxleConversion = UnitConverter.MasterInstance.GetConversion(xincode, xunit);
            }
            else
            {
                GSE.Project.ErrorManager.AddError(BasicErrorTypes.Warning,
                    LanguageSupport.Instance().Translate("@PROJECTISSUES_XAXLEMISSING", node.ParentNode.Attributes["name"] == null ? "(null)" : node.ParentNode.Attributes["name"].Value, node.Attributes["xaxle"].Value),
                    LanguageSupport.Instance().Translate("@PROJECTISSUES_XAXLEMISSING_SUGGESTION"), Constants.IssuePriorities.Chart);
                _chart.XAxleConversion = UnitConverter.MasterInstance.GetConversion("ms", xunit);
            }
            if (_chart.XAxleConversion == null)
            {
                _chart.XAxleConversion = UnitConverter.MasterInstance.GetConversion("ms", "d");
            }
            if (yalter >= 0 && yalter < 2)
            {
                _chart.AlterFunction = (AlterFunction)yalter;
            }
            bool windowMode = ProjectXmlHelper.ReadParamBool(node, "windowmode", false);
            _chart.AutoXWindow = (float)ProjectXmlHelper.ReadParamDouble(node, "windowsize", 1);
            if (windowMode)
            {
                _chart.AutoXMin = _chart.AutoXMax = AutoMode.Window;
            }
            _chart.MinX = ProjectXmlHelper.ReadParamDouble(node, "minx", _chart.MinX) * xMultiplier;
            _chart.MaxX = ProjectXmlHelper.ReadParamDouble(node, "maxx", _chart.MaxX) * xMultiplier;
            _chart.MinY = ProjectXmlHelper.ReadParamDouble(node, "miny", _chart.MinY);
            _chart.MaxY = ProjectXmlHelper.ReadParamDouble(node, "maxy", _chart.MaxY);
            _chart.MinY_Right = ProjectXmlHelper.ReadParamDouble(node, "miny_right", _chart.MinY_Right);
            _chart.MaxY_Right = ProjectXmlHelper.ReadParamDouble(node, "maxy_right", _chart.MaxY_Right);
            _chart.SplitX = ProjectXmlHelper.ReadParamInt(node, "splitx", _chart.SplitX);
            _chart.SplitY = ProjectXmlHelper.ReadParamInt(node, "splity", _chart.SplitY);
            _chart.XFormat.Decimals = ProjectXmlHelper.ReadParamInt(node, "decx", _chart.XFormat.Decimals);
            _chart.YFormat.Decimals = ProjectXmlHelper.ReadParamInt(node, "decy", _chart.YFormat.Decimals);
            _chart.HideMeasuredData = ProjectXmlHelper.ReadParamBool(node, "hidemeasured", false);
            string datasrc = ProjectXmlHelper.ReadParamString(node, "datasrc", "");
            List<List<double>> lists = null;
            if (datasrc.EndsWith(".blst"))
            {
                try
                {
                    lists = BinaryListLoader.Load(GSE.Project.ProjectDataPath, datasrc);
                }
                catch (Exception ex)
                {
                    GSE.Logger.LogException(ex);
                    lists = null;
                }
            }
            foreach (XmlNode child in node.ChildNodes)
            {
                TimeLine tl = null;
                switch (child.Name)
                {
                    case "simulated_serie":
                        {
                            string name = ProjectXmlHelper.ReadParamString(child, "name", string.Empty);
                            string variableName = name;
                            int arrayIndex = ProjectXmlHelper.ReadParamInt(child, "arrayindex", -1);
                            int bracket = name.IndexOf('(');
                            if (bracket >= 0)
                            {
                                variableName = name.Substring(0, bracket);
                            }
                            VariableItem item = VariableItem.Create(null, GSE.WorkingTable, variableName, 0, null);
                            if (item.Type == VariableType.Undefined)
                            {
                                GSE.Project.ErrorManager.AddError(BasicErrorTypes.Warning,
                                    LanguageSupport.Instance().Translate("@PROJECTISSUES_TIMELINEMISSING", node.ParentNode.Attributes["name"] == null ? "(null)" : node.ParentNode.Attributes["name"].Value, child.Attributes["name"].Value),
                                    LanguageSupport.Instance().Translate("@PROJECTISSUES_TIMELINEMISSING_SUGGESTION"), Constants.IssuePriorities.Chart);
                                break;
                            }
                            item.ArrayIndex = arrayIndex;
                            tl = AddSimulatedParameter(item);
                            tl.Visible = ProjectXmlHelper.ReadParamBool(child, "enabled", true);
                            Sumo.Support.Conversion.UnitConverter.Conversion conversion = UnitConverter.MasterInstance.GetConversion(ProjectXmlHelper.ReadParamString(child, "incode_unit", ""), ProjectXmlHelper.ReadParamString(child, "current_unit", ""));
                            if (conversion != null)
                            {
                                tl.UnitConversion = conversion;
                            }
                            tl.IsRight = ProjectXmlHelper.ReadParamBool(child, "isrightaxis", false);
                            break;
                        }
                    case "measured_serie":
                        {
                            string name = ProjectXmlHelper.ReadParamString(child, "name", string.Empty);
                            tl = AddMeasuredParameter(name, UnitConverter.MasterInstance.GetConversion(ProjectXmlHelper.ReadParamString(child, "incode_unit", ""), ProjectXmlHelper.ReadParamString(child, "current_unit", "")));
                            if (tl != null)
                            {
                                tl.IsRight = ProjectXmlHelper.ReadParamBool(child, "isrightaxis", false);
                            }
                            break;
                        }
                }
                if (tl != null)
                {
                    tl.Color = ProjectXmlHelper.ReadParamColor(child, "color22", tl.Color);
                    double size = ProjectXmlHelper.ReadParamDouble(child, "pRadius", -999);
                    if (size >= 0)
                    {
                        tl.PRadius = (float)size;
                    }
                    size = ProjectXmlHelper.ReadParamDouble(child, "lineWidth", -999);
                    if (size >= 0)
                    {
                        tl.Line = (float)size;
                    }
                    int style = ProjectXmlHelper.ReadParamInt(child, "pStyle", -1);
                    if (style >= 0 && style < 3)
                    {
                        tl.PointStyle = (PointStyle)style;
                    }
                    if (lists != null)
                    {
                        tl.Data.Clear();
                        foreach (XmlNode line in child.ChildNodes)
                        {
                            if (line.Name == "line")
                            {
                                int metaId = ProjectXmlHelper.ReadParamInt(line, "meta", 0);
                                int xid = ProjectXmlHelper.ReadParamInt(line, "xid", -1);
                                int yid = ProjectXmlHelper.ReadParamInt(line, "yid", -1);
                                if (xid >= 0 && yid >= 0 && xid < lists.Count && yid < lists.Count)
                                {
                                    SimRunMeta meta = GSE.Simulate.GetSimRunMetaById(metaId);
                                    PointDList points = new PointDList();
                                    for (int i = 0; i < lists[xid].Count && i < lists[yid].Count; i++)
                                    {
                                        points.Add(new PointD(lists[xid][i], lists[yid][i]));
                                    }
                                    tl.Data.Add(new ValueTuple<SimRunMeta, PointDList>(meta, points));
                                }
                            }
                        }
                        if (tl.Data.Count == 0)
                        {
                            tl.Data.Add(new ValueTuple<SimRunMeta, PointDList>(SimRunMeta.Empty, new PointDList()));
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(datasrc) && datasrc.EndsWith(".dat"))
            {
                ITimeChartSerializer serializer = new SimpleBinaryTimeChartSerializer();
                serializer.Load(_chart, GSE.Project, Path.Combine(GSE.Project.ProjectDataPath, datasrc), xMultiplier);
            }
        }

        void TimeChart_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;
                GraphicsState varcs = g.Save();
                SizeF tl = _chart.Legend.Size(g);
                _chart.Width = this.ClientRectangle.Width - pb_full.Right - pb_full.Left;
                _chart.Height = this.ClientRectangle.Height;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                _chart.Paint(g, pb_full.Right + pb_full.Left, 0, tl.Width);
                float space = tl.Height - this.ClientRectangle.Height;
                if (space > 0 && _chart.Legend.Open)
                {
                    sb_legend.PreferredMaximum = space;
                    sb_legend.ViewArea = this.ClientRectangle.Height;
                    if (!sb_legend.Visible)
                    {
                        sb_legend.Show();
                    }
                    if (sb_legend.Value > space)
                    {
                        sb_legend.Value = space;
                    }
                }
                else
                {
                    if (sb_legend.Visible)
                    {
                        sb_legend.Hide();
                        sb_legend.Value = 0;
                        sb_legend.PreferredMaximum = 0;
                    }
                }
                _chart.Legend.PaintFromRight(g, this.Width - (sb_legend.Visible ? sb_legend.Width : 0), -sb_legend.Value, true);
                if (_state == TimeChartState.Zooming)
                {
                    g.Restore(varcs);

                    _pn.Color = Color.Red;
                    g.DrawRectangle(_pn, Sumo.Support.Conversion.DConv.RectangleFromPoints(_zoomstart.X, _zoomstart.Y, _zoomcurr.X, _zoomcurr.Y));
                }
            }
            catch(Exception ex)
            {
                GSE.Logger.LogException(ex);
            }
        }

        void TimeChart_Resize(object sender, EventArgs e)
        {
#if !DEBUG
            try
#endif
            {
                GSE.Logger.LogDebug("GUI_OPERATION", "RESIZE: timechart");
                if (_chart != null)
                {
                    this.Refresh();
                }
            }
#if !DEBUG
            catch (Exception ex)
            {
                GSE.Logger.LogError("GUI_OPERATION", "Resize Error");
                GSE.Logger.LogException(ex);
                Sumo.Support.Logging.SumoMessageBox.Show(string.Format("Resize error occured. Please send the log to support@vendor.example (logs are found at View->Directories->Logs)"));
            }
#endif
            
        }


        void TimeChart_Load(object sender, EventArgs e)
        {
            this.TimeChart_Resize(sender, e);
        }

        void TimeChart_VisibleChanged(object sender, EventArgs e)
        {
        }

        void MouseClickHandler(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                mi_varToOpt.Text = LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_MENUITEM_VARIABLETOOPTIMIZE");
                _selected.Clear();
                foreach (CustomCharts.TimeLine tl in _chart.TimeLines)
                {
                    if (tl.LegendPosition.Contains(e.X, e.Y))
                    {
                        _selected.Add(tl);
                        mi_settings.Enabled = true;
                        mi_varToOpt.Enabled = GSE.Simulate.Advanced && GSE.Simulate.CurrentScenario.IsOptimize && GSE.Engine.IsModelLoaded;
                        cm_timeline.Show(Cursor.Position);
                        return;
                    }
                }
                foreach (CustomCharts.TimeLine tl in _chart.TimeLines)
                {
                    if (tl.HighLighted)
                    {
                        _selected.Add(tl);
                    }
                }
                if (_selected.Count > 0)
                {
                    mi_settings.Enabled = _selected.Count == 1;
                    mi_varToOpt.Enabled = _selected.Count == 1 && GSE.Simulate.Advanced && GSE.Simulate.CurrentScenario.IsOptimize && GSE.Engine.IsModelLoaded;
                    cm_timeline.Show(Cursor.Position);
                    return;
                }
                cm.Show(Cursor.Position);
            }
            else if (e.Button == MouseButtons.Left)
            {
                if (_chart.Legend.OpenClose.Contains(e.X, e.Y))
                {
                    _chart.Legend.Open = !_chart.Legend.Open;
                    _chart.Fast = false;
                    return;
                }
                foreach (CustomCharts.TimeLine tl in _chart.TimeLines)
                {
                    if (tl.LegendCheckbox.Contains(e.Location))
                    {
                        tl.Visible = !tl.Visible;
                        cb_CheckedChanged(tl);
                        return;
                    }
                    if (tl.LegendSwitchbox.Contains(e.X, e.Y))
                    {
                        tl.IsRight = !tl.IsRight;
                        cb_CheckedChanged(tl);
                        return;
                    }
                }
            }
        }
        #region context menu for timelines
        private void mi_settings_Click(object sender, EventArgs e)
        {
            _acw.ApplyChart(Chart, _selected[0]);
            if (_acw.ShowDialog() == DialogResult.OK)
            {
                UndoManager.Instance.Execute(new CommandCopyTimechartSettings(GSE.Project, _acw.ModifiedChart, this.Chart));
                Refresh();
            }
        }
        private void mi_delete_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.Execute(new CommandRemoveTimeChartParameters(GSE.Project, this, _selected));
        }

        private void mi_jumptounit_Click(object sender, EventArgs e)
        {
            if(_selected.Count > 0 && _selected[0].Reference != null && _selected[0].Reference.OwnerUnit != null)
            {
                GSE.DrawingBoard.PlantView.Selected = _selected[0].Reference.OwnerUnit;
                GSE.DrawingBoard.PlantView.ClearUnitSelection();
                GSE.DrawingBoard.PlantView.AddUnitToSelection(GSE.DrawingBoard.PlantView.Selected);
                GSE.DrawingBoard.PlantView.Ev_SelectionChanged(false);
                GSE.DrawingBoard.JumpToUnit(GSE.DrawingBoard.PlantView.Selected);
            }
            else
            {
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_TIMECHART_NOUNITASSOCIATEDWITHLINE"),
                    LanguageSupport.Instance().Translate("@TR_GUI_INFO_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        #endregion
        private void pb_full_MouseEnter(object sender, EventArgs e)
        {
            ((PictureBox)sender).BackColor = Color.LightBlue;
            Point mouse = pb_full.PointToClient(Cursor.Position);
            ToolTipWindow.ShowToolTip("", LanguageSupport.Instance().Translate("@TR_TIMECHART_TOOLTIP_FULLVIEW"), 0, 0, pb_full.Width, pb_full.Height, mouse.X, mouse.Y);
        }

        private void pb_full_MouseLeave(object sender, EventArgs e)
        {
            ((PictureBox)sender).BackColor = Color.White;
        }

        private void pb_full_Click(object sender, EventArgs e)
        {
            this.Chart.FullView();
            this.Refresh();
        }

        private void pb_window_Click(object sender, EventArgs e)
        {
            this.Chart.AutoXWindow = (float)(this.Chart.MaxX - this.Chart.MinX);
            this.Chart.AutoXMin = AutoMode.Window;
            this.Chart.AutoXMax = AutoMode.Window;
            this.Chart.AutoYMin = true;
            this.Chart.AutoYMax = true;
            this.Chart.AutoScale = true;
            this.Chart.Fast = false;
            this.Refresh();
        }

        private void pb_window_MouseEnter(object sender, EventArgs e)
        {
            ((PictureBox)sender).BackColor = Color.LightBlue;
            Point mouse = pb_window.PointToClient(Cursor.Position);
            ToolTipWindow.ShowToolTip("", LanguageSupport.Instance().Translate("@TR_TIMECHART_TOOLTIP_WINDOWED"), 0, 0, pb_window.Width, pb_window.Height, mouse.X, mouse.Y);
        }

        private void mi_varToOpt_Click(object sender, EventArgs e)
        {
            List<VariableItem> vars = new List<VariableItem>();
            foreach (CustomCharts.TimeLine tl in _selected)
            {
                if(tl.Reference != null)
                {
                    vars.Add(tl.Reference);
                }
            }
            GSE.Simulate.CurrentScenario.ObjFunTab.AddVariable(vars);
        }

        private void mi_y1_settings_Click(object sender, EventArgs e)
        {
            AxisSettings ags = new AxisSettings();
            ags.MinAuto = _chart.AutoYMin;
            ags.MaxAuto = _chart.AutoYMax;

            ags.MinValue = _chart.MinY;
            ags.MaxValue = _chart.MaxY;
            ags.Decimals = _chart.YFormat.Decimals;
            ags.Splits = _chart.SplitY;

            AxisSettingsForm.GetSettings("@TR_AXISSETTINGS_PRIMARYY", ags);

            if (ags.Canceled)
            {
                return;
            }

            _chart.AutoYMin = ags.MinAuto;
            _chart.AutoYMax = ags.MaxAuto;
            _chart.MinY = ags.MinAuto ? 0 : ags.MinValue;
            _chart.MaxY = ags.MaxAuto ? double.NegativeInfinity : ags.MaxValue;
            _chart.YFormat.Decimals = ags.Decimals;
            _chart.SplitY = ags.Splits;
            _chart.SetMax();
            Refresh();
        }


        private void mi_y2_settings_Click(object sender, EventArgs e)
        {
            AxisSettings ags = new AxisSettings();
            ags.MinAuto = _chart.AutoYMin_Right;
            ags.MaxAuto = _chart.AutoYMax_Right;

            ags.MinValue = _chart.MinY_Right;
            ags.MaxValue = _chart.MaxY_Right;
            ags.Decimals = _chart.YFormat_Right.Decimals;
            ags.Splits = _chart.SplitY;

            AxisSettingsForm.GetSettings("@TR_AXISSETTINGS_SECONDARYY", ags);

            if (ags.Canceled)
            {
                return;
            }

            _chart.AutoYMin_Right = ags.MinAuto;
            _chart.AutoYMax_Right = ags.MaxAuto;
            _chart.MinY_Right = ags.MinAuto ? 0 : ags.MinValue;
            _chart.MaxY_Right = ags.MaxAuto ? double.NegativeInfinity : ags.MaxValue;
            _chart.YFormat_Right.Decimals = ags.Decimals;
            _chart.SplitY = ags.Splits;
            _chart.SetMax();
            Refresh();
        }

        private void mi_x_settings_Click(object sender, EventArgs e)
        {
            AxisSettings ags = new AxisSettings();
            ags.MinAuto = _chart.AutoXMin != AutoMode.None;
            ags.MaxAuto = _chart.AutoXMax != AutoMode.None;

            ags.MinValue = _chart.MinX;
            ags.MaxValue = _chart.MaxX;
            ags.CurrentUnit = _chart.XAxleConversion.CurrentUnit;
            ags.InCodeUnit = _chart.XAxleConversion.InCodeUnit;
            ags.Decimals = _chart.XFormat.Decimals;
            ags.Splits = _chart.SplitX;

            AxisSettingsForm.GetSettings("@TR_AXISSETTINGS_X", ags);

            if (ags.Canceled)
            {
                return;
            }

            _chart.XAxleConversion = UnitConverter.MasterInstance.GetConversion(_chart.XAxleConversion.InCodeUnit, ags.CurrentUnit); // conversion is needed because of changed time unit
            _chart.AutoXMin = ags.MinAuto ? AutoMode.Growing : AutoMode.None;
            _chart.AutoXMax = ags.MaxAuto ? AutoMode.Growing : AutoMode.None;
            _chart.MinX = ags.MinAuto ? 0 : ags.MinValue;
            _chart.MaxX = ags.MaxAuto ? _chart.HackFixXMaxAuto : ags.MaxValue;
            _chart.SplitX = ags.Splits;
            _chart.XFormat.Decimals = ags.Decimals;
            _chart.SetMax();
            Refresh();
        }

        private void mi_exportdata_Click(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "*.tsv|*.tsv";
            dlg.FileName = this.Parent.Text + ".tsv";
            if(dlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            using (StreamWriter writer = new StreamWriter(dlg.FileName))
            {
                List<ValueTuple<BlockListIterator<PointD>, TimeLine>> iters = new List<ValueTuple<BlockListIterator<PointD>, TimeLine>>();
                foreach (TimeLine tl in this._chart.TimeLines)
                {
                    foreach(var linedata in tl.Data)
                    {
                        writer.Write("\t" + linedata.Item1.HorizontalName);
                        iters.Add(new ValueTuple<BlockListIterator<PointD>, TimeLine>(linedata.Item2.Start, tl));
                    }
                }
                writer.WriteLine();
                writer.Write(this._chart.XAxle);
                foreach (TimeLine tl in this._chart.TimeLines)
                {
                    foreach (var linedata in tl.Data)
                    {
                        writer.Write("\t" + tl.FormattedName);
                    }
                }
                writer.WriteLine();
                writer.Write(this._chart.XAxleConversion.CurrentUnit);
                foreach (TimeLine tl in this._chart.TimeLines)
                {
                    foreach(var linedata in tl.Data)
                    {
                        writer.Write("\t" + tl.UnitConversion.CurrentUnit);
                    }
                }
                writer.WriteLine();
                int lines = iters.Count;
                while (lines > 0)
                {
                    double xvalue = double.PositiveInfinity;
                    foreach (ValueTuple<BlockListIterator<PointD>, TimeLine> iter in iters)
                    {
                        if (iter.Item1 != null && iter.Item1.Value.X < xvalue)
                        {
                            xvalue = iter.Item1.Value.X;
                        }
                    }
                    writer.Write(AlriBex.Support.SumoConverter.ToString(this._chart.XAxleConversion.ConvertFromNative(xvalue)));
                    for (int n = 0; n < iters.Count; n++)
                    {
                        if(iters[n].Item1 == null)
                        {
                            writer.Write("\t");
                        }
                        else if (iters[n].Item1.Value.X == xvalue)
                        {
                            writer.Write("\t" + AlriBex.Support.SumoConverter.ToString(iters[n].Item2.UnitConversion.ConvertFromNative(iters[n].Item1.Value.Y)));
                            iters[n] = new ValueTuple<BlockListIterator<PointD>, TimeLine>(iters[n].Item1.Next, iters[n].Item2);
                            if (iters[n].Item1 == null)
                            {
                                lines--;
                            }
                        }
                        else
                        {
                            writer.Write("\t");
                        }
                    }
                    writer.WriteLine();
                }
               
            }
        }

        private void mi_exportImage_Click(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "*.png|*.png";
            dlg.FileName = this.Parent.Text + ".png";
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            int w, h;
            bool open = _chart.Legend.Open; 
            _chart.Legend.Open = true;
            using (Bitmap unit = new Bitmap(1, 1))
            {
                using (Graphics gr = Graphics.FromImage(unit))
                {
                    SizeF legendsize = _chart.Legend.Size(gr);
                    w = (int)(_chart.Width + legendsize.Width + 1);
                    h = (int)(Math.Max(_chart.Height, legendsize.Height) + 1);
                }
            }
            using (Bitmap billboard = new Bitmap(w, h))
            {
                using (Graphics g = Graphics.FromImage(billboard))
                {
                    using (SolidBrush brush = new SolidBrush(Color.White))
                    {
                        g.FillRectangle(brush, 0, 0, w, h);
                    }
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    _chart.Paint(g, 0, 0, 0);
                    _chart.Legend.PaintFromRight(g, w, 0, false);
                    billboard.Save(dlg.FileName);
                }
            }
            _chart.Legend.Open = open;
        }

        private void MouseUpHandler(object sender, MouseEventArgs e)
        {
            if (_state == TimeChartState.Zooming)
            {
                if (e.Button == MouseButtons.Left && Math.Abs(e.X - _zoomstart.X) > 5 && Math.Abs(e.Y - _zoomstart.Y) > 5)
                {
                    PointF selectend = _chart.LastDrawedPointing.Pointing(e.X, e.Y);
                    PointF selectstart = _chart.LastDrawedPointing.Pointing(_zoomstart.X, _zoomstart.Y);
                    _chart.AutoXMax = selectstart.X > _chart.MaxX || selectend.X > _chart.MaxX ? AutoMode.Growing : AutoMode.None;
                    _chart.AutoXMin = AutoMode.None;
                    _chart.AutoYMax = _chart.AutoYMin = false;
                    _chart.MinX = (selectstart.X < selectend.X) ? selectstart.X : selectend.X;
                    _chart.MaxX = (selectstart.X > selectend.X) ? selectstart.X : selectend.X;
                    _chart.MinY = (selectstart.Y < selectend.Y) ? selectstart.Y : selectend.Y;
                    _chart.MaxY = (selectstart.Y > selectend.Y) ? selectstart.Y : selectend.Y;

                    selectend = _chart.LastDrawedPointing.Pointing2(e.X, e.Y);
                    selectstart = _chart.LastDrawedPointing.Pointing2(_zoomstart.X, _zoomstart.Y);
                    _chart.AutoYMax_Right = _chart.AutoYMin_Right = false;
                    _chart.MinY_Right = (selectstart.Y < selectend.Y) ? selectstart.Y : selectend.Y;
                    _chart.MaxY_Right = (selectstart.Y > selectend.Y) ? selectstart.Y : selectend.Y;
                    _chart.Fast = false;
                }
                _state = TimeChartState.None;
                Refresh();
            }
        }

        protected override void Dispose(bool disposing)
        {
            UnitConverter.MasterInstance.CurrentUnitSystemChanged.Unregister(new EventHandler<EventArgs>(MasterInstance_CurrentUnitSystemChanged));
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TimeChart));
            this.cm_timeline = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_settings = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_delete = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_jumptounit = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_varToOpt = new System.Windows.Forms.ToolStripMenuItem();
            this.pb_full = new System.Windows.Forms.PictureBox();
            this.pb_window = new System.Windows.Forms.PictureBox();
            this.sb_legend = new Sumo.GUI.Basic.ScrollBars.DyScrollBar();
            this.cm = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_x_settings = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_y1_settings = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_y2_settings = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_export = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_exportdata = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_exportImage = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_timeline.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_full)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_window)).BeginInit();
            this.cm.SuspendLayout();
            this.SuspendLayout();
            // 
            // cm_timeline
            // 
            this.cm_timeline.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_timeline.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_settings,
            this.mi_delete,
            this.mi_jumptounit,
            this.mi_varToOpt});
            this.cm_timeline.Name = "cm_timeline";
            this.cm_timeline.Size = new System.Drawing.Size(179, 92);
            // 
            // mi_settings
            // 
            this.mi_settings.Name = "mi_settings";
            this.mi_settings.Size = new System.Drawing.Size(178, 22);
            this.mi_settings.Text = "settings";
            this.mi_settings.Click += new System.EventHandler(this.mi_settings_Click);
            // 
            // mi_delete
            // 
            this.mi_delete.Name = "mi_delete";
            this.mi_delete.Size = new System.Drawing.Size(178, 22);
            this.mi_delete.Text = "delete";
            this.mi_delete.Click += new System.EventHandler(this.mi_delete_Click);
            // 
            // mi_jumptounit
            // 
            this.mi_jumptounit.Name = "mi_jumptounit";
            this.mi_jumptounit.Size = new System.Drawing.Size(178, 22);
            this.mi_jumptounit.Text = "jump to unit";
            this.mi_jumptounit.Click += new System.EventHandler(this.mi_jumptounit_Click);
            // 
            // mi_varToOpt
            // 
            this.mi_varToOpt.Name = "mi_varToOpt";
            this.mi_varToOpt.Size = new System.Drawing.Size(178, 22);
            this.mi_varToOpt.Text = "variable to optimize";
            this.mi_varToOpt.Click += new System.EventHandler(this.mi_varToOpt_Click);
            // 
            // pb_full
            // 
            this.pb_full.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pb_full.BackgroundImage")));
            this.pb_full.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pb_full.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pb_full.Location = new System.Drawing.Point(2, 2);
            this.pb_full.Margin = new System.Windows.Forms.Padding(2);
            this.pb_full.Name = "pb_full";
            this.pb_full.Size = new System.Drawing.Size(23, 25);
            this.pb_full.TabIndex = 1;
            this.pb_full.TabStop = false;
            this.pb_full.Click += new System.EventHandler(this.pb_full_Click);
            this.pb_full.MouseEnter += new System.EventHandler(this.pb_full_MouseEnter);
            this.pb_full.MouseLeave += new System.EventHandler(this.pb_full_MouseLeave);
            // 
            // pb_window
            // 
            this.pb_window.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pb_window.BackgroundImage")));
            this.pb_window.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pb_window.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pb_window.Location = new System.Drawing.Point(2, 32);
            this.pb_window.Margin = new System.Windows.Forms.Padding(2);
            this.pb_window.Name = "pb_window";
            this.pb_window.Size = new System.Drawing.Size(23, 25);
            this.pb_window.TabIndex = 2;
            this.pb_window.TabStop = false;
            this.pb_window.Click += new System.EventHandler(this.pb_window_Click);
            this.pb_window.MouseEnter += new System.EventHandler(this.pb_window_MouseEnter);
            this.pb_window.MouseLeave += new System.EventHandler(this.pb_full_MouseLeave);
            // 
            // sb_legend
            // 
            this.sb_legend.AttachedToControl = null;
            this.sb_legend.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.sb_legend.Bounded = true;
            this.sb_legend.ButtonArea = 20F;
            this.sb_legend.Dock = System.Windows.Forms.DockStyle.Right;
            this.sb_legend.LargeViewProportion = 0.5F;
            this.sb_legend.Location = new System.Drawing.Point(363, 0);
            this.sb_legend.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.sb_legend.Name = "sb_legend";
            this.sb_legend.PreferredMaximum = 100F;
            this.sb_legend.PreferredMinimum = 0F;
            this.sb_legend.Size = new System.Drawing.Size(20, 242);
            this.sb_legend.SmallChange = 1F;
            this.sb_legend.TabIndex = 3;
            this.sb_legend.Value = 0F;
            this.sb_legend.Vertical = true;
            this.sb_legend.ViewArea = 20F;
            this.sb_legend.WheelShift = false;
            this.sb_legend.WheelViewProportion = 0.000833F;
            // 
            // cm
            // 
            this.cm.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_x_settings,
            this.mi_y1_settings,
            this.mi_y2_settings,
            this.mi_export});
            this.cm.Name = "cm";
            this.cm.Size = new System.Drawing.Size(205, 114);
            // 
            // mi_x_settings
            // 
            this.mi_x_settings.Name = "mi_x_settings";
            this.mi_x_settings.Size = new System.Drawing.Size(204, 22);
            this.mi_x_settings.Text = "x axis settings";
            this.mi_x_settings.Click += new System.EventHandler(this.mi_x_settings_Click);
            // 
            // mi_y1_settings
            // 
            this.mi_y1_settings.Name = "mi_y1_settings";
            this.mi_y1_settings.Size = new System.Drawing.Size(204, 22);
            this.mi_y1_settings.Text = "primary Y axis settings";
            this.mi_y1_settings.Click += new System.EventHandler(this.mi_y1_settings_Click);
            // 
            // mi_y2_settings
            // 
            this.mi_y2_settings.Name = "mi_y2_settings";
            this.mi_y2_settings.Size = new System.Drawing.Size(204, 22);
            this.mi_y2_settings.Text = "secondary Y axis settings";
            this.mi_y2_settings.Click += new System.EventHandler(this.mi_y2_settings_Click);
            // 
            // mi_export
            // 
            this.mi_export.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_exportdata,
            this.mi_exportImage});
            this.mi_export.Name = "mi_export";
            this.mi_export.Size = new System.Drawing.Size(204, 22);
            this.mi_export.Text = "export";
            // 
            // mi_exportdata
            // 
            this.mi_exportdata.Name = "mi_exportdata";
            this.mi_exportdata.Size = new System.Drawing.Size(180, 22);
            this.mi_exportdata.Text = "export data";
            this.mi_exportdata.Click += new System.EventHandler(this.mi_exportdata_Click);
            // 
            // mi_exportImage
            // 
            this.mi_exportImage.Name = "mi_exportImage";
            this.mi_exportImage.Size = new System.Drawing.Size(180, 22);
            this.mi_exportImage.Text = "export image";
            this.mi_exportImage.Click += new System.EventHandler(this.mi_exportImage_Click);
            // 
            // TimeChart
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.sb_legend);
            this.Controls.Add(this.pb_window);
            this.Controls.Add(this.pb_full);
            this.Name = "TimeChart";
            this.Size = new System.Drawing.Size(383, 242);
            this.Load += new System.EventHandler(this.TimeChart_Load);
            this.VisibleChanged += new System.EventHandler(this.TimeChart_VisibleChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.TimeChart_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.MouseClickHandler);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.MouseDoubleClickHandler);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDownHandler);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MouseMoveHandler);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MouseUpHandler);
            this.Resize += new System.EventHandler(this.TimeChart_Resize);
            this.cm_timeline.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pb_full)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_window)).EndInit();
            this.cm.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ContextMenuStrip cm_timeline;
        private System.Windows.Forms.ToolStripMenuItem mi_settings;
        private System.Windows.Forms.ToolStripMenuItem mi_delete;
        private System.Windows.Forms.ToolStripMenuItem mi_jumptounit;
        private System.Windows.Forms.PictureBox pb_full;
        private System.Windows.Forms.PictureBox pb_window;
        #endregion

        private DyScrollBar sb_legend;
        private System.Windows.Forms.ToolStripMenuItem mi_varToOpt;
        private System.Windows.Forms.ContextMenuStrip cm;
        private System.Windows.Forms.ToolStripMenuItem mi_x_settings;
        private System.Windows.Forms.ToolStripMenuItem mi_y1_settings;
        private System.Windows.Forms.ToolStripMenuItem mi_y2_settings;
        private System.Windows.Forms.ToolStripMenuItem mi_export;
        private System.Windows.Forms.ToolStripMenuItem mi_exportdata;
        private System.Windows.Forms.ToolStripMenuItem mi_exportImage;
    }
}
