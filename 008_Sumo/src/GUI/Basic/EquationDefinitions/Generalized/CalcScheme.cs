/*
 * Defines the "Calculation" scheme: a tab whose chart root is an EqCalc element with its title
 * shown, plus one variable choice that sets the CV symbol. Creating an equation subscribes
 * handlers to the root controller's target changes, to plant-wide tab deletion and to executed,
 * undone and redone commands, and appends a code-generation action to the chart's ExtraEquations.
 * That action, given a PlantwideInfo, emits a control-variable code entry when a CV is present.
 * The handlers keep the CV choice's visibility, the tab title and the controller unit's label in
 * step, and remove the controller unit when its tab is deleted.
 */
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;
using Sumo.Translation;
using System;
using System.Drawing;
using Comm = Sumo.GUI.Basic.EquationDefinitions.Commands;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class CalcScheme : IEqScheme
    {
        public string Name
        {
            get
            {
                return "Calculation";
            }
        }

        public string RegName
        {
            get
            {
                return "CALCULATION";
            }
        }

        public GeneralEquationTab CreateEq(Logic.Projects.V1.BasicProject project, string name)
        {
            var result = new GeneralEquationTab(project, name);
            var div = new EqCalc(result.Chart, null);
            // The root starts with the single parameter "Q".
            div.SetParameters(new string[] { "Q" });
            result.Chart.RootElement = div;
            result.Chart.ShowTitle = true;

            // This choice sits at index 0 of VariableChoices; Controller_TargetChanged relies on
            // that position to show or hide it.
            VariableChoices cvvich1 = new VariableChoices("@TR_PLANTWIDE_GENERALEQUATION_CONTROLLERS_CV", true, s =>
            {
                div.CV.SetParameters(new string[] { s });
            }, project, null);
            result.VariableChoices.Add(cvvich1);

            div.Controller.TargetChanged.RegisterProject(Controller_TargetChanged);
            GSE.PlantWide.TabBeingDeleted.RegisterProject(Controller_TabBeingDeleted);
            UndoManager.Instance.Executed.RegisterProject(UndoManager_Command);
            UndoManager.Instance.Undone.RegisterProject(UndoManager_Command);
            UndoManager.Instance.Redone.RegisterProject(UndoManager_Command);
            // Runs during plant-wide code generation; unit parameters are refreshed first so the
            // controller unit is current before its CV unit and symbol are read.
            Action<PlantwideInfo> ad = new Action<PlantwideInfo>(pinfo =>
            {
                const string NameProp = "$name";
                const string InfoProp = "$info";
                const string LocProp = "Codelocation(Integrated)";
                GSE.UnitExpander.UpdateUnitParameters(project.Plant, div.Controller.Target.Unit);
                if (div.IsCVPresent())
                {
                    string cv_unit = div.CV.GetMeasurementUnit();
                    div.Controller.Target.Unit.CVUnit = cv_unit;
                    ProcessCodeReader.SumoCode cvcode = new ProcessCodeReader.SumoCode();
                    cvcode.SetProperty("Unit", cv_unit);
                    cvcode.SetProperty(InfoProp, LocProp);
                    cvcode.SetProperty("Expression", div.CV.GetElementCode(null, false));
                    // The controller's code symbol is obtained by temporarily setting its
                    // parameter to "CV", reading the element code, and then restoring NoVariable
                    // so the chart is left as it was.
                    div.Controller.SetParameters(new string[] { "CV" });
                    string symb = div.Controller.GetElementCode(null, false);
                    div.Controller.SetParameters(new string[] { Constants.Equations.NoVariable });
                    cvcode.SetProperty("Symbol", symb);
                    cvcode.SetProperty(NameProp, "Control Variable for " + result.Title);
                    pinfo.PlantwideCode.Add(cvcode);
                    // Registers the CV's unit, connector and first parameter as a control variable
                    // alongside the code entry.
                    pinfo.AddControlVar(div.CV.Target.Unit, div.CV.Target.Connector, div.CV.GetParameter(0));
                }
            });
            result.Chart.ExtraEquations.Add(ad);

            return result;
        }

        public bool SetupParameters(GeneralEquation tab)
        {
            return false;
        }

#region --- Event Handling ---

        private void Controller_TargetChanged(object sender, EqUnitOrPort old)
        {
            // The sender is the controller drop area; its root is cast to EqCalc, so this handler
            // expects to be registered only on Calculation charts.
            EqDropArea drp = (EqDropArea)sender;

            //Hide or show the CV target choice.
            const int cvTargetConditionIndex = 0;
            if ((IEqElementExpander.GetRoot(drp) as EqCalc).IsCVPresent())
            {
                // Visibility is written, and the choices invalidated, only when it actually
                // changes, so repeated target changes do not redraw the choices.
                if (!drp.Tab.VariableChoices[cvTargetConditionIndex].Visible)
                {
                    drp.Tab.VariableChoices[cvTargetConditionIndex].Visible = true;
                    drp.Tab.InvalidateChoices();
                }
            }
            else
            {
                if (drp.Tab.VariableChoices[cvTargetConditionIndex].Visible)
                {
                    drp.Tab.VariableChoices[cvTargetConditionIndex].Visible = false;
                    drp.Tab.InvalidateChoices();
                }
            }
        }

        private void Controller_TabBeingDeleted(object sender, GeneralEquation tab)
        {
            // Deletion events arrive for every plant-wide tab, so only tabs of this scheme,
            // matched by RegName, remove their controller unit, and they do it through the undo
            // manager as an undoable command.
            if (tab.Scheme == (this as IEqScheme).RegName)
            {
                EqCalc root = tab.RootElement as EqCalc;
                if (root.Controller != null)
                {
                    UndoManager.Instance.Execute(new Logic.Plants.Commands.RemoveUnitCommand(tab.Project, tab.Project.Plant, root.Controller.Target.Unit));
                }
            }
        }

        private void UndoManager_Command(object sender, UndoableCommandEventArgs e)
        {
            bool refresh = false;
            // Any command that changes names retitles every Calculation tab to its controller
            // unit's visible name.
            if (e.Command is Logic.Plants.Commands.INameManipulatingCommand)
            {
                foreach (var tab in GSE.PlantWide.GetEquationPages())
                {
                    if (tab.Chart.Scheme == (this as IEqScheme).RegName)
                    {
                        var root = tab.Chart.RootElement as EqCalc;
                        if (root.Controller != null) // Will always be the case, because it is showing a PlantWide tab
                        {
                            tab.Title = root.Controller.Target.Unit.VisibleName;
                            refresh = true;
                        }
                    }
                }
            }
            else if (e.Command is Sumo.GUI.Panels.PlantWide.Commands.RenamePlantwideTabCommand)
            {
                Sumo.GUI.Panels.PlantWide.Commands.RenamePlantwideTabCommand com = e.Command as Sumo.GUI.Panels.PlantWide.Commands.RenamePlantwideTabCommand;
                if (com.Tab.Chart.Scheme == (this as IEqScheme).RegName)
                {
                    var root = com.Tab.Chart.RootElement as EqCalc;
                    if (root.Controller != null) // Will always be the case, because it is showing a PlantWide tab
                    {
                        // A renamed tab pushes its title to the unit's label only if that label is
                        // allowed for the unit's identifier; otherwise the tab's title is reset to
                        // the existing label, so title and label stay equal.
                        if (GSE.WorkingTable.AllowedLabel(com.Tab.Title, root.Controller.Target.Unit.Identifier) == Logic.Plants.AllowedNameResult.Valid)
                        {
                            root.Controller.Target.Unit.Label = com.Tab.Title;
                        }
                        else
                        {
                            com.Tab.Title = root.Controller.Target.Unit.Label;
                        }
                        refresh = true;
                    }
                }
            }
            // The plant-wide view is refreshed once after all updates, not once per tab.
            if (refresh)
            {
                GSE.PlantWide.Refresh();
            }
        }

#endregion

        public bool IsUniqueController(GeneralEquation tab)
        {
            return false;
        }

        public bool IsActive(GeneralEquation tab)
        {
            return false;
        }

        public void SetActive(GeneralEquation tab, bool active)
        {

        }

        public void GetCoreCommands(GeneralEquation tab, IStringBuilder sbuild)
        {

        }

        public System.Drawing.Image GetIcon(GeneralEquation tab)
        {
            EqCalc root = tab.RootElement as EqCalc;
            if (root == null) { return null; }
            // Returns null when the chart root is not an EqCalc or the controller has no target
            // unit yet.
            if (root.Controller == null || root.Controller.Target == null || root.Controller.Target.Unit == null) { return null; }
            return root.Controller.Target.Unit.GetCurrentImage();
        }


        public bool CheckCodeForVariable(GeneralEquation tab, string var, out string unit)
        {
            // Calculation tabs expose no variable of their own, so every lookup fails with an
            // empty unit.
            unit = "";
            return false;
        }

        public Logic.Plants.ProcUnit GetManipulatedUnit(GeneralEquation tab)
        {
            return null;
        }

        public string GetManipulatedSymbol(GeneralEquation tab)
        {
            return null;
        }
    }
}
