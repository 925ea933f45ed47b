/*
 * An XY chart plots simulated and measured series against a chosen engine variable on the x axis,
 * held in SumoNameXAxle. InitCharts sets the defaults: the engine time variable with an identity
 * millisecond conversion, growing x limits and automatic y limits. ObjectXML saves the axis
 * settings as attributes of an xychart element, and each series as a child element. The point data
 * goes into a separate binary list file, and each series records list indices into that file.
 * FromXML reads the same attributes back, recreates the series, and rebuilds their point lists
 * from that file, or loads a legacy .dat file instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Reflection;
using Sumo.Engine;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using AlriBex.Support;

using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.Timecharts
{
    /// <summary>
    /// TimeChart variant whose x axis can be any engine variable instead of time; the drawing
    /// surface and series list live in _chart.
    /// </summary>
    class XYChart : TimeChart
    {
        /// <summary>
        /// Double buffering is switched on both through the property and through the style flag, so
        /// the chart is painted off-screen before being shown.
        /// </summary>
        public XYChart(double stoptime) : base(stoptime)
        {
            DoubleBuffered = true;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Clones only the structure.
        /// </summary>
        public override object Clone()
        {
            // The copy is built with the current MaxX as its stop time, and CloneTo copies the
            // axis and display settings into it.
            XYChart chart = new XYChart(_chart.MaxX);
            _chart.CloneTo(chart.Chart);
            // Clears whatever series CloneTo placed in the copy, so that the loop below adds each
            // series exactly once, created anew from its variable Reference.
            chart._chart.TimeLines.Clear();
            chart.Chart.SumoNameXAxle = Chart.SumoNameXAxle;
            foreach (TimeLine tl in _chart.TimeLines)
            {
                chart.AddSimulatedParameter(tl.Reference);
            }
            return chart;
        }

        /// <summary>
        /// Default setup for a new chart; FromXML may later overwrite all of these values from a
        /// saved project.
        /// </summary>
        protected override void InitCharts(double stoptime, string mode)
        {
            _chart.YAxle = "Value";
            // Both x limits grow with incoming data, and both y limits are chosen automatically.
            _chart.AutoXMin = _chart.AutoXMax = AutoMode.Growing;
            _chart.AutoYMax = _chart.AutoYMin = true;


            // Identity conversion: factor 1 and the same unit "ms" on both sides, so x values are
            // shown exactly as the engine reports them.
            _chart.XAxleConversion = new Sumo.Support.Conversion.UnitConverter.Conversion();
            _chart.XAxleConversion.Factor = 1;
            _chart.XAxleConversion.InCodeUnit = "ms";
            _chart.XAxleConversion.CurrentUnit = "ms";

            Scale(stoptime, mode);

            // The default x variable is the engine's time variable, so a fresh XY chart plots
            // against time until another variable is dropped onto its x axis.
            _chart.SumoNameXAxle = Sumo.Engine.VariableItem.Create(GSE.Engine, GSE.WorkingTable, "Sumo__Time");

            string imgPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Locks the chart only when stopTime &lt;= 0 and mode is "dynamic". For example, (0,
        /// "dynamic") locks it, while (0, "static") or (100, "dynamic") unlock it. In every case,
        /// AutoScale is turned on.
        /// </summary>
        public override void Scale(double stopTime, string mode)
        {
            _chart.Locked = (stopTime <= 0 && mode == "dynamic");
            _chart.AutoScale = true;
            _chart.HackFixXMaxAuto = 0;
        }

        protected override void MasterInstance_CurrentUnitSystemChanged(object sender, EventArgs e)
        {
            // undo the scaling so that it can be reapplied
            // based on the new unit system.
            if (Chart.AutoScale)
            {
                // Sets an inverted, empty range (MinX = +infinity, MaxX = -infinity), so the first
                // value seen in the new units is below MinX and above MaxX, and sets both limits.
                _chart.MinX = double.PositiveInfinity;
                _chart.MaxX = double.NegativeInfinity;
            }
            base.MasterInstance_CurrentUnitSystemChanged(sender, e);
        }

        protected override Sumo.Engine.Interfaces.IVariablesListener GetNewVariableListener(TimeLine tl)
        {
            // The listener keeps every steady-state point when the x axis is the steady-state
            // iteration counter, and only the latest one otherwise.
            return new XYListener(this, tl
                , Chart.SumoNameXAxle.FullName == "Sumo__CompositeIterations_SteadyState" ? ListenerSteadyBehav.Normal : ListenerSteadyBehav.FirstPoint);
        }

        /// <summary>
        /// The binary writer stays open for the whole method, and the using block closes the file
        /// only after all series have been written.
        /// </summary>
        public override void ObjectXML(IStringBuilder sbuilder, string tab, string datPath)
        {
            // The file name comes from Identifier; for example, identifier 7 gives xy7.blst. The
            // name is stored in datasrc so FromXML can find the file again.
            string binfilename = string.Format("xy{0}.blst", this.Identifier);
            using (var blswriter = new BinaryListSaver(datPath, binfilename))
            {
                sbuilder.IncludeFile(binfilename);

                sbuilder.Append(tab + "<xychart");
                ProjectXmlHelper.AddXmlParam(sbuilder, "title", this.Title);
                ProjectXmlHelper.AddXmlParam(sbuilder, "xaxle", _chart.SumoNameXAxle.FullName);
                ProjectXmlHelper.AddXmlParam(sbuilder, "autoscale", _chart.AutoScale.ToString());
                // The x auto modes are stored as booleans that are true only for Growing. Window
                // mode is written separately as windowmode, and FromXML turns that flag back into
                // AutoMode.Window for both limits.
                ProjectXmlHelper.AddXmlParam(sbuilder, "autoxmax", (_chart.AutoXMax == AutoMode.Growing).ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "autoymax", _chart.AutoYMax.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "autoxmin", (_chart.AutoXMin == AutoMode.Growing).ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "autoymin", _chart.AutoYMin.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "autoymin_right", _chart.AutoYMin_Right.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "autoymax_right", _chart.AutoYMax_Right.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "windowsize", SumoConverter.ToString((double)_chart.AutoXWindow));
                ProjectXmlHelper.AddXmlParam(sbuilder, "windowmode", (_chart.AutoXMax == AutoMode.Window).ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "maxx", SumoConverter.ToString(_chart.MaxX));
                ProjectXmlHelper.AddXmlParam(sbuilder, "maxy", SumoConverter.ToString(_chart.MaxY));
                ProjectXmlHelper.AddXmlParam(sbuilder, "minx", SumoConverter.ToString(_chart.MinX));
                ProjectXmlHelper.AddXmlParam(sbuilder, "miny", SumoConverter.ToString(_chart.MinY));
                ProjectXmlHelper.AddXmlParam(sbuilder, "miny_right", SumoConverter.ToString(_chart.MinY_Right));
                ProjectXmlHelper.AddXmlParam(sbuilder, "maxy_right", SumoConverter.ToString(_chart.MaxY_Right));
                ProjectXmlHelper.AddXmlParam(sbuilder, "splitx", _chart.SplitX.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "splity", _chart.SplitY.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "decx", _chart.XFormat.Decimals.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "decy", _chart.YFormat.Decimals.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "xunit", _chart.XAxleConversion.CurrentUnit);
                ProjectXmlHelper.AddXmlParam(sbuilder, "xincode", _chart.XAxleConversion.InCodeUnit);
                ProjectXmlHelper.AddXmlParam(sbuilder, "datasrc", binfilename);
                // AlterFunction is stored as its integer value; FromXML accepts only 0 and 1 back.
                ProjectXmlHelper.AddXmlParam(sbuilder, "yalter", ((int)_chart.AlterFunction).ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "hidemeasured", _chart.HideMeasuredData.ToString());
                sbuilder.Append(">\n");


                foreach (TimeLine tl in _chart.TimeLines)
                {
                    // A series with a variable Reference is saved as simulated and one without is
                    // saved as measured; FromXML switches on these two element names.
                    string tn = tl.Reference != null ? "simulated_serie" : "measured_serie";
                    sbuilder.Append(tab + "  <" + tn);
                    ProjectXmlHelper.AddXmlParam(sbuilder, "name", tl.Name);
                    ProjectXmlHelper.AddXmlParam(sbuilder, "color22", DConv.ColorToHex4(tl.Color));
                    ProjectXmlHelper.AddXmlParam(sbuilder, "enabled", tl.Visible.ToString());
                    ProjectXmlHelper.AddXmlParam(sbuilder, "lineWidth", SumoConverter.ToString((double)tl.Line));
                    ProjectXmlHelper.AddXmlParam(sbuilder, "pRadius", SumoConverter.ToString((double)tl.PRadius));
                    ProjectXmlHelper.AddXmlParam(sbuilder, "pStyle", ((int)tl.PointStyle).ToString());
                    ProjectXmlHelper.AddXmlParam(sbuilder, "incode_unit", tl.UnitConversion.InCodeUnit);
                    ProjectXmlHelper.AddXmlParam(sbuilder, "current_unit", tl.UnitConversion.CurrentUnit);
                    ProjectXmlHelper.AddXmlParam(sbuilder, "isrightaxis", tl.IsRight.ToString());

                    if (tl.Reference != null)
                    {
                        // The variable path and array index are written only for simulated series,
                        // and FromXML uses the array index to point the recreated variable at the
                        // same element.
                        ProjectXmlHelper.AddXmlParam(sbuilder, "sumopath", tl.Reference.FullName);
                        ProjectXmlHelper.AddXmlParam(sbuilder, "arrayindex", tl.Reference.ArrayIndex.ToString());
                    }

                    sbuilder.Append(">\n");

                    // Each entry in tl.Data pairs the metadata of a simulation run with its point
                    // list. X values and Y values are written as two separate binary lists, and
                    // the index returned for each list is recorded in xid and yid.
                    foreach (var x in tl.Data)
                    {
                        var count = x.Item2.Count;
                        int iiX = blswriter.WriteListSize(count);
                        // The block list is walked by following Next exactly count times, twice
                        // over, because X and Y go into different lists.
                        BlockListIterator<PointD> start = x.Item2.Start;
                        for (int i = 0; i < count; i++)
                        {
                            blswriter.WriteElement(start.Value.X);
                            start = start.Next;
                        }
                        int iiY = blswriter.WriteListSize(count);
                        start = x.Item2.Start;
                        for (int i = 0; i < count; i++)
                        {
                            blswriter.WriteElement(start.Value.Y);
                            start = start.Next;
                        }

                        ProjectXmlHelper.StartXmlTag(sbuilder, "line");
                        // meta stores the run's ID, which FromXML resolves again through
                        // GetSimRunMetaById.
                        ProjectXmlHelper.AddXmlParam(sbuilder, "meta", x.Item1.ID.ToString());
                        ProjectXmlHelper.AddXmlParam(sbuilder, "xid", iiX.ToString());
                        ProjectXmlHelper.AddXmlParam(sbuilder, "yid", iiY.ToString());
                        sbuilder.Append("/>\n");
                    }

                    ProjectXmlHelper.CloseXmlTag(sbuilder, tn);
                }
                sbuilder.Append(tab + "</xychart>\n");
            }
        }

        /// <summary>
        /// The title and xaxle attributes are read without defaults, so the node must carry both.
        /// Every other attribute falls back to the chart's current value or a fixed default.
        /// </summary>
        public override void FromXML(XmlNode node)
        {
            Title = node.Attributes["title"].Value;
            string xaxle = node.Attributes["xaxle"].Value;
            _chart.AutoScale = ProjectXmlHelper.ReadParamBool(node, "autoscale", _chart.AutoScale);
            _chart.AutoXMin = ProjectXmlHelper.ReadParamBool(node, "autoxmin", _chart.AutoXMin == AutoMode.Growing) ? AutoMode.Growing : AutoMode.None;
            _chart.AutoXMax = ProjectXmlHelper.ReadParamBool(node, "autoxmax", _chart.AutoXMax == AutoMode.Growing) ? AutoMode.Growing : AutoMode.None;
            _chart.AutoYMin = ProjectXmlHelper.ReadParamBool(node, "autoymin", _chart.AutoYMin);
            _chart.AutoYMax = ProjectXmlHelper.ReadParamBool(node, "autoymax", _chart.AutoYMax);
            // If the right-axis flags are absent, they take the left-axis values read just above.
            _chart.AutoYMin_Right = ProjectXmlHelper.ReadParamBool(node, "autoymin_right", _chart.AutoYMin);
            _chart.AutoYMax_Right = ProjectXmlHelper.ReadParamBool(node, "autoymax_right", _chart.AutoYMax);
            bool winmode = ProjectXmlHelper.ReadParamBool(node, "windowmode", false);
            _chart.AutoXWindow = (float)ProjectXmlHelper.ReadParamDouble(node, "windowsize", 1);
            // Window mode overrides the two x auto modes read earlier.
            if (winmode)
            {
                _chart.AutoXMin = _chart.AutoXMax = AutoMode.Window;
            }
            _chart.MaxX = ProjectXmlHelper.ReadParamDouble(node, "maxx", _chart.MaxX);
            _chart.MaxY = ProjectXmlHelper.ReadParamDouble(node, "maxy", _chart.MaxY);
            _chart.MinX = ProjectXmlHelper.ReadParamDouble(node, "minx", _chart.MinX);
            _chart.MinY = ProjectXmlHelper.ReadParamDouble(node, "miny", _chart.MinY);
            _chart.MinY_Right = ProjectXmlHelper.ReadParamDouble(node, "miny_right", _chart.MinY_Right);
            _chart.MaxY_Right = ProjectXmlHelper.ReadParamDouble(node, "maxy_right", _chart.MaxY_Right);
            _chart.SplitX = ProjectXmlHelper.ReadParamInt(node, "splitx", _chart.SplitX);
            _chart.SplitY = ProjectXmlHelper.ReadParamInt(node, "splity", _chart.SplitY);
            _chart.XFormat.Decimals = ProjectXmlHelper.ReadParamInt(node, "decx", _chart.XFormat.Decimals);
            _chart.YFormat.Decimals = ProjectXmlHelper.ReadParamInt(node, "decy", _chart.YFormat.Decimals);
            _chart.HideMeasuredData = ProjectXmlHelper.ReadParamBool(node, "hidemeasured", false);

            // The defaults are "!!SystemDefault!!" for the displayed unit and "?" for the in-code
            // unit. They are used only if the x variable resolves below.
            string unit = ProjectXmlHelper.ReadParamString(node, "xunit", "!!SystemDefault!!");
            string incode = ProjectXmlHelper.ReadParamString(node, "xincode", "?");
            string datasrcop = ProjectXmlHelper.ReadParamString(node, "datasrc", "");

            List<List<double>> blsVals = null;
            // Only .blst sources are loaded here. If loading fails, the exception is logged and
            // blsVals stays null, so the series keep the data they were created with.
            if (datasrcop.EndsWith(".blst"))
            {
                try
                {
                    blsVals = BinaryListLoader.Load(GSE.Project.ProjectDataPath, datasrcop);
                }
                catch (Exception ex)
                {
                    GSE.Logger.LogException(ex);
                    blsVals = null;
                }
            }
            int yaltfn = ProjectXmlHelper.ReadParamInt(node, "yalter", 0);
            // Values outside 0..1 leave the current AlterFunction unchanged.
            if (yaltfn >= 0 && yaltfn < 2)
            {
                _chart.AlterFunction = (AlterFunction)yaltfn;
            }


            var xaxleVar = Sumo.Engine.VariableItem.Create(null, GSE.WorkingTable, xaxle);

            // If the saved x variable cannot be resolved, the chart keeps the default time axis
            // and conversion from InitCharts. A warning is added naming the parent element's name
            // attribute, or "(null)" when it has none.
            if (xaxleVar.Type != Sumo.Engine.VariableType.Undefined)
            {
                _chart.SumoNameXAxle = xaxleVar;

                _chart.XAxleConversion = Sumo.Support.Conversion.UnitConverter.MasterInstance.GetConversion(incode, unit);
            }
            else
            {
                GSE.Project.ErrorManager.AddError(
                    Sumo.Logic.Projects.BasicErrorTypes.Warning,
                    LanguageSupport.Instance().Translate("@PROJECTISSUES_XAXLEMISSING",
                         new[] { node.ParentNode.Attributes["name"] == null ? "(null)" : node.ParentNode.Attributes["name"].Value, node.Attributes["xaxle"].Value }),
                    LanguageSupport.Instance().Translate("@PROJECTISSUES_XAXLEMISSING_SUGGESTION"),
                    Constants.IssuePriorities.Chart);
            }
            // Child elements with names other than the two series kinds are ignored, because tl
            // stays null for them.
            foreach (XmlNode child in node.ChildNodes)
            {
                string name = null;
                string smrId = null;
                int aindex = -1;
                TimeLine tl = null;
                switch (child.Name)
                {
                    case "simulated_serie":
                        name = ProjectXmlHelper.ReadParamString(child, "name", string.Empty);
                        smrId = ProjectXmlHelper.ReadParamString(child, "sumopath", name);
                        aindex = ProjectXmlHelper.ReadParamInt(child, "arrayindex", -1);

                        string varfullname = name;
                        // A parenthesised suffix is cut from the name before lookup; for example,
                        // "Unit.Var(2)" is looked up as "Unit.Var".
                        int idx = name.IndexOf('(');
                        if (idx >= 0)
                        {
                            varfullname = name.Substring(0, idx);
                        }

                        // avoid adding lock when projects are being loaded
                        var source = VariableItem.Create(null, GSE.WorkingTable, varfullname);
                        if (source.Type == Sumo.Engine.VariableType.Undefined)
                        {
                            GSE.Project.ErrorManager.AddError(
                                    Sumo.Logic.Projects.BasicErrorTypes.Warning,
                                    LanguageSupport.Instance().Translate("@PROJECTISSUES_TIMELINEMISSING",
                                        new[] { node.ParentNode.Attributes["name"] == null ? "(null)" : node.ParentNode.Attributes["name"].Value, child.Attributes["name"].Value }),
                                    LanguageSupport.Instance().Translate("@PROJECTISSUES_TIMELINEMISSING_SUGGESTION"),
                                    Constants.IssuePriorities.Chart);

                        }
                        else
                        {
                            // The array index comes from the file and is -1 when the attribute is
                            // absent.
                            source.ArrayIndex = aindex;
                            tl = AddSimulatedParameter(source);
                            tl.Visible = ProjectXmlHelper.ReadParamBool(child, "enabled", true);
                            tl.IsRight = ProjectXmlHelper.ReadParamBool(child, "isrightaxis", false);
                        }

                        break;
                    case "measured_serie":
                        name = ProjectXmlHelper.ReadParamString(child, "name", string.Empty);
                        // Measured series are always created, with a conversion built from their
                        // saved units; empty strings are passed when the units are missing.
                        tl = AddMeasuredParameter(name, UnitConverter.MasterInstance.GetConversion(ProjectXmlHelper.ReadParamString(child, "incode_unit", ""), ProjectXmlHelper.ReadParamString(child, "current_unit", "")));
                        tl.IsRight = ProjectXmlHelper.ReadParamBool(child, "isrightaxis", false);
                        break;
                }
                if (tl != null)
                {
                    tl.Color = ProjectXmlHelper.ReadParamColor(child, "color22", tl.Color);
                    // The -999 default marks a missing attribute; only non-negative radii and line
                    // widths are applied.
                    double drad = ProjectXmlHelper.ReadParamDouble(child, "pRadius", -999);
                    if (drad >= 0) tl.PRadius = (float)drad;
                    drad = ProjectXmlHelper.ReadParamDouble(child, "lineWidth", -999);
                    if (drad >= 0) tl.Line = (float)drad;
                    int pstyle = ProjectXmlHelper.ReadParamInt(child, "pStyle", -1);
                    // Only point styles 0, 1 and 2 are accepted; any other value keeps the series'
                    // current style.
                    if (pstyle >= 0 && pstyle < 3)
                    {
                        tl.PointStyle = (PointStyle)pstyle;
                    }
                    // With binary data loaded, the series' data is replaced. Each line element
                    // whose xid and yid are both valid indices becomes one point list, pairing
                    // values up to the shorter list's length; for example, 5 x values and 4 y
                    // values give 4 points.
                    if (blsVals != null)
                    {
                        tl.Data.Clear();
                        foreach (XmlNode ch2 in child.ChildNodes)
                        {
                            if (ch2.Name == "line")
                            {
                                int ownerFunc = ProjectXmlHelper.ReadParamInt(ch2, "meta", 0);
                                int ixc = ProjectXmlHelper.ReadParamInt(ch2, "xid", -1);
                                int ixy = ProjectXmlHelper.ReadParamInt(ch2, "yid", -1);
                                if (ixc >= 0 && ixy >= 0 && ixc < blsVals.Count && ixy < blsVals.Count)
                                {
                                    var simRunRefOwner = GSE.Simulate.GetSimRunMetaById(ownerFunc);

                                    var dlist = new PointDList();
                                    for (int iix = 0; iix < blsVals[ixc].Count && iix < blsVals[ixy].Count; iix++)
                                    {
                                        dlist.Add(new PointD(blsVals[ixc][iix], blsVals[ixy][iix]));
                                    }

                                    tl.Data.Add((simRunRefOwner, dlist));
                                }
                            }
                        }

                        // Ensures every series has at least one entry, an empty point list tagged
                        // SimRunMeta.Empty, even when no line element was usable.
                        if (tl.Data.Count == 0)
                        {
                            tl.Data.Add((SimRunMeta.Empty, new PointDList()));
                        }
                    }
                }
            }

            // handle data  load from legacy storage format
            if (!String.IsNullOrEmpty(datasrcop) && datasrcop.EndsWith(".dat"))
                new SimpleBinaryTimeChartSerializer().Load(_chart, GSE.Project, Path.Combine(GSE.Project.ProjectDataPath, datasrcop), 1);
        }
    }
}
