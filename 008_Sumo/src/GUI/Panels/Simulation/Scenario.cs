/*
 * Holds one simulation scenario: a vertical layout with an analyze/optimize selector, one
 * VariableSetter per enabled entry of the shared GSE.Simulate.ParameterSelection, and an
 * objective-function tab. UpdateLayout rebuilds the view from that selection and creates setters
 * on demand, keyed by Parameter, so their values survive rebuilds. Setter values reach the engine
 * either at once through vs_ValueChanged or as a script file through WriteScriptForCore. Both swap
 * the parameter's Value temporarily and then restore it. ObjectXml saves the scenario and FromXML
 * restores it, resolving saved symbols to model, unit or plant-wide parameters before applying the
 * stored setter values.
 */
using Sumo.GUI.Basic.InputFields;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.TableViews;
using Sumo.GUI.Charts.ObjFuns;
using Sumo.GUI.Panels.Simulation;
using Sumo.Logic.Models;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Plugins;
using Sumo.Plugins.PUConverter;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using static Sumo.Plugins.PluginList;

namespace Sumo.GUI.Panels.Simulation
{
    /// <summary>
    /// Keeps a translation key and translates it on every ToString call, so the combo box text
    /// follows the current language each time it is drawn.
    /// </summary>
    class TranslatedString
    {
        string _msg;
        public TranslatedString(string msg)
        {
            _msg = msg;
        }

        public override string ToString()
        {
            return LanguageSupport.Instance().Translate(_msg);
        }
    }

    class Scenario : IDisposable
    {
        #region Id Generator

        public static int NextID = 0;
        /// <summary>
        /// Returns the current counter and then increments it, so successive calls give 0, 1, 2 and
        /// so on across all scenarios.
        /// </summary>
        public static int GetId()
        {
            int ret = NextID;
            NextID++;
            return ret;
        }
        #endregion
        public int Identifier;

        public DyVerticalLayout Layout { get; private set; } = new DyVerticalLayout();
        public ComboBox CB_ScenarioType { get; private set; } = new ComboBox();
        /// <summary>
        /// Setters are created when first needed and are never removed here, so a parameter that is
        /// disabled and enabled again gets its old setter and values back.
        /// </summary>
        public Dictionary<Parameter, VariableSetter> VariableSetters { get; private set; } = new Dictionary<Parameter, VariableSetter>();

        /// <summary>
        /// Drives the checked/unchecked icon outside advanced mode, lets ScenarioAnalyzer pick
        /// scenarios to run, and is saved as the "selected" attribute.
        /// </summary>
        public bool SelectedForAnalysis = true;

        public ObjFunTab ObjFunTab { get; set; } = new ObjFunTab();

        /// <summary>
        /// Indexes 0 and 1 follow the order the items are added in the constructor; the same index
        /// is saved as "scenario_type".
        /// </summary>
        public bool IsAnalyze => CB_ScenarioType.SelectedIndex == 0;
        public bool IsOptimize => CB_ScenarioType.SelectedIndex == 1;
        public Scenario(int id)
        {
            Identifier = id;
            Layout.AutoVertical = true;
            CB_ScenarioType.DropDownStyle = ComboBoxStyle.DropDownList;
            CB_ScenarioType.SelectedIndexChanged += CB_ScenarioType_SelectedIndexChanged;
            CB_ScenarioType.Items.Add(new TranslatedString("@TR_SIMULATE_LABEL_SCENARIO_ANALYZE"));
            CB_ScenarioType.Items.Add(new TranslatedString("@TR_SIMULATE_LABEL_SCENARIO_OPTIMIZE"));
            // The handler is attached before this line, so moving from -1 to 0 fires it and runs
            // UpdateLayout(true) during construction, which needs GSE.Simulate to be available.
            CB_ScenarioType.SelectedIndex = 0;
            
        }

