using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;

using Sumo.Logic.Projects;
using Sumo.Logic.Models;
using Sumo.Logic.Plants;

using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;

using Sumo.Plugins.Interfaces;
using AlriBex.Support;

using ProcessCodeReader;

using Sumo.Logic.Projects.V1;

namespace Sumo.Plugins.PUConverter
{
    class PUConverterMain : ISumoPlugin
    {
        #region Variables
        
        MixedSettingsMgr _settings;

        List<SymbolCompatibilty> _symbols = new List<SymbolCompatibilty>(); //contains symbol remapping specs
        List<PUCompatibility> _pus = new List<PUCompatibility>(); //contains pu remapping specs
        List<SymbolCompatibilty> _attributes = new List<SymbolCompatibilty>(); //contains attribute remapping specs
        List<SymbolCompatibilty> _ports = new List<SymbolCompatibilty>(); //contains port remapping specs

        #endregion

        #region Interface requirements

        /// <summary>
        /// Called at startup, after the user+group INI settings have been loaded
        /// </summary>
        public void SetDefaultINI(MixedSettingsMgr settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Called after the GUI has loaded
        /// </summary>
        public void GUILoaded(Sumo.GUI.Main.MainForm mainform)
        {
            LoadFromSystemCode();
        }

        /// <summary>
        /// Called right when the GUI is about to close.
        /// This method should be made as fast as possible and only handle high level data.
        /// Stuff that's done in GUILoad (loading dlls from disk, system code etc) should be undone in GUIClosed.
        /// Do not begin saving large data sets from within this method, as it will cause large delays to the closing of the GUI.
        /// </summary>
        public void GUIClosing()
        {
        }        

        #endregion

        #region Attributes, Symbols, _pus

        /// <summary>
        /// Maps a given process unit string (from legacy project) onto a pu that is available in a recent application.
        /// Also uses a pu 'adaptation table' to suggest a mapping between deprecated attributes/symbols and current alternatives.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="oldclass"></param>
        /// <returns></returns>
        public ProcUnit CompatibilityUnit(WorkingTable table, string oldclass, bool autochoose)
        {
            // Lower-cased once here. FromUnit is lower-cased on each compare, so matching ignores
            // case on both sides.
            oldclass = oldclass.ToLowerInvariant();

            //Custom translation table
            foreach (PUCompatibility pucomp in _pus)
            {
                if (pucomp.FromUnit.ToLowerInvariant() == oldclass)
                {
                    // A rule whose target unit is missing from the palette is skipped and later
                    // rules are still tried; only the first rule that resolves adds a unit.
                    if (UnitPalette.Instance().Units.ContainsKey(pucomp.ToUnit))
                    {
                        ProcUnit pu = table.AddUnit(UnitPalette.Instance().Units[pucomp.ToUnit], autochoose);
                        foreach(KeyValuePair<string,bool> attr in pucomp.Attributes)
                        {
                            // A key first sets the unit-level attribute of that name. Otherwise it
                            // selects the first attribute group that has that key as an option.
                            // Keys found in neither are ignored without notice.
                            if (pu.Attributes.PULevelAttributes.ContainsKey(attr.Key))
                            {
                                pu.Attributes.PULevelAttributes[attr.Key].Value = attr.Value;
                            }
                            else
                            {
                                foreach (AttributeGroup group in pu.Attributes.AttributeGroups.Values)
                                {
                                    if (group.Values.ContainsKey(attr.Key))
                                    {
                                        // Selecting a group option ignores the bool from the rule,
                                        // so a "Non-" prefix has no effect for grouped attributes.
                                        group.Selected = group.Values[attr.Key];
                                        break;
                                    }
                                }
                            }
                        }
                        return pu;
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Given an old ProcUnit and a pipe symbol, this method will suggest a new pipe symbol based on a set of rules.
        /// This is required to maintain compatibility with old models (e.g. =>Influent is now named "Inletstream").
        /// </summary>
        /// <param name="pu"></param>
        /// <param name="oldclass"></param>
        /// <returns></returns>
        public string CompatibilityPipe(ProcUnit pu, string oldclass)
        {
            string lowerclass = oldclass.ToLowerInvariant();
            //Port specifications
            foreach (SymbolCompatibilty comp in _ports)
            {
                //Check contrary
                if (comp.FromSymbol.ToLowerInvariant() == lowerclass)
                {
                    // The rule applies only if the unit really has a connector whose OriginalName
                    // equals the target, compared with case. If not, later rules are still tried.
                    for (int i = 0; i < pu.Connectors.Count(); i++)
                    {
                        if (pu.Connectors[i].OriginalName == comp.ToSymbol)
                        {
                            return comp.ToSymbol;
                        }
                    }
                }
            }
            //Default
            return oldclass;
        }

        /// <summary>
        /// Given an old attribute, gives a new attribute that is compatible
        /// </summary>
        /// <param name="oldclass"></param>
        /// <returns></returns>
        public string CompatibilityAttributes(string oldclass)
        {
            //Port specifications
            foreach (SymbolCompatibilty comp in _attributes)
            {
                //Check contrary
                if (comp.FromSymbol.ToLowerInvariant() == oldclass.ToLowerInvariant())
                {
                    return comp.ToSymbol;
                }
            }
            //Default
            return oldclass;            
        }

        /// <summary>
        /// Resolves a certain key for attributes.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="knownKeys"></param>
        /// <returns></returns>
        public string ResolveKey(string key, ICollection<string> knownKeys)
        {
            if (!knownKeys.Contains(key))
            {
                // Goes through the shared PluginList.PUConverter instance rather than this object,
                // so the rule tables used are the ones that instance holds.
                return PluginList.PUConverter.CompatibilityAttributes(key);
            }
            return key;
        }

        /// <summary>
        /// Called for attributes and symbols
        /// </summary>
        public bool SetCustomParameter(Dictionary<Parameter, Parameter> parameters, Model model, string param, string value, BasicProjectErrorManager errors, string blamename, string comment, ProcUnit pu)
        {
            bool didset = false;

            foreach (SymbolCompatibilty symcomp in _symbols)
            {
                // Symbols compare with case here, unlike unit, port and attribute names. Every
                // rule that matches is applied, so a later rule can overwrite a value set earlier.
                if (symcomp.FromSymbol == param)
                {
                    bool havesym = model.Parameters.ParameterBySymbol.ContainsKey(symcomp.ToSymbol);

                    // Non-short-circuit OR; both sides are simple bools. The message is shown both
                    // when the symbol was dropped and when it was mapped, as long as the rule
                    // carries a message.
                    if (String.IsNullOrEmpty(symcomp.ToSymbol) | havesym) // There's no new symbol
                    {
                        if (!String.IsNullOrEmpty(symcomp.Message))
                        {                            
                            errors.AddError(BasicErrorTypes.Warning, 
                                LanguageSupport.Instance().TranslateEntryWithDefault(symcomp.Message, symcomp.Message, param, blamename, value), 
                                "-", 5);
                            // A notice alone counts as handled, so the caller treats the old
                            // parameter as processed even though no value was written.
                            didset = true;
                        }
                     }

                    if(havesym)
                    {
                        //Have to check if the parameter needs to be sensitivity analyzed
                        parameters[model.Parameters.ParameterBySymbol[symcomp.ToSymbol]] = model.Parameters.ParameterBySymbol[symcomp.ToSymbol].Clone(pu);
                        // A value that cannot be parsed becomes 0 before conversion. So with
                        // scaling an unparseable 7 gives 0, and with an offset of 3 it gives 3.
                        parameters[model.Parameters.ParameterBySymbol[symcomp.ToSymbol]].Value = AlriBex.Support.SumoConverter.ToString(symcomp.GetNewValue(SumoConverter.ToDouble(value, 0)));
                        parameters[model.Parameters.ParameterBySymbol[symcomp.ToSymbol]].Comment = comment;
                        didset = true;
                    }
                }
            }
            return didset;
        }

        /// <summary>
        /// Called for process units. Checks whether the new parameter value comes from an old attribute.
        /// Returns the suggested symbol if found, or otherwise the original.
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public SymbolCompatibilty GetSymbol(string symbol, Dictionary<string, Parameter> parameters)
        {
            if (parameters.ContainsKey(symbol))
            {
                // An exact match is wrapped in an identity rule with no factors, so GetNewValue
                // returns the value as it is.
                return new SymbolCompatibilty(symbol, symbol, "", "");
            }

            foreach (SymbolCompatibilty comp in _symbols)
            {
                if (comp.FromSymbol == symbol)
                {
                    if (parameters.ContainsKey(comp.ToSymbol))
                    {
                        return comp;
                    }
                }
            }
            // Null means neither the symbol nor any mapped target exists in parameters.
            return null;
        }

        public SymbolCompatibilty GetAttribute(string symbol, IEnumerable<string> options)
        {
            if (options.Contains(symbol))
            {
                return new SymbolCompatibilty(symbol, symbol, "", "");
            }
            
            foreach (SymbolCompatibilty comp in _attributes)
            {
                if (comp.FromSymbol == symbol)
                {
                    if (options.Contains(comp.ToSymbol))
                    {
                        return comp;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Similar to CompatibilityPipe (to be generalized)
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public SymbolCompatibilty GetPort(string symbol, IEnumerable<string> options)
        {
            //If there is an option with the same key, use that one
            if (options.Contains(symbol))
            {
                return new SymbolCompatibilty(symbol, symbol, "", "");
            }
            //Otherwise continue with symbol conversion:
            foreach (SymbolCompatibilty comp in _ports)
            {
                if (comp.FromSymbol == symbol)
                {
                    if (options.Contains(comp.ToSymbol))
                    {
                        return comp;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Called by units/compounds/... to extract additional information
        /// </summary>
        /// <returns></returns>
        public bool SetParameter(Dictionary<string, Parameter> parameters, string param, string value, BasicProjectErrorManager errors, string blamename, string comment = null, string unit = null)
        {            
            bool didset = false;

            //Recall: _symbols contains the translation (from <symbol from file> to <symbol in editor>)
            //We now pick the compatibility with the same symbol from file
            foreach (SymbolCompatibilty symcomp in _symbols)
            {
                if (symcomp.FromSymbol == param) //Check contradictory (i.e, a symbol is deprecated)
                {
                    bool havesym = parameters.ContainsKey(symcomp.ToSymbol);
                    if (String.IsNullOrEmpty(symcomp.ToSymbol) | havesym) // There's no new symbol
                    {
                        if (!String.IsNullOrEmpty(symcomp.Message))
                        {
                            errors.AddError(BasicErrorTypes.Warning,
                                LanguageSupport.Instance().TranslateEntryWithDefault(symcomp.Message, symcomp.Message, param, blamename, value),
                                "-", 5);
                            didset = true;
                        }
                    }

                    if (havesym)
                    {
                        //Array special case (e.g. ratedox can be a single value or list of values)
                        if (symcomp.FromSymbol.EndsWith("[]"))
                        {
                            // Split on single spaces, so repeated spaces give empty entries, which
                            // convert to 0.
                            string[] split = value.Split(' ');
                            List<string> newL = new List<string>(split.Length);
                            foreach (string single in split)
                            {
                                newL.Add(AlriBex.Support.SumoConverter.ToString(symcomp.GetNewValue(SumoConverter.ToDouble(single, 0))));
                            }
                            parameters[symcomp.ToSymbol].Value = String.Join(" ", newL);
                            if (comment != null) parameters[symcomp.ToSymbol].Comment = comment;
                            // The unit from the file is taken only if it can be converted from the
                            // parameter's base unit; otherwise the current display unit is kept.
                            if (UnitConverter.MasterInstance.CanConvert(parameters[symcomp.ToSymbol].Unit, unit))
                            {
                                parameters[symcomp.ToSymbol].CurrentUnit = unit;
                            }
                        }
                        else
                        {
                            parameters[symcomp.ToSymbol].Value = AlriBex.Support.SumoConverter.ToString(symcomp.GetNewValue(SumoConverter.ToDouble(value, 0)));

                            if (comment != null) parameters[symcomp.ToSymbol].Comment = comment;
                            if (UnitConverter.MasterInstance.CanConvert(parameters[symcomp.ToSymbol].Unit, unit))
                            {
                                parameters[symcomp.ToSymbol].CurrentUnit = unit;
                            }
                        }

                        didset = true;
                    }
                }
            }
            return didset;
        }

        #endregion



        /// <summary>
        /// Fills the rule tables once when the GUI loads. Nothing clears them, so a second call
        /// would add every rule twice.
        /// </summary>
        private void LoadFromSystemCode()
        {
            //Process units
            foreach (SumoCode ps in GSE.UnitExpander.Translator.GetSystemCode("Process units"))
            {
                _pus.Add(new PUCompatibility(ps));
            }

            //Models
            foreach (SumoCode ps in GSE.UnitExpander.Translator.GetSystemCode("Models"))
            {
                string newModel = ps.GetProperty("New model name");
                string symbol = ps.GetProperty("Symbol");
                if (!String.IsNullOrEmpty(newModel) && !String.IsNullOrEmpty(symbol))
                {
                    Model m = ModelPalette.Instance().GetModel(newModel);
                    if (m != null)
                    {
                        // Registers the new model under the old symbol too, so old projects that
                        // name the old model resolve to the current one.
                        ModelPalette.Instance().AddModel(symbol, m);
                    }
                }
            }

            //Symbols/parameters
            foreach (SumoCode ps in GSE.UnitExpander.Translator.GetSystemCode("Symbols"))
            {
                _symbols.Add(new SymbolCompatibilty(ps));
            }

            //Custom attributes
            foreach (SumoCode ps in GSE.UnitExpander.Translator.GetSystemCode("Attributes"))
            {
                _attributes.Add(new SymbolCompatibilty(ps));
            }

            //Ports
            foreach (SumoCode ps in GSE.UnitExpander.Translator.GetSystemCode("Ports"))
            {
                _ports.Add(new SymbolCompatibilty(ps));
            }
            
        }

        #region ISumoPlugin Members

        public void Save(string directory, HashSet<string> includedFiles)
        {
        }
        public void Load(string directory)
        {
        }

        #endregion

        public void Init(BasicProject project)
        {
        }
    }
}
