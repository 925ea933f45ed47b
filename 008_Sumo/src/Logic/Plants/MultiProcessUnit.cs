/*
 * Groups process units that share one external interface. LoadMultiProcessUnit locates the group's
 * "group info" file, preferring .xlsx over .epc, and reads its sorting priority, default unit and
 * name visibility. SetCommon registers each member unit and gives it this MultiPU, the category,
 * the visibility and the priority. SetupMultiPU then works in a fixed order: it picks a default
 * prototype, drops members whose ports or GUI attribute groups don't match that prototype, merges
 * the GUI group values into the shared ModelBased object, and builds a fallback "blackSheep" unit
 * from the prototype.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using SumoGUITools.Support;
using AlriBex.Support;


using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.DataManipulation.BinaryLogic;
using Sumo.Support.Logging;


using Ionic.Zip;

using ProcessCodeReader;




namespace Sumo.Logic.Plants
{
    ///<summary>Packs multiple ProcUnits together that represent one functional unit but were created for multiple purposes.<summary>
    internal class MultiProcessUnit
    {
        #region [Nice&Close]Properties


        public String CompName { get; set; }
        public ProcUnit DefaultPrototype { get; set; }
        public List<ProcUnit> ProcessUnits { get; set; }
        public bool DefaultShow { get; set; }
        public String Directory { get; set; }
        public String Category { get; set; }
        /// <summary>
        /// Path of the group info file that LoadMultiProcessUnit found; it stays empty until then.
        /// </summary>
        public String GroupInfo { get; set; } = "";
        public int Priority { get; set; }
        public ModelBasedProcUnit ModelBased { get; private set; }
        public ProcUnitType ProcUnitType { get; set; }
        public ProcessCodeInfo ProcessCodeInfo { get; set; }
        #endregion

        /// <summary>
        /// Palette key of the preferred prototype, taken from the "DefaultUnit" entry; it is looked
        /// up lower-cased.
        /// </summary>
        public String DefaultUnit = string.Empty;

        public MultiProcessUnit()
        {
            ProcessUnits = new List<ProcUnit>();
            DefaultShow = true;
            // One ModelBased object is created per instance. InterfaceCheck and
            // CreateBlackSheepUnit give that same object to every member and to the blackSheep
            // unit, so they share the same GUI groups.
            ModelBased = new ModelBasedProcUnit(this);
        }

        public void SetCommon(ProcUnit unit)
        {
            // This back-link is how a unit's connectors resolve their ProcUnitType.
            unit.Shared.MultiPU = this;
            unit.Shared.Category = Category;
            unit.ShowName = DefaultShow;

            ProcessUnits.Add(unit);

            unit.Priority = Priority;
        }

        static readonly private Regex _emptyunitport = new Regex(@"DisplayPort\(([^\)]+)\)", RegexOptions.Compiled);

        /// <summary>
        /// First tries the named default unit from the palette. If that name is missing or the unit
        /// fails to load, it takes the first member that loads and warns. It returns false only
        /// when no prototype is found at all, and SetupMultiPU then stops.
        /// </summary>
        private bool SetDefault()
        {
            if (!String.IsNullOrEmpty(DefaultUnit) && UnitPalette.Instance().Units.ContainsKey(DefaultUnit.ToLowerInvariant()))
            {
                DefaultPrototype = UnitPalette.Instance().Units[DefaultUnit.ToLowerInvariant()];
                // A failed load discards the named default so that the fallback search below runs.
                if (!UnitPalette.Instance().EnsureLoad(DefaultPrototype))
                    DefaultPrototype = null;
            }
            if (DefaultPrototype == null)
            {
                ProcUnit p = null;
                foreach (ProcUnit u in ProcessUnits)
                    if (UnitPalette.Instance().EnsureLoad(u))
                    {
                        p = u;
                        break;
                    }
                if (p != null)
                {
                    // The log line is fixed English text; the broadcast message is translated.
                    string message = "No default model set for " + Category + "/" + CompName + ". SUMO choose " + p.Shared.CompName + ".";
                    GSE.Logger.LogError("SETUP", message);
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization,
                        LanguageSupport.Instance().Translate("@WARNING_MULTIPU_NODEFAULT", Category, CompName, p.Shared.CompName),
                        LanguageSupport.Instance().Translate("@WARNING_MULTIPU_NODEFAULT_SUGGESTION"), BasicErrorTypes.Warning));
                    DefaultPrototype = p;
                }
            }
            if (DefaultPrototype == null)
            {
                string message = "Empty multi-pu interface: " + Category + "/" + CompName;
                GSE.Logger.LogError("SETUP", message);
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization,
                        LanguageSupport.Instance().Translate("@INFO_MULTIPU_EMPTY", Category, CompName),
                        LanguageSupport.Instance().Translate("@INFO_MULTIPU_EMPTY_SUGGESTION"), BasicErrorTypes.Info));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The prototype goes first: it creates the groups in the prototype's order and sets each
        /// group's selection to the prototype's choice. Members then add only the values the
        /// prototype lacks. A key already present keeps its first clone.
        /// </summary>
        private void CreateModelbasedStuff()
        {
            foreach (var attr in DefaultPrototype.Attributes.AttributeGroups)
            {
                // Add the group if it does not exist
                if (attr.Value.Rule_GUIGroup)
                {
                    if (!ModelBased.GUIGroups.ContainsKey(attr.Key))
                    {
                        ModelBased.GUIGroups[attr.Key] = new AttributeGroup(attr.Key);
                        ModelBased.OrderedGroupKeys.Add(attr.Key);
                        ModelBased.GUIGroups[attr.Key].Rule_GUIGroup = true;
                    }

                    AttributeGroup mine = ModelBased.GUIGroups[attr.Key];
                    foreach (var element in attr.Value.Values)
                    {
                        if (!mine.Values.ContainsKey(element.Key))
                        {
                            mine.Values[element.Key] = element.Value.Clone();
                            mine.Values[element.Key].Used = true;
                        }
                    }
                    mine.Selected = mine.Values[attr.Value.Selected.Symbol];
                }
            }

            foreach (ProcUnit pu in ProcessUnits)
            {
                foreach (var attr in pu.Attributes.AttributeGroups)
                {
                    if (attr.Value.Rule_GUIGroup)
                    {
                        // This lookup has no existence check. It relies on InterfaceCheck, which
                        // runs earlier in SetupMultiPU, having removed every member with a GUI
                        // group the prototype lacks.
                        AttributeGroup mine = ModelBased.GUIGroups[attr.Key];
                        foreach (var element in attr.Value.Values)
                        {
                            if (!mine.Values.ContainsKey(element.Key))
                            {
                                mine.Values[element.Key] = element.Value.Clone();
                                mine.Values[element.Key].Used = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a member only if it loads, has as many connectors as the prototype, and each of
        /// its ports exists on the prototype by original name with the same phase and input/output
        /// kind. Every GUI group it has must also be a GUI group on the prototype. Rejected members
        /// are removed from the palette by component name.
        /// </summary>
        private void InterfaceCheck()
        {
            List<ProcUnit> units = new List<ProcUnit>();
            int numguigroups = 0;
            foreach (AttributeGroup gr in DefaultPrototype.Attributes.AttributeGroups.Values)
                if (gr.Rule_GUIGroup)
                    numguigroups++;

            foreach (ProcUnit unit in ProcessUnits)
            {
                // This is assigned before validation, so rejected units also keep the shared
                // ModelBased.
                unit.ModelBased = ModelBased;
                int numattributes = 0;

                bool ok = true;
                if (!UnitPalette.Instance().EnsureLoad(unit))
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization,
                        LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_FAILEDTOLOAD", CompName, unit.Shared.CompName),
                        LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_FAILEDTOLOAD_SUGGESTION"), BasicErrorTypes.Error));
                    ok = false;
                }
                if (ok)
                {
                    if (unit.Connectors.Count != DefaultPrototype.Connectors.Count)
                    {
                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization,
                          LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_PORT", CompName, unit.Shared.CompName),
                          LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_PORT_SUGGESTION"), BasicErrorTypes.Error));
                        ok = false;
                    }
                    else
                    {
                        foreach (Connector c in unit.Connectors)
                        {
                            Connector oc = DefaultPrototype.GetConnector(c.OriginalName);
                            if ((oc == null) || (oc.Phase != c.Phase) || (oc.CType != c.CType))
                            {
                                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization,
                                    LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_PORT", CompName, unit.Shared.CompName),
                                    LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_PORT_SUGGESTION"), BasicErrorTypes.Error));
                                ok = false;
                                break;
                            }
                        }
                    }

                    foreach (var attr in unit.Attributes.AttributeGroups)
                        if (attr.Value.Rule_GUIGroup)
                        {
                            numattributes++;
                            if (!DefaultPrototype.Attributes.AttributeGroups.ContainsKey(attr.Key) ||
                              (!DefaultPrototype.Attributes.AttributeGroups[attr.Key].Rule_GUIGroup))
                            {
                                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization,
                                    LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_GUIGROUPS", CompName, unit.Shared.CompName),
                                    LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_GUIGROUPS_SUGGESTION"), BasicErrorTypes.Error));
                                ok = false;
                                break;
                            }
                        }

                    // A member with no GUI groups passes; otherwise it needs exactly the
                    // prototype's count. With a prototype of 3 groups, members with 0 or 3 pass
                    // and a member with 2 fails.
                    if ((numattributes != numguigroups) && (numattributes != 0))
                    {
                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization,
                            LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_GUIGROUPS", CompName, unit.Shared.CompName),
                            LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_UNITPALETTE_INTERFACE_GUIGROUPS_SUGGESTION"), BasicErrorTypes.Error));
                        ok = false;
                    }
                }
                if (ok)
                    units.Add(unit);
                else
                    UnitPalette.Instance().Units.Remove(unit.Shared.CompName);
            }
            // Replaces the member list with the survivors, in their original order.
            ProcessUnits = units;
        }

        #region Load&Generate
        /// <summary>
        /// Builds a fallback unit from the prototype: same size, copies of its ports, and the
        /// prototype's last image entry file or null when it has none. It is marked invalid for the
        /// model and registered in the palette under CompName + " blackSheep" and as
        /// ModelBased.BlackSheep.
        /// </summary>
        private void CreateBlackSheepUnit()
        {
            ProcUnit blackSheep = new ProcUnit(new SharedPUData(DefaultPrototype.Shared.ProcessCodeInfo));
            blackSheep.Shared.CompName = CompName + " blackSheep";
            blackSheep.Shared.Images.Add(new PUImageEntry("inherited", "Sumo had no valid choice",
              DefaultPrototype.Shared.Images.Count > 0 ? DefaultPrototype.Shared.Images[DefaultPrototype.Shared.Images.Count - 1].ImageFile : null, new LogicTrue()));
            blackSheep.IsValidForModel = false;
            blackSheep.Size = DefaultPrototype.Size;
            blackSheep.Shared.ValidModels.Add("blackSheep");
            blackSheep.Shared.MD5Check = "";
            blackSheep.ModelBased = ModelBased;
            blackSheep.Shared.MultiPU = this;
            blackSheep.Shared.ValidModels.Add("!-none-!");

            blackSheep.Parameters = new ParameterCollection(blackSheep, "Parameters");
            foreach (Connector con in DefaultPrototype.Connectors)
            {
                Connector cpy = new Connector(blackSheep, con.OriginalName, con.Phase, con.CType, con.ImageEntry, con.ImageSize);
                // The prototype's direction is kept unless it is near zero; in that case SetGUIPos
                // re-derives it from the position.
                cpy.SetGUIPos(con.GUIPos.X, con.GUIPos.Y, con.Direction);
                cpy.Rule_EnergyMode = con.Rule_EnergyMode;
                blackSheep.Connectors.Add(cpy);
            }
            UnitPalette.Instance().Units[blackSheep.Shared.CompName] = blackSheep;
            ModelBased.BlackSheep = blackSheep;
            foreach (var pair in ModelBased.GUIGroups)
                blackSheep.Attributes.AttributeGroups.Add(pair.Key, pair.Value);
        }

        /// <summary>
        /// The order matters: each later step reads DefaultPrototype, and CreateModelbasedStuff
        /// depends on InterfaceCheck's filtering.
        /// </summary>
        public bool SetupMultiPU()
        {
            if (!SetDefault())
                return false;
            InterfaceCheck();
            CreateModelbasedStuff();
            CreateBlackSheepUnit();
            return true;
        }

        ///<summary>Loads the Multi-PU Units.<summary>
        public bool LoadMultiProcessUnit(ProcessCodeInfo pci, String path, String category, String name)
        {
            CompName = name;
            Category = category;

            // With path P, category C and name N, the directory is P/C/N and the file searched is
            // "P/C/N/N group info" plus .xlsx or .epc.
            String dir = System.IO.Path.Combine(path, category, name);
            Directory = dir;
            ProcessCodeInfo = pci;

            String groupinfo = System.IO.Path.Combine(dir, name + " group info");
            if (SumoFileHandler.Exists(groupinfo + ".xlsx"))
            {
                groupinfo += ".xlsx";
            }
            else if (SumoFileHandler.Exists(groupinfo + ".epc"))
            {
                groupinfo += ".epc";
            }
            else
            {
                // With no group info file the load fails, but CompName, Category, Directory and
                // ProcessCodeInfo stay as already set.
                return false;
            }
            GroupInfo = groupinfo;
            var gi = GSE.ProcessCode.GetSourceCode(groupinfo);
            // Each "Unit" entry is a Symbol/Value pair. Unknown symbols are ignored, and a later
            // duplicate overwrites an earlier one.
            foreach (SumoCode c in gi.GetCode("Unit"))
            {
                String t = c.GetProperty("Symbol");
                String v = c.GetProperty("Value");
                switch (t)
                {
                    case "SortingPriority":
                        Priority = SumoConverter.ToInt(v);
                        break;
                    case "DefaultUnit":
                        DefaultUnit = v;
                        break;
                    case "HideName":
                        // The flag is inverted: a true HideName sets DefaultShow to false.
                        DefaultShow = !SumoConverter.ToBool(v);
                        break;
                    default:
                        break;
                }
            }
            return true;
        }
        #endregion

    }
}