        private void CB_ScenarioType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The old icon is kept so the parent is redrawn only when the type switch actually
            // changed it, e.g. from the analysis icon to the optimization icon in advanced mode.
            var oldIcon = Layout.ITCPage_Icon;
            UpdateLayout(true);             //Update the view of this scenario
            if (oldIcon != Layout.ITCPage_Icon && Layout.Parent != null)    //If the icon changed, update the scenarios name in the listbox
                Layout.Parent.Refresh();
        }
        public void RefreshIcon()
        {
            // A tab titled "+" gets no icon; ScenarioAnalyzer also skips such tabs.
            if (Layout.ITCPage_Text == "+")
            {
                Layout.ITCPage_Icon = null;
            }
            else if (!GSE.Simulate.Advanced)
            {
                if (SelectedForAnalysis)
                    Layout.ITCPage_Icon = ImageCache.Scenario_Checked;
                else
                    Layout.ITCPage_Icon = ImageCache.Scenario_Unchecked;
            }
            else if (IsAnalyze)
                Layout.ITCPage_Icon = ImageCache.Scenario_Analysis;
            else
                Layout.ITCPage_Icon = ImageCache.Scenario_Optimization;
        }
        /// <summary>
        /// Rebuilds every row from scratch in the current selection order; selected is true when
        /// this scenario is the one on screen, so the chart tabs are switched to match it.
        /// </summary>
        public void UpdateLayout(bool selected)
        {
            Layout.Controls.Clear(); 
            Layout.Rows.Clear(); 

            RefreshIcon();
            if (GSE.Simulate.Advanced)
            {
                // Height is divided by the DPI scale plus 1, e.g. a 24-pixel combo at scale 1.5
                // gives 16 + 1 = 17.
                DyLayoutRow combine = new DyLayoutRow(CB_ScenarioType, (int)(CB_ScenarioType.Height/ Constants.DPI.DPIScale) + 1, true);
                Layout.Rows.Add(combine);
                Layout.Controls.Add(CB_ScenarioType);
            }
            

            foreach(var entry in GSE.Simulate.ParameterSelection.Entries)           //Add the parameters selected
            {
                if (entry.Enabled)
                {
                    // Each setter is made once per parameter and wired to vs_ValueChanged; later
                    // rebuilds reuse it.
                    if(!VariableSetters.ContainsKey(entry.Parameter))
                    {
                        VariableSetters[entry.Parameter] = new VariableSetter()
                            .Init(TableViewParameter.FromParameter(entry.Parameter), entry.Model,entry.ProcessUnitID);
                        VariableSetters[entry.Parameter].ValueChanged.RegisterPermanent((s, e) => { vs_ValueChanged(s, e); });
                    }
                    var vs = VariableSetters[entry.Parameter];
                    // Step fields appear only in advanced analysis mode.
                    vs.SetStepsPresent(GSE.Simulate.Advanced && IsAnalyze);
                    DyLayoutRow combine = new DyLayoutRow(vs, 1, true);
                    vs.DyLayoutRow = combine;
                    Layout.Rows.Add(combine);
                    Layout.Controls.Add(vs);
                    // Called after the setter is placed in the layout so it sizes itself to fit
                    // there.
                    vs.VariableSetter_Resize(this, EventArgs.Empty);                      //Resize to fit
                } 
            }

            if (selected)
            {
                //RefreshChartTabs
                if(GSE.Simulate.Advanced && !IsAnalyze)
                {
                    // In advanced optimization mode, chart slot 0 shows this scenario's
                    // objective-function tab, titled with the scenario's name.
                    var tabcontrol = GSE.Simulate.GetChartTabs();
                    ObjFunTab.ITCPage_Text = Layout.ITCPage_Text;
                    tabcontrol.SwapTab(0, ObjFunTab);
                    tabcontrol.SelectTab(0, false);
                    tabcontrol.RefreshButtons();
                }
                else if (GSE.Simulate.GetChartTabs().TabCount > 0)
                {
                    var tabcontrol = GSE.Simulate.GetChartTabs();
                    // In every other case, slot 0 gets the output setup's FakePage. If that page
                    // was selected, FirstButtonX is reset and selection moves to index 1.
                    tabcontrol.SwapTab(0, GSE.OutputSetup.FakePage);
                    if (tabcontrol.SelectedTab == GSE.OutputSetup.FakePage)
                    {
                        tabcontrol.FirstButtonX = 0;
                        tabcontrol.SelectTab(1, false);
                    }
                    tabcontrol.RefreshButtons();
                }
            }
            
            Layout.UpdateLayout();
        }

