/*
 * Defines the "Controller" scheme: a tab whose chart root is an EqController with CV, MV and
 * Controller parts, title hidden, and two variable choices, CV at index 0 and MV at index 1. The
 * MV choice callback and the MV target handler move the unit's ControlData claim on the
 * manipulated symbol as it changes, and the handler rebuilds the MV choice list from the new
 * target unit's parameter tables. The code-generation action added to ExtraEquations writes the MV
 * assignment, wrapped in an if/else on the unit's switch when the unit has a "control" parameter,
 * plus a CV entry when a CV is present. Activity is read and written through that same "control"
 * parameter.
 */
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;
using Sumo.Translation;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class ControllerSetupScheme : IEqScheme
    {
        public string Name
        {
            get
            {
                return "Controller";
            }
        }

        public string RegName
        {
            get
            {
                return "CONTROLLER";
            }
        }

        public GeneralEquationTab CreateEq(Logic.Projects.V1.BasicProject project, string name)
        {
            var result = new GeneralEquationTab(project, name);
            var div = new EqController(result.Chart, null);
            // Starts with two parameters, both "Q".
            div.SetParameters(new string[] { "Q", "Q" });
            result.Chart.RootElement = div;
            result.Chart.ShowTitle = false;

            VariableChoices cvvich1 = new VariableChoices("@TR_PLANTWIDE_GENERALEQUATION_CONTROLLERS_CV", true, s =>
            {
                div.CV.SetParameters(new string[] { s });
            }, project, null);
            result.VariableChoices.Add(cvvich1);
            // Before the new symbol is set, the claim on the previously selected parameter is
            // released and the new symbol claimed, with the chart as owner, so the claim follows
            // the selection; with no MV unit only the parameter changes.
            VariableChoices cvvich2 = new VariableChoices("@TR_PLANTWIDE_GENERALEQUATION_CONTROLLERS_MV", true, s =>
            {
                if (div.MV.Target != null && div.MV.Target.Unit != null)
                {
                    string param = div.MV.Target.GetParameter(0);
                    div.MV.Target.Unit.ControlData.Remove(param, result.Chart);
                    div.MV.Target.Unit.ControlData.Add(s, result.Chart);
                }
                div.MV.SetParameters(new string[] { s });
            }, project, () => { });

            result.VariableChoices.Add(cvvich2);

            div.MV.TargetChanged.RegisterProject(MV_TargetChanged);
            div.Controller.TargetChanged.RegisterProject(Controller_TargetChanged);
            GSE.PlantWide.TabBeingDeleted.RegisterProject(Controller_TabBeingDeleted);
            UndoManager.Instance.Executed.RegisterProject(UndoManager_Command);
            UndoManager.Instance.Undone.RegisterProject(UndoManager_Command);
            UndoManager.Instance.Redone.RegisterProject(UndoManager_Command);
            Action<PlantwideInfo> ad = new Action<PlantwideInfo>(pinfo =>
            {
                const string NameProp = "$name";
                const string InfoProp = "$info";
                const string LocProp = "Codelocation(Integrated)";

                // The MV unit is stored on the controller unit before its parameters are
                // refreshed.
                string mvunit = div.MV.GetMeasurementUnit();
                div.Controller.Target.Unit.MVUnit = mvunit;
                GSE.UnitExpander.UpdateUnitParameters(project.Plant, div.Controller.Target.Unit);
                // With a "control" parameter the MV assignment is emitted as four entries in
                // order: an if block keyed by the MV code and conditioned on the unit's __control
                // switch, the controller's code as the assigned expression, an else block, and the
                // MV code read with its second argument true as the fallback.
                if (div.Controller.Target.Unit.Parameters.ParameterBySymbol.ContainsKey("control"))
                {
                    string contsumonam = HumanToAsciiConversion.SumoName(div.Controller.Target.Unit) + "__control";
                    string elcod = div.MV.GetElementCode(null, false);
                    string elcodcp = div.MV.GetElementCode(null, true);
                    string unitkey = mvunit;
                    string mvkey = elcod;
                    string cond = div.Controller.GetElementCode(null, false);
                    // When the OffInSteady attribute is set, the switch also requires !InSteady;
                    // for a unit whose Sumo name is U the condition becomes "U__control &&
                    // !InSteady".
                    if (div.Controller.Target.Unit.Attributes.GetAttributeValue("OffInSteady") == AttributePresent.True)
                    {
                        pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoIfBlock("if", mvkey, LocProp, contsumonam + " && !InSteady"));
                    }
                    else
                    {
                        pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoIfBlock("if", mvkey, LocProp, contsumonam));
                    }

                    pinfo.PlantwideCode.Add(
                        PCTSourceCodeExtension.CreateSumoCode(
                        elcod,
                        mvkey,
                        cond,
                        LocProp,
                        unitkey,
                        null,
                        "Partial if block"
                    ));
                    pinfo.PlantwideCode.Add(PCTSourceCodeExtension.CreateSumoIfBlock("else", mvkey, LocProp, null));
                    pinfo.PlantwideCode.Add(
                        PCTSourceCodeExtension.CreateSumoCode(
                        elcod,
                        mvkey,
                        elcodcp,
                        LocProp,
                        unitkey,
                        null,
                        "Partial if block"
                    ));
                }
                else
                {
                    // Without a switch, a single unconditional entry assigns the controller's
                    // code, keyed by the chart's Sumo name rather than the MV code.
                    pinfo.PlantwideCode.Add(
                        PCTSourceCodeExtension.CreateSumoCode(
                            div.MV.GetElementCode(null, false),
                            result.Chart.SumoName,
                            div.Controller.GetElementCode(null, false),
                            LocProp,
                            mvunit,
                            null,
                            null));
                }

                if (div.IsCVPresent())
                {
                    string cv_unit = div.CV.GetMeasurementUnit();
                    div.Controller.Target.Unit.CVUnit = cv_unit;
                    ProcessCodeReader.SumoCode cvcode = new ProcessCodeReader.SumoCode();
                    cvcode.SetProperty("Unit", cv_unit);
                    cvcode.SetProperty(InfoProp, LocProp);
                    cvcode.SetProperty("Expression", div.CV.GetElementCode(null, false));
                    string symb = div.Controller.GetElementCode(null, false);
                    // The controller code's last two characters are replaced by "CV"; for a code
                    // "Unit_ab" the symbol becomes "Unit_CV". The code must be at least two
                    // characters long.
                    symb = symb.Substring(0, symb.Length - 2) + "CV";
                    cvcode.SetProperty("Symbol", symb);
                    cvcode.SetProperty(NameProp, "Control Variable for " + result.Title);
                    pinfo.PlantwideCode.Add(cvcode);
                    // Also registers the CV's unit, connector and first parameter as a control
                    // variable.
                    pinfo.AddControlVar(div.CV.Target.Unit, div.CV.Target.Connector, div.CV.GetParameter(0));
                }
            });
            result.Chart.ExtraEquations.Add(ad);

            return result;
        }

        private void Controller_TargetChanged(object sender, EqUnitOrPort old)
        {
            EqDropArea drp = (EqDropArea)sender;

            //Hide or show the CV target choice.
            const int cvTargetConditionIndex = 0;
            // Shows the CV choice at index 0 only while the controller root reports a CV present,
            // writing Visible and invalidating the choices only on an actual change.
            if ((IEqElementExpander.GetRoot(drp) as EqController).IsCVPresent())
            {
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

        private void MV_TargetChanged(object sender, EqUnitOrPort old)
        {
            EqDropArea drp = (EqDropArea)sender;
            // The previous target's claim on its first parameter is released, with its tab as
            // owner, before the list is rebuilt.
            if (old != null && old.Unit != null)
            {
                old.Unit.ControlData.Remove(old.GetParameter(0), old.Tab);
            }

            //Reinitiate the MV target choice.
            const int mvTargetConditionIndex = 1;
            // A target whose unit is gone is cleared and treated as no target, leaving the choices
            // untouched.
            if (drp.Target != null && drp.Target.Unit == null)
            {
                drp.Target = null;
            }
            if (drp.Target != null)
            {
                GSE.UnitExpander.UpdateUnitParameters(drp.Target.Unit.Parent, drp.Target.Unit);
                int selIndex = drp.Tab.VariableChoices[1].SelectedIndex;
                // The current selection's symbol is captured before the list is cleared: an index
                // at or past the end of Choices means the custom entry, otherwise it is the
                // CppSymbol of the selected row in that table.
                string selSymb = selIndex >= drp.Tab.VariableChoices[mvTargetConditionIndex].Choices.Count ? drp.Tab.VariableChoices[mvTargetConditionIndex].CustomChoice : drp.Tab.VariableChoices[mvTargetConditionIndex].Choices[selIndex].SecondaryChoices[drp.Tab.VariableChoices[mvTargetConditionIndex].Choices[selIndex].SecondaryIndex].CppSymbol;
                drp.Tab.VariableChoices[mvTargetConditionIndex].Choices.Clear();
                drp.Tab.VariableChoices[mvTargetConditionIndex].SelectedIndex = -1;
                drp.Tab.VariableChoices[mvTargetConditionIndex].CustomChoice = selSymb;
                foreach (ParameterTable tab in drp.Target.Unit.Parameters.Tables)
                {
                    VariableChoice tabch = new VariableChoice(tab.Name, tab.Name);
                    foreach (var row in tab.Rows)
                    {
                        // Rows with a static rule or an array rule are not offered as MV symbols.
                        if (!String.IsNullOrEmpty(row.Rule.Static) || row.Rule.IsArray())
                        {
                            continue;
                        }

                        tabch.SecondaryChoices.Add(new VariableChoice(row.Symbol, row.Name));
                        if (row.Symbol == selSymb)
                        {
                            tabch.SecondaryIndex = tabch.SecondaryChoices.Count - 1;
                            // Count here is the index tabch will take once added, and tabch will
                            // be added because it now has at least one row, so the selection lands
                            // on the table holding the previous symbol.
                            drp.Tab.VariableChoices[mvTargetConditionIndex].SelectedIndex = drp.Tab.VariableChoices[mvTargetConditionIndex].Choices.Count;
                        }
                    }

                    // Tables with no eligible rows are left out, so indices cover only non-empty
                    // tables.
                    if (tabch.SecondaryChoices.Count > 0)
                    {
                        drp.Tab.VariableChoices[mvTargetConditionIndex].Choices.Add(tabch);
                    }
                }
                // With no previous symbol the first table is selected; with a symbol not found in
                // any table, SelectedIndex is set one past the last choice, which the capture step
                // above reads back as the custom choice holding selSymb.
                if (String.IsNullOrEmpty(selSymb))
                {
                    drp.Tab.VariableChoices[mvTargetConditionIndex].SelectedIndex = 0;
                }
                else if (drp.Tab.VariableChoices[mvTargetConditionIndex].SelectedIndex == -1)
                {
                    drp.Tab.VariableChoices[mvTargetConditionIndex].SelectedIndex = drp.Tab.VariableChoices[mvTargetConditionIndex].Choices.Count;
                }
                drp.Tab.Reinit();
            }
        }

        public bool SetupParameters(GeneralEquation tab)
        {
            return false;
        }

        private void Controller_TabBeingDeleted(object sender, GeneralEquation tab)
        {
            // Deletion events arrive for every tab, so only tabs of this scheme act; their
            // controller unit, when a target exists, is removed through an undoable command.
            if (tab.Scheme == (this as IEqScheme).RegName)
            {
                EqController root = tab.RootElement as EqController;
                if (root.Controller != null && root.Controller.Target != null)
                {
                    UndoManager.Instance.Execute(new Logic.Plants.Commands.RemoveUnitCommand(tab.Project, tab.Project.Plant, root.Controller.Target.Unit));
                }
            }
        }

        private void UndoManager_Command(object sender, UndoableCommandEventArgs e)
        {
            bool refresh = false;
            // Name changes retitle each Controller tab that has a target unit to that unit's
            // visible name; a tab rename is written to the unit's label when allowed for its
            // identifier, otherwise the title reverts to the existing label.
            if (e.Command is Logic.Plants.Commands.INameManipulatingCommand)
            {
                foreach (var tab in GSE.PlantWide.GetEquationPages())
                {
                    if (tab.Chart.Scheme == (this as IEqScheme).RegName)
                    {
                        var root = tab.Chart.RootElement as EqController;
                        if (root.Controller != null && root.Controller.Target != null && root.Controller.Target.Unit != null)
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
                    var root = com.Tab.Chart.RootElement as EqController;
                    if (root.Controller != null) // Will always be the case, because it is showing a PlantWide tab
                    {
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
            // One refresh covers all tabs changed by either branch.
            if (refresh)
            {
                GSE.PlantWide.Refresh();
            }
        }

        /// <summary>
        /// A controller counts as unique when its unit, after a parameter refresh, has no "control"
        /// switch; with no target the answer is false.
        /// </summary>
        public bool IsUniqueController(GeneralEquation tab)
        {
            var project = tab.Project;
            var root = tab.RootElement as EqController;
            if (root.Controller.Target == null)
            {
                return false;
            }
            GSE.UnitExpander.UpdateUnitParameters(project.Plant, root.Controller.Target.Unit);
            return !root.Controller.Target.Unit.Parameters.ParameterBySymbol.ContainsKey("control");
        }
        public bool IsActive(GeneralEquation tab)
        {
            var project = tab.Project;
            var root = tab.RootElement as EqController;
            if (root.Controller.Target == null)
            {
                return false;
            }
            GSE.UnitExpander.UpdateUnitParameters(project.Plant, root.Controller.Target.Unit);
            // Without a "control" parameter the controller is always active; otherwise its stored
            // value is converted with SumoConverter.ToBool.
            return (!root.Controller.Target.Unit.Parameters.ParameterBySymbol.ContainsKey("control")) || SumoConverter.ToBool(root.Controller.Target.Unit.Parameters.ParameterBySymbol["control"].Value);
        }

        public void SetActive(GeneralEquation tab, bool active)
        {
            var project = tab.Project;
            var root = tab.RootElement as EqController;
            // Precondition: the controller has a target unit.
            GSE.UnitExpander.UpdateUnitParameters(project.Plant, root.Controller.Target.Unit);
            if (root.Controller.Target.Unit.Parameters.ParameterBySymbol.ContainsKey("control"))
            {
                // The value is stored as "1" or "0", mirrored to the parameter's view when one
                // exists, and sent to a loaded model as a command such as "set <name> 1;" so the
                // running engine follows; units without "control" are left unchanged.
                root.Controller.Target.Unit.Parameters.ParameterBySymbol["control"].Value = active ? "1" : "0";
                if (root.Controller.Target.Unit.Parameters.ParameterBySymbol["control"].View != null)
                {
                    root.Controller.Target.Unit.Parameters.ParameterBySymbol["control"].View.Value = active ? 1 : 0;
                }
                if (GSE.Engine.IsModelLoaded)
                {
                    string sumonam = HumanToAsciiConversion.SumoName(root.Controller.Target.Unit, "control", true);
                    GSE.Engine.SendCommand("set " + sumonam + " " + (active ? "1" : "0") + ";");
                }
            }
        }

        public void GetCoreCommands(GeneralEquation tab, IStringBuilder sbuild)
        {
        }

        public System.Drawing.Image GetIcon(GeneralEquation tab)
        {
            EqController root = tab.RootElement as EqController;
            if (root == null) { return null; }
            // Null when the root is not an EqController or has no target unit; otherwise the
            // unit's current image.
            if (root.Controller == null || root.Controller.Target == null || root.Controller.Target.Unit == null) { return null; }
            return root.Controller.Target.Unit.GetCurrentImage();
        }

        public bool CheckCodeForVariable(GeneralEquation tab, string var, out string unit)
        {
            // Controller tabs expose no variables of their own, so every lookup fails with an
            // empty unit.
            unit = "";
            return false;
        }

        public Logic.Plants.ProcUnit GetManipulatedUnit(GeneralEquation tab)
        {
            EqController root = tab.RootElement as EqController;
            // Null when there is no MV part or it has no target.
            if (root.MV == null || root.MV.Target == null) { return null; }
            return root.MV.Target.Unit;
        }

        public string GetManipulatedSymbol(GeneralEquation tab)
        {
            // Precondition: the MV has a target; its first parameter is passed through
            // HumanToAsciiConversion.Translate with "_".
            return HumanToAsciiConversion.Translate((tab.RootElement as EqController).MV.Target.GetParameter(0), "_");
        }
    }
}
