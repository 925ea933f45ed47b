/*
 * Defines the flow-dependence equation scheme, which sets a calculated flow variable of one unit
 * to a bounded proportion of a base flow taken from another. CreateEq builds the tab with an
 * EqFlowDependence root, four parameter rows (proportion, on/off control, minimum, maximum) and a
 * variable picker. It also registers a callback that emits those parameters and an if/else code
 * block when the plantwide model is built. SetupParameters fills the four rows and needs them to
 * exist already; Calculated_TargetChanged refreshes the picker and rows whenever the calculated
 * drop area gets a new element, and IsActive and SetActive use row 1 as the switch.
 */
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using Sumo.Translation;
using System.Collections.Generic;
using System.Linq;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    internal class FlowDependenceScheme : IEqScheme
    {
        public string Name { get { return "FlowDependence"; } }
        public string RegName { get { return "FLOWDEPENDENCE"; } }

        /// <summary>
        /// Assembles a complete flow-dependence tab; the order matters because SetupParameters
        /// indexes rows 0 to 3, which must have been added first.
        /// </summary>
        public GeneralEquationTab CreateEq(BasicProject project, string name)
        {
            GeneralEquationTab tab = new GeneralEquationTab(project, name);

            tab.Chart.EquationTableName = "@TR_OUTPUTSETUP_DISPLAYTREE_FLOWDEP"; 

            EqFlowDependence eqdiv = new EqFlowDependence(tab.Chart, null);
            // Both the calculated and the base variable start as "Q".
            eqdiv.SetParameters("Q", "Q");
            tab.Chart.RootElement = eqdiv;

            tab.Chart.ShowTitle = false;
            tab.Chart.LabelHelp = LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_FLOWDEPENDECE_HELPTEXT");

            tab.Chart.Parameters.Rows.Add(new Parameter());
            tab.Chart.Parameters.Rows.Add(new Parameter());
            tab.Chart.Parameters.Rows.Add(new Parameter());
            tab.Chart.Parameters.Rows.Add(new Parameter());

            SetupParameters(tab.Chart);
            // Each value starts at the default SetupParameters just assigned.
            foreach (var par in tab.Chart.Parameters.Rows)
            {
                par.Value = par.DefaultValue;
            }

            // Picking a variable moves the unit's ControlData registration from the old symbol to
            // the new one before the calculated element is rebound, so the unit does not keep a
            // stale control entry.
            tab.VariableChoices.Add(new VariableChoices("@TR_PLANTWIDE_GENERALEQUATION_FLOWDEPENDECE_CALCVAR", true, (s) =>
                {
                    if (eqdiv.Calculated.Target != null && eqdiv.Calculated.Target.Unit != null)
                    {
                        string old = eqdiv.Calculated.Target.GetParameter(0);
                        eqdiv.Calculated.Target.Unit.ControlData.Remove(old, tab.Chart);
                        eqdiv.Calculated.Target.Unit.ControlData.Add(s, tab.Chart);
                    }
                    eqdiv.Calculated.SetParameters(s);
                },
                project, () => { Calculated_TargetChanged(eqdiv.Calculated, eqdiv.Calculated.Target); }
            ));

            eqdiv.Calculated.TargetChanged.RegisterProject(Calculated_TargetChanged);

            // Run at plantwide build time, so names and units are read from the tab's current
            // state then rather than at creation.
            System.Action<PlantwideInfo> lamexp = (pinfo) =>
            {
                string location = "Codelocation(Integrated)"; //Integrated, since the block in the plant is  disconnected for the dev models.
                // Names derive from the chart's SumoName, e.g. "fd1" gives fd1_prop, fd1_min,
                // fd1_max and fd1_control.
                string DPCname = string.Format("{0}_prop", tab.Chart.SumoName);
                string minvarname = string.Format("{0}_min", tab.Chart.SumoName);
                string maxvarname = string.Format("{0}_max", tab.Chart.SumoName);
                string controlvariable = string.Format("{0}_control", tab.Chart.SumoName);
                string FTinPCT = eqdiv.Calculated.GetElementCode(new List<string>(), false);
                string FTinSumo = eqdiv.Calculated.GetElementCode(new List<string>(), true);
                string variable = FTinPCT;
                string unitFTinSumo = eqdiv.Calculated.GetMeasurementUnit();
                // Result clamped to the range from the min to the max parameter, e.g. proportion
                // 0.5 on a base flow of 100 gives 50 unless that falls outside the bounds.
                string equation = "Max(" + minvarname + "; Min(" + maxvarname + "; " + DPCname + " * " + eqdiv.Base.GetElementCode(new List<string>(), false) + "))";

                pinfo.PlantwideParam.Add(PCTSourceCodeExtension.CreateSumoParameter(DPCname, "0.5", "-"));

                pinfo.PlantwideParam.Add(PCTSourceCodeExtension.CreateSumoParameter(controlvariable, "0", "", "Boolean"));

                pinfo.PlantwideParam.Add(PCTSourceCodeExtension.CreateSumoParameter(minvarname, "0", unitFTinSumo));
                pinfo.PlantwideParam.Add(PCTSourceCodeExtension.CreateSumoParameter(maxvarname, "1e10", unitFTinSumo));

                // When the control flag is set, the calculated flow takes the clamped equation;
                // otherwise it is assigned its own Sumo value, which leaves the variable as it
                // was.
                pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoIfBlock("if", variable, location, controlvariable));
                pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoCode(FTinPCT, variable, equation, location, unitFTinSumo, null, "Partial if block"));
                pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoIfBlock("else", variable, location));
                pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoCode(FTinPCT.Translate("_"), variable, FTinSumo.Translate("_"), location, unitFTinSumo, null, "Partial if block"));

                // Warns when the base unit can be reached downstream from the calculated unit,
                // since the calculated flow would then feed back into its own base.
                if (IsConnected(eqdiv.Calculated.Target.Unit, eqdiv.Base.Target.Unit))
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(
                        SumoMessageCategory.ModelBuilding,
                        LanguageSupport.Instance().Translate("@WARNING_PLANTWIDE_GENERALEQUATION_FLOWDEPENDENCE_LOOP", new string[] { tab.Title }),
                        LanguageSupport.Instance().Translate("@WARNING_PLANTWIDE_GENERALEQUATION_FLOWDEPENDENCE_LOOP_SUGGESTION"),
                        BasicErrorTypes.Warning
                    ));
                }

                // The base variable is registered as a control variable of the plantwide model.
                pinfo.AddControlVar(eqdiv.Base.Target.Unit, eqdiv.Base.Target.Connector, eqdiv.Base.GetParameter(0));
            };

            tab.Chart.ExtraEquations.Add(lamexp);

            return tab;
        }

        /// <summary>
        /// Handles a new element in the calculated drop area: the old unit's ControlData entry is
        /// removed and an element whose unit no longer exists is discarded.
        /// </summary>
        private void Calculated_TargetChanged(object sender, Generalized.EqUnitOrPort old)
        {
            var da = (EqDropArea)sender;
            if (old != null && old.Unit != null)
            {
                old.Unit.ControlData.Remove(old.GetParameter(0), old.Tab);
            }

            if (da.Target != null && da.Target.Unit == null)
            {
                da.Target = null;
            }

            if (da.Target != null)
            {
                GSE.UnitExpander.UpdateUnitParameters(da.Target.Unit.Parent, da.Target.Unit);

                // An index equal to the list length denotes the custom choice, so the previous
                // selection is kept either as a listed C++ symbol or as the custom text.
                int index = da.Tab.VariableChoices[0].SelectedIndex;
                var lastVar = index >= da.Tab.VariableChoices[0].Choices.Count
                                    ? da.Tab.VariableChoices[0].CustomChoice
                                    : da.Tab.VariableChoices[0].Choices[index].CppSymbol;
                da.Tab.VariableChoices[0].Choices.Clear();
                da.Tab.VariableChoices[0].SelectedIndex = -1;
                da.Tab.VariableChoices[0].CustomChoice = lastVar;

                // Only parameters whose C++ symbol starts with "Q" are offered, and the entry
                // matching the previous selection is reselected.
                foreach (var entry in da.Target.Unit.Parameters.ParameterByCppSymbol)
                {
                    if (entry.Key.StartsWith("Q"))
                    {
                        da.Tab.VariableChoices[0].Choices.Add(new VariableChoice(entry.Key, entry.Value.Name));
                        if (entry.Key == lastVar)
                        {
                            da.Tab.VariableChoices[0].SelectedIndex = (da.Tab.VariableChoices[0].Choices.Count - 1);
                        }
                    }
                }
                // With no previous selection the first entry is chosen; a previous symbol the new
                // unit lacks stays selected as the custom choice.
                if (string.IsNullOrEmpty(lastVar))
                {
                    da.Tab.VariableChoices[0].SelectedIndex = 0; //set default
                }
                else if (da.Tab.VariableChoices[0].SelectedIndex == -1) //not found, add custom
                {
                    da.Tab.VariableChoices[0].SelectedIndex = da.Tab.VariableChoices[0].Choices.Count; //sets to custom
                }

                SetupParameters(da.Tab);
                da.Tab.Reinit();
            }
        }

        /// <summary>
        /// Rebuilds the lookup table from the four rows; it needs a root of type EqFlowDependence
        /// and at least four rows, and it always returns true.
        /// </summary>
        public bool SetupParameters(GeneralEquation tab)
        {
            tab.Parameters.Name = tab.Page.Title;
            tab.Parameters.Table.Clear();
            tab.Parameters.Owner = tab.Project.Plant.FlowDepUnit.Parameters;
            // Min and max take the calculated variable's measurement unit, so they change when the
            // calculated target changes.
            string unit = ((EqFlowDependence)tab.RootElement).Calculated.GetMeasurementUnit();

            var prop = tab.Parameters.Rows[0];
            // Key and symbol are "<SumoName>_prop", matching the name the build callback declares.
            prop.Key = prop.Symbol = string.Format("{0}_prop", tab.SumoName);
            prop.Table = tab.Parameters;
            prop.SumoName = string.Format("Sumo__Plant__param__{0}_prop", tab.SumoName);
            prop.Name = "Proportion";
            prop.Unit = "-";
            prop.HighLimit = double.MaxValue;
            prop.LowLimit = 0;
            // Overrides the plain name set above with one prefixed by the page title.
            prop.Name = tab.Page.Title + " proportion";
            prop.DefaultId = prop.DefaultValue = "0.5";
            prop.DropOnExpand = true;
            prop.Collection = tab.Project.Plant.FlowDepUnit.Parameters;
            tab.Parameters.Table.Add(prop.Symbol, prop);
            if (prop.View != null)
            {
                prop.View.Name = prop.Name;
            }

            var control = tab.Parameters.Rows[1];
            control.Key = control.Symbol = string.Format("{0}_control", tab.SumoName);
            control.Table = tab.Parameters;
            control.SumoName = string.Format("Sumo__Plant__param__{0}_control", tab.SumoName);
            control.Name = tab.Page.Title + " Control";
            // Boolean switch that selects the clamped branch of the generated if block; IsActive
            // and SetActive read and write this row.
            control.Rule.ScalarType = Sumo.Support.DataManipulation.ScalarType.Bool;
            control.Unit = "";
            control.HighLimit = 1;
            control.LowLimit = 0;
            control.DefaultId = control.DefaultValue = "1";
            control.DropOnExpand = true;
            control.Collection = tab.Project.Plant.FlowDepUnit.Parameters;
            control.Manipulator = tab;
            tab.Parameters.Table.Add(control.Symbol, control);
            if (control.View != null)
            {
                control.View.Name = control.Name;
            }

            var min = tab.Parameters.Rows[2];
            min.Key = min.Symbol = string.Format("{0}_min", tab.SumoName);
            min.Table = tab.Parameters;
            min.SumoName = string.Format("Sumo__Plant__param__{0}_min", tab.SumoName);
            min.Name = "Minimum";
            min.Unit = unit;
            min.HighLimit = double.MaxValue;
            min.LowLimit = 0;
            min.Name = tab.Page.Title + " minimum";
            min.DefaultId = min.DefaultValue = "0.0";
            min.DropOnExpand = true;
            min.Collection = tab.Project.Plant.FlowDepUnit.Parameters;
            tab.Parameters.Table.Add(min.Symbol, min);
            if (min.View != null)
            {
                min.View.Name = min.Name;
                // When the variable's unit changed, the view's display unit is reset to the system
                // default so an old display unit is not applied to the new quantity.
                if (min.View.InCodeUnit != unit)
                {
                    min.View.InCodeUnit = unit;
                    min.View.CurrentUnit = "!!SystemDefault!!";
                }
            }

            var max = tab.Parameters.Rows[3];
            max.Key = max.Symbol = string.Format("{0}_max", tab.SumoName);
            max.Table = tab.Parameters;
            max.SumoName = string.Format("Sumo__Plant__param__{0}_max", tab.SumoName);
            max.Name = "maximum";
            max.Unit = unit;
            max.HighLimit = double.MaxValue;
            max.LowLimit = 0;
            max.Name = tab.Page.Title + " maximum";
            max.DefaultId = max.DefaultValue = "1e10";
            max.DropOnExpand = true;
            max.Collection = tab.Project.Plant.FlowDepUnit.Parameters;
            tab.Parameters.Table.Add(max.Symbol, max);
            if (max.View != null)
            {
                max.View.Name = max.Name;
                if (max.View.InCodeUnit != unit)
                {
                    max.View.InCodeUnit = unit;
                    max.View.CurrentUnit = "!!SystemDefault!!";
                }
            }

            return true;
        }

        /// <summary>
        /// Emits one engine set command per row, e.g. "set Sumo__Plant__param__fd1_prop 0.5;",
        /// after refreshing the rows.
        /// </summary>
        public void GetCoreCommands(GeneralEquation tab, IStringBuilder sbuild)
        {
            SetupParameters(tab);
            foreach (var par in tab.Parameters.Rows)
            {
                sbuild.Append(string.Format("set {0} {1};", par.SumoName, par.Value));
            }
        }

        /// <summary>
        /// Breadth-first search from one unit that follows only pipes leaving output connectors, so
        /// it answers whether to lies downstream of from; the visited set stops cycles.
        /// </summary>
        private bool IsConnected(ProcUnit from, ProcUnit to)
        {
            HashSet<ProcUnit> visited = new HashSet<ProcUnit>();
            Queue<ProcUnit> q = new Queue<ProcUnit>();

            q.Enqueue(from);
            while (q.Count > 0)
            {
                ProcUnit u = q.Dequeue();
                if (u == to)
                    return true;

                foreach (var con in u.Connectors)
                {
                    if (con.CType == ConIO.Outp)
                    {
                        foreach (var pipe in con.Pipes)
                        {
                            var other = pipe.OtherConnector(con).Owner;
                            if (!visited.Contains(other))
                            {
                                visited.Add(other);
                                q.Enqueue(other);
                            }
                        }
                    }
                }
            }
            return false;
        }

        public bool IsUniqueController(GeneralEquation tab) { return false; }

        /// <summary>
        /// Active means the control row holds the string "1".
        /// </summary>
        public bool IsActive(GeneralEquation tab)
        {
            return tab.Parameters.Rows[1].Value == "1";
        }

        /// <summary>
        /// Keeps the row value, its view and a loaded engine model in step through a set command.
        /// </summary>
        public void SetActive(GeneralEquation tab, bool active)
        {
            var par = tab.Parameters.Rows[1];
            par.Value = active ? "1" : "0";
            if (par.View != null)
            {
                par.View.Value = active ? 1 : 0;
            }
            if (GSE.Engine.IsModelLoaded)
            {
                GSE.Engine.SendCommand("set " + par.SumoName + " " + par.Value + ";");
            }
        }


        public System.Drawing.Image GetIcon(GeneralEquation tab)
        {
            return Sumo.Logic.Plants.UnitPalette.Instance().Units["flowdepicon"].Shared.Images[0].Image;
        }

        /// <summary>
        /// This scheme exposes no variables to other equations.
        /// </summary>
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
    }
}