        /// <summary>
        /// Writes one core command per enabled selection entry into the file at path. Every enabled
        /// entry must already have a setter from UpdateLayout or ObjectXml, or the dictionary
        /// lookup throws KeyNotFoundException.
        /// </summary>
        public void WriteScriptForCore(string path, int id)
        {
            FileBuilder builder = new FileBuilder(path);
            foreach (var entry in GSE.Simulate.ParameterSelection.Entries)           //Add the parameters selected
            {
                if (entry.Enabled)
                {
                    var vsvalue = AlriBex.Support.SumoConverter.ToString(VariableSetters[entry.Parameter].Value);
                    var oldValue = entry.Parameter.Value;
                    // Value is swapped so GetCoreCommand renders the scenario's value, then set
                    // back so the parameter keeps its own value; ScenarioValue keeps the
                    // scenario's value.
                    entry.Parameter.Value = vsvalue;
                    entry.Parameter.ScenarioValue = vsvalue;
                    builder.Append(entry.Parameter.GetCoreCommand(true));
                    entry.Parameter.Value = oldValue;
                }
            }
            builder.Close();
        }

        /// <summary>
        /// A value change is sent at once only outside advanced mode and with a model loaded. It
        /// uses the same swap-and-restore as WriteScriptForCore, but sends the command straight to
        /// the engine.
        /// </summary>
        private void vs_ValueChanged(object sender, double old)
        {
            if (GSE.Simulate.Advanced)
                return;
            if (!GSE.Engine.IsModelLoaded)
                return;

            var vs = sender as VariableSetter;

            var vsvalue = AlriBex.Support.SumoConverter.ToString(vs.Value);
            var oldValue = vs.Parameter.Value;
            vs.Parameter.Value = vsvalue;
            vs.Parameter.ScenarioValue = vsvalue;
            GSE.Engine.SendCommand(vs.Parameter.GetCoreCommand(true));
            vs.Parameter.Value = oldValue;
        }

        public void Dispose()
        {
            Layout.Dispose();
            CB_ScenarioType.Dispose();
            // Every setter ever created is disposed, including those whose parameters are no
            // longer enabled.
            foreach (var vs in VariableSetters)
            {
                vs.Value.Dispose();
            }
        }

        /// <summary>
        /// Writes a scenario element whose active flag comes from the caller, then one self-closing
        /// parameter element per enabled entry, then the objective-function data.
        /// </summary>
        public void ObjectXml(IStringBuilder sbuilder, string tab, bool active)
        {
            sbuilder.Append(tab + "<scenario");
            ProjectXmlHelper.AddXmlParam(sbuilder, "id", Identifier.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Layout.Text);
            ProjectXmlHelper.AddXmlParam(sbuilder, "active", active.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "selected", SelectedForAnalysis.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "scenario_type", CB_ScenarioType.SelectedIndex.ToString());
            sbuilder.Append(">\n");

            foreach (var entry in GSE.Simulate.ParameterSelection.Entries.Where(e=>e.Enabled))           //Add the parameters selected
            {
                // Missing setters are created here just as in UpdateLayout, so a scenario that was
                // never shown can still be saved.
                if (!VariableSetters.ContainsKey(entry.Parameter))
                {
                    VariableSetters[entry.Parameter] = new VariableSetter()
                        .Init(TableViewParameter.FromParameter(entry.Parameter), entry.Model, entry.ProcessUnitID);
                    VariableSetters[entry.Parameter].ValueChanged.RegisterProject((s, e) => { vs_ValueChanged(s, e); });
                }
                var vs = VariableSetters[entry.Parameter];
                sbuilder.Append(tab + "    <parameter");
                ProjectXmlHelper.AddXmlParam(sbuilder, "sumosymbol", entry.Parameter.Symbol);
                ProjectXmlHelper.AddXmlParam(sbuilder, "value", SumoConverter.ToString(vs.Value));
                ProjectXmlHelper.AddXmlParam(sbuilder, "min", SumoConverter.ToString(vs.MinValue));
                ProjectXmlHelper.AddXmlParam(sbuilder, "max", SumoConverter.ToString(vs.MaxValue));
                ProjectXmlHelper.AddXmlParam(sbuilder, "steps", SumoConverter.ToString(vs.Steps));
                ProjectXmlHelper.AddXmlParam(sbuilder, "selected", vs.Selected.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "ownerunit", entry.ProcessUnitID.ToString());
                // An empty ownermodel makes FromXML fall back to the unit or plant-wide lookup.
                ProjectXmlHelper.AddXmlParam(sbuilder, "ownermodel", vs.IsModelParam ? GSE.WorkingTable.GlobalModel.Name : "");

                sbuilder.Append("/>\n");

            }
            ObjFunTab.ScenarioXml(sbuilder, tab + "  ");

            ProjectXmlHelper.CloseXmlTag(sbuilder, "scenario");

        }


