/*
 * Builds the Map general equation, which copies a source variable onto one or more target units or
 * ports. CreateEq roots an EqMap with both sides set to "Q", hides the title and adds two variable
 * choosers, source first and target second; the handlers below rely on that order through the
 * fixed indexes 0 and 1. When the source or target elements change, the handlers rebuild the
 * matching chooser from the new unit's parameter tables and try to keep the previous selection. At
 * code generation each target is assigned the source's code, and target units hold a control-data
 * entry for the target variable under this chart.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Sumo.Translation;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.Logic;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class MapScheme : IEqScheme
    {
        #region IEqScheme Members

        public string Name { get { return "Map"; } }

        public string RegName { get { return "MAP"; } }

        public GeneralEquationTab CreateEq(BasicProject project, string name)
        {
            GeneralEquationTab tab = new GeneralEquationTab(project, name);
            EqMap div = new EqMap(tab.Chart, null);
            
            div.SetParameters(new string[] {"Q", "Q" });

            tab.Chart.RootElement = div;
            tab.Chart.ShowTitle = false;
            // Choosing a source variable sets the source's single parameter; the second callback
            // reruns the source refresh with the current source target.
            tab.VariableChoices.Add(new VariableChoices(
                "@TR_PLANTWIDE_GENERALEQUATION_MAP_VARIABLE_SOURCE",
                true, delegate(string s) { div.Source.SetParameters(new string[] { s }); }, project,
                delegate() { Source_TargetChanged(div.Source, div.Source.Target); }));
            tab.VariableChoices.Add(new VariableChoices(
                "@TR_PLANTWIDE_GENERALEQUATION_MAP_VARIABLE_TARGET",
                true, delegate(string s)
                {
                    string old = div.Targets.GetParameter(0);
                    foreach (EqUnitOrPort cur in div.Targets.Elements)
                    {
                        if (cur.Unit != null)
                        {
                            cur.Unit.ControlData.Remove(old, tab.Chart);
                            cur.Unit.ControlData.Add(s, tab.Chart);
                        }
                    }
                    div.Targets.SetParameters(new string[] { s });

                }, project, delegate() { }));
            // Element changes on either side are routed to the handlers below.
            div.Targets.TargetChanged.RegisterProject(Targets_TargetChanged);
            div.Source.TargetChanged.RegisterProject(Source_TargetChanged);
            UndoManager.Instance.Executed.RegisterProject(UndoManager_Command);
            UndoManager.Instance.Undone.RegisterProject(UndoManager_Command);
            UndoManager.Instance.Redone.RegisterProject(UndoManager_Command);

            Action<PlantwideInfo> extra = delegate(PlantwideInfo pinfo)
            {
                // For each target, one code line is added that assigns the source's element code
                // to the target's, named after the chart and in the source's measurement unit.
                string codeLocation = "Codelocation(Integrated; ZeroTime)";
                string unit = div.Source.GetMeasurementUnit();
                foreach (EqUnitOrPort port in div.Targets.Elements)
                    pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoCode(port.GetElementCode(null, false), tab.Chart.Name, div.Source.GetElementCode(null, false),
                       codeLocation, unit));
            };
            tab.Chart.ExtraEquations.Add(extra);
            return tab;
        }

        /// <summary>
        /// Refreshes chooser 0 after the source element changes. A target without a unit is
        /// cleared, and nothing else happens in that case.
        /// </summary>
        void Source_TargetChanged(object sender, EqUnitOrPort old)
        {
            EqDropArea sender2 = (EqDropArea)sender;
            int idx = 0;
            if (sender2.Target != null && sender2.Target.Unit == null)
                sender2.Target = null;
            if (sender2.Target != null)
            {
                GSE.UnitExpander.UpdateUnitParameters(sender2.Target.Unit.Parent, sender2.Target.Unit);
                // The current choice is remembered first: an index at or past the end of Choices
                // means the custom text, otherwise it is the symbol of the selected table's
                // selected row.
                int sel = sender2.Tab.VariableChoices[idx].SelectedIndex;
                string selChoice = sel >= sender2.Tab.VariableChoices[idx].Choices.Count ? sender2.Tab.VariableChoices[idx].CustomChoice :
                    sender2.Tab.VariableChoices[idx].Choices[sel].SecondaryChoices[sender2.Tab.VariableChoices[idx].Choices[sel].SecondaryIndex].CppSymbol;
                sender2.Tab.VariableChoices[idx].Choices.Clear();
                sender2.Tab.VariableChoices[idx].SelectedIndex = -1;
                sender2.Tab.VariableChoices[idx].CustomChoice = selChoice;
                // One entry is rebuilt per parameter table, listing only rows that have no static
                // rule and are not arrays; tables left empty are skipped.
                foreach (ParameterTable pt in sender2.Target.Unit.Parameters.Tables)
                {
                    VariableChoice chp = new VariableChoice(pt.Name, pt.Name);
                    foreach (Parameter p in pt.Rows) if (string.IsNullOrEmpty(p.Rule.Static) && !p.Rule.IsArray())
                        {
                            chp.SecondaryChoices.Add(new VariableChoice(p.Symbol, p.Name));
                            if (p.Symbol == selChoice)
                            {
                                chp.SecondaryIndex = (chp.SecondaryChoices.Count - 1);
                                // The table is appended after this loop, so its future index is
                                // the current Choices count.
                                sender2.Tab.VariableChoices[idx].SelectedIndex = sender2.Tab.VariableChoices[idx].Choices.Count;
                            }
                        }
                    if (chp.SecondaryChoices.Count > 0)
                        sender2.Tab.VariableChoices[idx].Choices.Add(chp);
                }
                // Example: tables A (two usable rows) and B (row X). A previous choice X yields A
                // at 0, B at 1 and SelectedIndex 1. A previous choice Y found nowhere sets
                // SelectedIndex to 2, past the end, so the custom text Y stays in force. An empty
                // previous choice selects entry 0.
                if (string.IsNullOrEmpty(selChoice))
                    sender2.Tab.VariableChoices[idx].SelectedIndex = 0;
                else if (sender2.Tab.VariableChoices[idx].SelectedIndex == -1)
                    sender2.Tab.VariableChoices[idx].SelectedIndex = sender2.Tab.VariableChoices[idx].Choices.Count;
                sender2.Tab.Reinit();
            }
        }

        /// <summary>
        /// Keeps control-data registrations and chooser 1 in line with the target list. The
        /// variable name is the targets' first parameter; units in e lose its entry for this tab,
        /// and units now in the list gain it.
        /// </summary>
        void Targets_TargetChanged(object sender, List<EqUnitOrPort> e)
        {
            EqList sender2 = (EqList)sender;
            EqMap mp = sender2.Parent as EqMap;
            string old=mp.Targets.GetParameter(0);
            foreach (EqUnitOrPort cur in e)
            {
                if (cur.Unit != null)
                {
                    cur.Unit.ControlData.Remove(old, mp.Tab);
                }
            }
            foreach (EqUnitOrPort cur in sender2.Elements)
            {
                if (cur.Unit != null)
                {
                    cur.Unit.ControlData.Add(old, mp.Tab);
                }
            }

            // Chooser 1 exists only if CreateEq added both choosers.
            int idx = 1;
            if (sender2.Tab.VariableChoices.Count > idx)
            {
                // With no targets, the choices are emptied and entry 0 is selected.
                if (sender2.Elements.Count == 0)
                {
                    sender2.Tab.VariableChoices[idx].Choices.Clear();
                    sender2.Tab.VariableChoices[idx].SelectedIndex = 0;
                }
                else
                {
                    // Only the first target's unit supplies the choices; if it has no unit, the
                    // chooser is left untouched.
                    ProcUnit unit = sender2.Elements[0].Unit;
                    if (unit != null)
                    {
                        GSE.UnitExpander.UpdateUnitParameters(unit.Parent, unit);
                        int sel = sender2.Tab.VariableChoices[idx].SelectedIndex;
                        string selChoice = sel >= sender2.Tab.VariableChoices[idx].Choices.Count ? sender2.Tab.VariableChoices[idx].CustomChoice :
                            sender2.Tab.VariableChoices[idx].Choices[sel].SecondaryChoices[sender2.Tab.VariableChoices[idx].Choices[sel].SecondaryIndex].CppSymbol;
                        sender2.Tab.VariableChoices[idx].Choices.Clear();
                        sender2.Tab.VariableChoices[idx].SelectedIndex = -1;
                        sender2.Tab.VariableChoices[idx].CustomChoice = selChoice;
                        foreach (ParameterTable pt in unit.Parameters.Tables)
                        {
                            VariableChoice chp = new VariableChoice(pt.Name, pt.Name);
                            // This is the same rebuild as for the source, but here a row counts
                            // only when its rule has no dimensions and no static value.
                            foreach (Parameter p in pt.Rows)
                                if (string.IsNullOrEmpty(p.Rule.Static) && p.Rule.Dimensions.Count==0)
                                {
                                    chp.SecondaryChoices.Add(new VariableChoice(p.Symbol, p.Name));
                                    if (p.Symbol == selChoice)
                                    {
                                        chp.SecondaryIndex = (chp.SecondaryChoices.Count - 1);
                                        sender2.Tab.VariableChoices[idx].SelectedIndex = sender2.Tab.VariableChoices[idx].Choices.Count;
                                    }
                                }
                            if (chp.SecondaryChoices.Count > 0)
                                sender2.Tab.VariableChoices[idx].Choices.Add(chp);
                        }
                        // The selection rules match Source_TargetChanged: the found symbol, else
                        // the custom text past the end, else entry 0 when nothing was chosen.
                        if (string.IsNullOrEmpty(selChoice))
                            sender2.Tab.VariableChoices[idx].SelectedIndex = 0;
                        else if (sender2.Tab.VariableChoices[idx].SelectedIndex == -1)
                            sender2.Tab.VariableChoices[idx].SelectedIndex = sender2.Tab.VariableChoices[idx].Choices.Count;
                        sender2.Tab.Reinit();
                    }
                }
            }
        }

        public bool SetupParameters(GeneralEquation tab)
        {
            return false;
        }

        void UndoManager_Command(object sender, UndoableCommandEventArgs e)
        {
        }

        /// <summary>
        /// Map reports itself as a unique controller that is always active. It has no parameters,
        /// core commands, own variables, or manipulated unit or symbol.
        /// </summary>
        public bool IsUniqueController(GeneralEquation tab)
        {
            return true;
        }

        public bool IsActive(GeneralEquation tab)
        {
            return true;
        }

        public void SetActive(GeneralEquation tab, bool active)
        {
            //empty
        }

        public void GetCoreCommands(GeneralEquation tab, IStringBuilder sbuild)
        {
            //empty
        }

        public Image GetIcon(GeneralEquation tab)
        {
            return ImageCache.Map;
        }

        public bool CheckCodeForVariable(GeneralEquation tab, string var, out string unit)
        {
            unit = "";
            return false;
        }

        public ProcUnit GetManipulatedUnit(GeneralEquation tab)
        {
            return null;
        }

        public string GetManipulatedSymbol(GeneralEquation tab)
        {
            return null;
        }

        #endregion
    }
}
