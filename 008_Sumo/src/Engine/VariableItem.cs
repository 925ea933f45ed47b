/*
 * Turns an engine variable path whose segments are separated by double underscores into an item
 * that knows its kind (system, constant, debug, plant-wide, unit, connector, model or their
 * combinations), its owning unit, pipe, connector or model, and how to label itself. Create splits
 * and classifies the path once, remembering which token names each owner. Owners are kept as
 * identifiers and names and looked up in GSE.WorkingTable on every read, so a deleted owner reads
 * as null. Reconstruct writes current owner names back into the remembered tokens to rebuild
 * FullName, and UpdateFromEngine then rebinds the item to the matching engine variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sumo.Engine;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Logic.Projects;
using Sumo.Logic.Models;

namespace Sumo.Engine
{
    class VariableItem
    {
        public string Symbol { get; set; }
        public string FullName { get; set; }
        public string NameSpace { get; set; }
        public List<string> ExtraNamespace { get; private set; } = new List<string>();
        public Variable ReferredVariable { get; set; } = null;
        public Rule Rule { get; set; } = new Rule();
        public VariableType Type { get; set; }
        public int PreferredDecimals { get; set; }
        public int ArrayIndex { get; set; } = -1;

        /// <summary>
        /// With name display selected and a bound variable, shows the translated engine name,
        /// falling back to the untranslated one; otherwise it shows the last path token.
        /// </summary>
        public string FormattedName
        {
            get 
            {
                if (SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Name && ReferredVariable != null)
                { 
                    return LanguageSupport.Instance().TranslateEntryWithDefault(ReferredVariable.FormattedName, ReferredVariable.FormattedName);
                }
                return Symbol;
            }
        }
        public int OwnerUnitId
        {
            get
            {
                return _ownerUnitId;
            }
        }
        /// <summary>
        /// Stored as an identifier, with -9999 meaning none; the getter returns null when that
        /// identifier is no longer in the working table.
        /// </summary>
        public ProcUnit OwnerUnit
        { 
            get
            {
                if (GSE.WorkingTable.Units.ContainsKey(_ownerUnitId))
                {
                    return GSE.WorkingTable.Units[_ownerUnitId];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value != null)
                {
                    _ownerUnitId = value.Identifier;
                }
                else
                {
                    _ownerUnitId = -9999;
                }
            }
        }

        /// <summary>
        /// Stored by the connector's OriginalName and resolved through the current owner unit, so
        /// it is null whenever OwnerUnit is.
        /// </summary>
        public Connector OwnerConnector
        {
            get
            {
                var pu = OwnerUnit;
                if (pu == null)
                    return null;
                return pu.GetConnector(_ownerConnName);
            }
            set
            {
                _ownerConnName = value == null ? "" : value.OriginalName;
            }
        }

        private int _ownerUnitId = -9999;
        private int _ownerPipeId = -9999;
        private string _ownerConnName = "";
        private bool _ownedByModel = false;

        /// <summary>
        /// Only a flag is kept: any non-null value sets it, and the getter returns the working
        /// table's global model rather than the object assigned.
        /// </summary>
        public Model OwnerModel
        {
            get
            {
                if (_ownedByModel)
                    return GSE.WorkingTable.GlobalModel;
                return null;
            }
            set
            {
                _ownedByModel = value != null;
            }
        }

        public object Context { get; set; }

        /// <summary>
        /// Positions in _tokens of the segments naming the owning unit, pipe, model and port, with
        /// -1 meaning no such segment. Reconstruct overwrites those positions.
        /// </summary>
        private int _token_pu_index = -1;
        private int _token_pipe_index = -1;
        private int _token_model_index = -1;
        private int _token_port_index = -1;

        private string[] _tokens = null;

        /// <summary>
        /// Instances come only from Create, which fills _tokens before Reconstruct can use it.
        /// </summary>
        private VariableItem() { }

        /// <summary>
        /// Example: tokens ["P","Plant","Tank1","S"] with the unit at index 2. After the unit is
        /// renamed Tank2 the name becomes "P__Plant__Tank2__S", passed through
        /// HumanToAsciiConversion with "_". A port token becomes the unit name plus the connector
        /// name. Tokens are changed in place, and an owner no longer found leaves its old text.
        /// </summary>
        public void Reconstruct()
        {
            if (_token_model_index >= 0)
                _tokens[_token_model_index] = GSE.WorkingTable.GlobalModel.Name;

            if (_token_pu_index >= 0)
            {
                var oc = OwnerUnit;
                if (oc != null)
                    _tokens[_token_pu_index] = oc.Name;
            }

            if (_token_pipe_index >= 0)
            {
                if (GSE.WorkingTable.Pipes.ContainsKey(_ownerPipeId))
                    _tokens[_token_pipe_index] = GSE.WorkingTable.Pipes[_ownerPipeId].Name;
            }

            if (_token_port_index >= 0)
            {
                var oc = OwnerUnit;
                if (oc != null)
                    _tokens[_token_port_index] = oc.Name + _ownerConnName;
            }

            FullName = HumanToAsciiConversion.Translate(String.Join("__", _tokens), "_");

            // NameSpace is FullName without the symbol, so it keeps the trailing "__".
            NameSpace = FullName.Substring(0, FullName.Length - Symbol.Length);
        }

        /// <summary>
        /// If the rebuilt name is not an engine variable, the previous binding and names stay. On a
        /// match, FullName and Symbol are taken from the engine's own name, Symbol being the text
        /// after the last "__".
        /// </summary>
        public void UpdateFromEngine(ProtoEngine engine)
        {
            Reconstruct();
            if (engine.Core.Variables.ContainsKey(FullName))
            {
                ReferredVariable = engine.Core.Variables[FullName];
                FullName = ReferredVariable.FullName;
                var lidex = FullName.LastIndexOf("__");
                if (lidex >= 0)
                {
                    Symbol = FullName.Substring(lidex + "__".Length);
                }
            }
        }

        /// <summary>
        /// Linear scan returning the first unit whose calculated name equals the token, or null.
        /// </summary>
        static ProcUnit LookForPU(WorkingTable table, String sumoname)
        {
            foreach (var pu in table.Units.Values)
            {
                if (pu.CalculatedSumoName == sumoname)
                    return pu;
            }
            return null;
        }

        /// <summary>
        /// Same linear scan over pipes, returning null when none matches.
        /// </summary>
        static Pipe LookForPipe(WorkingTable table, String sumoname)
        {
            foreach (var pipe in table.Pipes.Values)
            {
                if (pipe.CalculatedSumoName == sumoname)
                    return pipe;
            }
            return null;
        }

        /// <summary>
        /// Only units whose calculated name starts the token are searched, and a connector matches
        /// on its piped name.
        /// </summary>
        static Connector LookForConnector(WorkingTable table, String sumoname)
        {
            foreach (var ou in table.Units.Values)
            {
                if (sumoname.StartsWith(ou.CalculatedSumoName))
                {
                    foreach (var cn in ou.Connectors)
                    {
                        if (cn.PipedName == sumoname)
                            return cn;
                    }
                }
            }
            return null;
        }

        static public VariableItem Create(ProtoEngine engine, WorkingTable table, String fullPath, int decimals = 0, Object context = null)
        {

            // RemoveEmptyEntries drops empty segments, so "A____B" yields two tokens.
            var tokens = fullPath.Split(new string[] { "__" }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens == null || tokens.Length == 0)
                return null;

            VariableItem thisVItem = new VariableItem();
            bool everythingok = true;
            thisVItem._tokens = tokens;
            thisVItem.FullName = fullPath;
            thisVItem.PreferredDecimals = decimals; 
            thisVItem.Context = context;
            // Binds the engine variable only when the full path matches exactly.
            if ((engine != null) && (engine.Core.Variables != null) && engine.Core.Variables.ContainsKey(fullPath))
                thisVItem.ReferredVariable = engine.Core.Variables[fullPath];
            
            thisVItem.Symbol = tokens[tokens.Length - 1];
            thisVItem.NameSpace = thisVItem.FullName.Substring(0, thisVItem.FullName.Length - thisVItem.Symbol.Length);


            // The token count picks the kind: one token is rejected, two is a system variable,
            // three is decided by the middle token, and more are parsed for owners.
            switch (tokens.Length)
            {
                case 1:
                    return null;
                case 2: //System::step
                    thisVItem.Type = VariableType.System;
                    return thisVItem;
                case 3: // Debug__hola или Constant__a
                    {
                        // The middle token names Constant or Debug, and anything else is
                        // plant-wide; no owner is looked up.
                        switch (tokens[1])
                        {
                            case "Constant":
                                thisVItem.Type = VariableType.Constant;
                                break;
                            case "Debug":
                                thisVItem.Type = VariableType.Debug;
                                break;
                            default:
                                thisVItem.Type = VariableType.PlantWide;
                                break;
                        }
                        return thisVItem;
                    }
                default:
                    thisVItem.Type = VariableType.PlantWide;
                    thisVItem.OwnerUnit = null;
                    thisVItem.OwnerModel = null;
                    thisVItem.OwnerConnector = null;

                    // Example: Plant.A.jarro.Agua.r
                    for (int i = 2; i < tokens.Length - 1; i++)
                    {
                        // Tokens from index 2 up to the one before the symbol are tried in order
                        // as a non-pipe unit, then a pipe (whose output connector gives the
                        // owners), then a connector, until an owner unit is known. After that only
                        // model matching is tried.
                        if (thisVItem.OwnerUnit == null)
                        {
                            ProcUnit cpu = LookForPU(table, tokens[i]);
                            // A unit that the palette counts as a pipe unit falls through to the
                            // pipe lookup.
                            if (cpu != null && !UnitPalette.Instance().IsPipeUnit(cpu))
                            {
                                thisVItem._token_pu_index = i;
                                thisVItem.OwnerUnit = cpu;
                                thisVItem.Type = VariableType.Unit;
                                continue;
                            }
                            Pipe cpipe = LookForPipe(table, tokens[i]);
                            if (cpipe != null)
                            {
                                thisVItem._token_pipe_index = i;
                                thisVItem._ownerPipeId = cpipe.Identifier;
                                thisVItem.OwnerUnit = cpipe.Output.Owner;
                                thisVItem.OwnerConnector = cpipe.Output;
                                thisVItem.Type = VariableType.Connector;
                                continue;
                            }
                            Connector cconn = LookForConnector(table, tokens[i]);
                            if (cconn != null)
                            {
                                thisVItem._token_port_index = i;
                                thisVItem.OwnerUnit = cconn.Owner;
                                thisVItem.OwnerConnector = cconn;
                                thisVItem.Type = VariableType.Connector;
                                continue;
                            }

                        }
                        // Model lookup runs for each token until one matches, and is reached only
                        // when the unit search did not claim the token.
                        if (thisVItem.OwnerModel == null)
                        {
                            thisVItem.OwnerModel = Sumo.Logic.Models.ModelPalette.Instance().GetModel(tokens[i]);
                            if (thisVItem.OwnerModel != null)
                            {

                                // A model match upgrades the kind: Unit becomes UnitModel,
                                // Connector becomes ConnectorModel, and anything else becomes
                                // Model.
                                switch (thisVItem.Type)
                                {
                                    case VariableType.Unit:
                                        thisVItem.Type = VariableType.UnitModel;
                                        break;
                                    case VariableType.Connector:
                                        thisVItem.Type = VariableType.ConnectorModel;
                                        break;
                                    default:
                                        thisVItem.Type = VariableType.Model;
                                        break;
                                }
                                thisVItem._token_model_index = i;
                                continue;
                            }
                        }

                        // Unmatched tokens before any model become extra namespace text, while an
                        // unmatched token after a model marks the parse as failed. Example:
                        // ["P","Plant","T1","M","S"] with T1 a unit and M a model gives UnitModel;
                        // a stray token after M would fail the parse.
                        if (thisVItem.OwnerModel == null)
                        {
                            thisVItem.ExtraNamespace.Add(tokens[i]);
                        }
                        else
                        {
                            everythingok = false;
                        }
                    }
                    // A failed parse only broadcasts a warning, and the item is still returned.
                    if(everythingok == false)
                    {
                        TextBroadcaster.Broadcast(thisVItem, new SumoMessage(SumoMessageCategory.Other, $"Unable to parse {thisVItem.FullName}, it may go blank at any time", "email this error message to support@vendor.example", BasicErrorTypes.Warning));
                    }
                    return thisVItem;
            }

        }

        /// <summary>
        /// Produces the "Name(index)" form that RunTimeVariablesPool.ListenToVariable splits back
        /// apart; an index of -1 gives the bare name.
        /// </summary>
        public string GetIndexedSumoName()
        {
            if (ArrayIndex < 0)
                return FullName;
            else
                return String.Format("{0}({1})", FullName, ArrayIndex);
        }

        /// <summary>
        /// Builds the display label from the formatted name, an owner text in brackets chosen by
        /// kind, and an array suffix. Extra namespace segments are joined as "..segment", so unit
        /// Tank with ["Zone1"] gives "(Tank..Zone1)".
        /// </summary>
        public string ComputeFormattedName()
        {
            string name = "";
            string extra = "";
            StringBuilder ns = new StringBuilder();
            foreach (var i in ExtraNamespace)
            {
                ns.Append("..");
                ns.Append(i);
            }
            
            name = FormattedName;
            
            switch (Type)
            {
                case VariableType.Connector:
                    
                    // A removed owner makes OwnerConnector and OwnerUnit null here; the name then
                    // shows no owner text.
                    if (OwnerConnector == null)
                    {
                        extra = "";
                    }
                    else if (OwnerConnector.Pipes.Count > 0)
                    {
                        // A piped connector is named by its pipe, and an unpiped one by its unit
                        // and connector names.
                        extra = $"({OwnerConnector.TranslatedPipedName})";
                    }
                    else
                    {
                        extra = $"({OwnerUnit.VisibleName} {OwnerConnector.TranslatedName})";
                    }
                    break;
                case VariableType.ConnectorModel:
                    
                    if (OwnerConnector == null)
                    {
                        extra = $"({OwnerModel.Name})";
                    }
                    else if (OwnerConnector.Pipes.Count > 0)
                    {
                        extra = $"({OwnerConnector.TranslatedPipedName} {OwnerModel.Name})";
                    }
                    else
                    {
                        extra = $"({OwnerUnit.VisibleName} {OwnerConnector.TranslatedName} {OwnerModel.Name})";
                    }
                    break;
                case VariableType.Model:
                    extra = $"({OwnerModel.Name})";
                    break;
                case VariableType.Constant:
                case VariableType.Debug:
                case VariableType.PlantWide:                
                case VariableType.System:
                    extra = "";
                    break;
                case VariableType.Unit:
                    extra = $"({OwnerUnit.VisibleName}{ns})";
                    break;
                case VariableType.UnitModel:
                    extra = $"({OwnerUnit.VisibleName}{ns} {OwnerModel.Name})";
                    break;
                default:
                    extra = "";
                    break;
            }



            // Biofilm units number layers from 0, showing index 0 as the translated bulk label and
            // others as "#index". Other units show a 1-based "#index+1", so index 0 reads "#1".
            if (ArrayIndex == -1)
                return $"{name} {extra}";
            else
            {
                if (OwnerUnit != null && OwnerUnit.Attributes.PULevelAttributes.ContainsKey("Biofilm"))
                {
                    return $"{name} {(ArrayIndex > 0 ? "#" + ArrayIndex : LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_BULK"))} {extra}";
                }
                else
                    return $"{name} #{ArrayIndex + 1} {extra}";
            }
        }

        /// <summary>
        /// Builds a shorter column header from the same owner data, without the symbol, and appends
        /// the same array suffix as ComputeFormattedName.
        /// </summary>
        public string ComputeColumnName()
        {
            string colName = string.Empty;
            StringBuilder ns = new StringBuilder();
            foreach (var i in ExtraNamespace)
            {
                ns.Append("..");
                ns.Append(i);
            }

            switch (Type)
            {
                case VariableType.System:
                    colName = "System";
                    break;
                case VariableType.Constant:
                    colName = "Constant";
                    break;
                case VariableType.Debug:
                    colName = "Debug";
                    break;
                case VariableType.PlantWide:
                    colName = "Plant";
                    break;
                case VariableType.Undefined:
                    // Cuts the trailing "__", so NameSpace "Plant__A__" gives "Plant__A".
                    colName = NameSpace.Substring(0, NameSpace.Length - 2);
                    break;
                case VariableType.Unit:
                    colName = OwnerUnit.VisibleName + ns;
                    break;
                case VariableType.Connector:
                    var conn = OwnerConnector;
                    var unit = conn.Owner;
                    // With exactly one pipe, Context picks the end to name: this connector, the
                    // connector at the pipe's other end, or otherwise the pipe's own name. Zero or
                    // several pipes name this unit and connector.
                    if (conn.Pipes.Count == 1)
                    {
                        if (Context == conn)
                        {
                            colName = unit.VisibleName + " " + conn.TranslatedName;
                        }
                        else if (Context == conn.Pipes[0].OtherConnector(conn))
                        {
                            var otherconn = conn.Pipes[0].OtherConnector(conn);
                            colName = otherconn.Owner.VisibleName + " " + otherconn.TranslatedName;
                        }
                        else
                        {
                            colName = conn.TranslatedPipedName;
                        }                    
                    }
                    else
                    {
                        colName = unit.VisibleName + " " + conn.TranslatedName;
                    }
                    break;
                case VariableType.UnitModel:
                    var uu = OwnerUnit;
                    var oo = OwnerModel;
                    colName = uu.VisibleName + ns + " " + oo.Name;
                    break;
                case VariableType.ConnectorModel:
                    var cc = OwnerConnector;
                    var pp = cc.Owner;
                    var mm = OwnerModel;
                    colName = pp.VisibleName + " " + cc.TranslatedPipedName + " " + mm.Name;
                    break;
                case VariableType.Model:
                    colName = OwnerModel.Name;
                    break;
            }
            if (ArrayIndex < 0)
                return colName;
            if (OwnerUnit != null && OwnerUnit.Attributes.PULevelAttributes.ContainsKey("Biofilm"))
            {
                colName = $"{colName} {(ArrayIndex > 0 ? "#" + ArrayIndex : LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_BULK"))}";
            }
            else
                colName = $"{colName} #{ArrayIndex + 1}";
            return colName;
        }

        /// <summary>
        /// Index 0 prints FullName alone; any other index is appended raw after "#", unlike the
        /// 1-based numbering of the display label.
        /// </summary>
        public override string ToString()
        {
            if (ArrayIndex == 0)
                return FullName;
            else
                return $"{FullName} #{ArrayIndex}";
        }
    }
}