        /// <summary>
        /// Works in two passes. The first resolves each saved parameter to a live Parameter and
        /// adds it to the shared selection if it is absent. The second rebuilds the layout, which
        /// creates setters, restores the type and applies the saved values.
        /// </summary>
        public void FromXML(XmlNode node)
        {
            Layout.Text = ProjectXmlHelper.ReadParamString(node, "name", "unnamed scenario");
            SelectedForAnalysis = ProjectXmlHelper.ReadParamBool(node, "selected",true);

            var toSetup = new List<(XmlNode, Parameter)>();

            foreach (XmlNode entryxml in node.ChildNodes)
            {
                if (entryxml.Name == "parameter")
                {
                    string sumosymbol = ProjectXmlHelper.ReadParamString(entryxml, "sumosymbol", "");
                    string value = ProjectXmlHelper.ReadParamString(entryxml, "value", "");
                    // int.MinValue marks a missing ownerunit, which is then treated as having no
                    // unit.
                    int unit = ProjectXmlHelper.ReadParamInt(entryxml, "ownerunit", int.MinValue);
                    string modelName = ProjectXmlHelper.ReadParamString(entryxml, "ownermodel", "");
                    Model model = ModelPalette.Instance().GetModel(modelName);

                    // A named model missing from the palette, or a unit id missing from the
                    // working table, drops the entry with a project-issue message.
                    if (model == null && modelName != "")
                    {
                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ProjectIssues,
                            string.Format("Scenario '{2}': Bad model for {0}. Parameter dropped (value: {1})", sumosymbol, value, Layout.Text),
                            "-", BasicErrorTypes.Error));
                        continue;
                    }
                    else if(unit != int.MinValue && !GSE.WorkingTable.Units.ContainsKey(unit))
                    {
                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ProjectIssues,
                            string.Format("Scenario '{2}': Bad unit for {0}. Parameter dropped (value: {1})", sumosymbol, value, Layout.Text),
                            "-", BasicErrorTypes.Error));
                        continue;
                    }


                    Parameter parameter = null;
                    SymbolCompatibilty translate = null;
                    ProcUnit pu = GSE.WorkingTable.Units.ContainsKey(unit) ? GSE.WorkingTable.Units[unit] : null;
                    string modelOrUnitorPlant = "";
                    try
                    {

                        // Model parameters go through PUConverter translation. When a real unit
                        // (not Plantwide) owns them, that unit's custom copy of the parameter is
                        // used; otherwise pu is cleared so the selection entry has no unit. A
                        // symbol missing from ParameterBySymbol throws and is reported by the
                        // catch below.
                        if (model != null)
                        {
                            modelOrUnitorPlant = model.Name;

                            GSE.UnitExpander.UpdateModelParameters(model);
                            translate = PluginList.PUConverter.GetSymbol(sumosymbol, model.Parameters.ParameterBySymbol);
                            parameter = model.Parameters.ParameterBySymbol[translate.ToSymbol];
                            if (pu != null && pu != GSE.WorkingTable.Plantwide)
                                parameter = pu.CustomModelParameters[modelName][parameter];
                            else
                                pu = null;
                        }
                        else if (pu != null)
                        {
                            modelOrUnitorPlant = pu.VisibleName;

                            GSE.UnitExpander.UpdateUnitParameters(GSE.WorkingTable, pu);
                            translate = PluginList.PUConverter.GetSymbol(sumosymbol, pu.Parameters.ParameterBySymbol);
                            // With no translation, parameter stays null and the entry is skipped
                            // without a message.
                            if (translate != null)
                                parameter = pu.Parameters.ParameterBySymbol[translate.ToSymbol];
                            else
                                parameter = null;
                        }
                        else
                        {
                            // With neither model nor unit, the raw symbol is looked up in
                            // Plantwide, then SRT, HRT and flow-dependent units. The first match
                            // wins; no match leaves parameter null and the entry is skipped.
                            modelOrUnitorPlant = "Plant";

                            GSE.UnitExpander.UpdatePlantwideParameters(GSE.WorkingTable);

                            if (GSE.WorkingTable.Plantwide.Parameters.ParameterBySymbol.ContainsKey(sumosymbol))
                                parameter = GSE.WorkingTable.Plantwide.Parameters.ParameterBySymbol[sumosymbol];
                            else if (GSE.WorkingTable.SRTUnit.Parameters.ParameterBySymbol.ContainsKey(sumosymbol))
                                parameter = GSE.WorkingTable.SRTUnit.Parameters.ParameterBySymbol[sumosymbol];
                            else if (GSE.WorkingTable.HRTUnit.Parameters.ParameterBySymbol.ContainsKey(sumosymbol))
                                parameter = GSE.WorkingTable.HRTUnit.Parameters.ParameterBySymbol[sumosymbol];
                            else if (GSE.WorkingTable.FlowDepUnit.Parameters.ParameterBySymbol.ContainsKey(sumosymbol))
                                parameter = GSE.WorkingTable.FlowDepUnit.Parameters.ParameterBySymbol[sumosymbol];

                        }

                        if (translate != null && !string.IsNullOrEmpty(translate.Message))
                        {
                            // A translation message becomes a warning, with the symbol, owner name
                            // and saved value passed to the translation.
                            GSE.Project.ErrorManager.AddError(
                                BasicErrorTypes.Warning,
                                LanguageSupport.Instance().TranslateEntryWithDefault(translate.Message, translate.Message, sumosymbol, modelOrUnitorPlant, value),
                                "-");
                        }


                        if (parameter != null)
                        {
                            parameter.AvailableOnSimulateTab = true;
                            // Adding the parameter to the selection makes UpdateLayout below
                            // create a setter for it.
                            if(!GSE.Simulate.ParameterSelection.Contains(parameter))
                            { 
                                GSE.Simulate.ParameterSelection.Add(pu, model, parameter);
                            }
                            // Each parameter is paired with its XML node so its saved values can
                            // be applied in the second pass.
                            toSetup.Add((entryxml, parameter));
                            
                        }

                    }
                    catch (Exception e)
                    {
                        GSE.Logger.LogException(e);
                        GSE.Project.ErrorManager.AddError(BasicErrorTypes.Warning, 
                            string.Format("Scenario '{2}': Sumo symbol {0} not found. Parameter dropped (value: {1})", sumosymbol, value, Layout.Text),
                            "-");
                    }
                    
                }
                if (entryxml.Name == "objfuntab")
                {
                    ObjFunTab.FromXML(entryxml);
                }

            }


            // false leaves the chart tabs untouched while loading.
            UpdateLayout(false);

            int castype = ProjectXmlHelper.ReadParamInt(node, "scenario_type", 0);
            // An out-of-range type keeps the current index. A valid, different index fires
            // SelectedIndexChanged and rebuilds the layout again.
            if(castype>=0 && castype < CB_ScenarioType.Items.Count)
            {
                CB_ScenarioType.SelectedIndex = castype;
            }
            //Parameters are setup as saved or default.
            
            if(VariableSetters.Count != toSetup.Count)
            {
                GSE.Logger.LogError("PROJECT", $"Number of variables saved with scenario ({VariableSetters.Count}) does not match filtered parameter count({toSetup.Count})");
                return;
            }

            foreach ((var entryxml, var key) in toSetup)
            {
                var vs = VariableSetters[key];
                vs.Selected = ProjectXmlHelper.ReadParamBool(entryxml, "selected", false);
                // Value is read first so the defaults below use it: a value of 10 gives Bounded(5)
                // as min, Bounded(15) as max, and 3 steps.
                vs.Value = ProjectXmlHelper.ReadParamDouble(entryxml, "value", 0);
                vs.MinValue = ProjectXmlHelper.ReadParamDouble(entryxml, "min", vs.Bounded(vs.Value * 0.5).Item1);
                vs.MaxValue = ProjectXmlHelper.ReadParamDouble(entryxml, "max", vs.Bounded(vs.Value * 1.5).Item1);
                vs.Steps = ProjectXmlHelper.ReadParamInt(entryxml, "steps", 3);
                // Refreshes the setter's input fields from the values just set.
                vs.UpdateFields();
            }



        }
    }
}
