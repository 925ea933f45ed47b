/*
 * Holds the plant being edited: process units and pipes in two dictionaries keyed by integer
 * identifier, plus a global model, boolean global attributes and a set of core settings. Units and
 * pipes are added, connected and removed through commands run by the shared undo manager inside
 * command groups. Events are raised inside those groups so listeners can contribute their own
 * commands. A pipe is paired with a pipe unit stored under the same identifier, a pairing
 * SanityIDCheck enforces after loading, and NewPlantwide puts seven reserved units at identifiers
 * -1 to -7. The plant is saved to and loaded from a version 4.3 XML document, exported as a
 * tab-separated parameter file, and written as a command script for the simulation core.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Threading;
using System.IO;
using System.Drawing;

using AlriBex.Support;

using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

using Sumo.Engine;
using Sumo.Logic;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.Models;
using Sumo.Logic.Plants;
using Sumo.GUI.Basic;

using Sumo.Support.Undomanager;
using Sumo.Logic.Plants.Commands;
using Sumo.GUI.Panels.PlantConfiguration.Commands;
using Sumo.Plugins;
using Sumo.Support.Logging;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.GUI.Panels.Simulation;
using Sumo.Support.EventArguments;

namespace Sumo.Logic.Plants
{
  /// <summary>
  /// NewDocument must run before units are added or a plant is loaded: it sets the project that
  /// every command and error report uses, and it creates the reserved units that negative
  /// identifiers and the Plantwide-style properties resolve to.
  /// </summary>
  internal class WorkingTable
  {
    /// <summary>
    /// Tells LoadProcUnitXMLNode what to do with the id stored in the file. LoadPositive re-keys a
    /// newly added unit to a non-negative file id. LoadNegative only reconfigures reserved units
    /// that already exist under negative ids. DontLoadId keeps the freshly assigned identifier and
    /// only reports the file id through oldId.
    /// </summary>
    public enum LoadUnit
    {
      DontLoadId,
      LoadPositive,
      LoadNegative
    }


    /// <summary>
    /// Joins the global model name to a parameter symbol when a unit's non-overridden global
    /// parameter is exported. For example, model M and symbol k give "M..k" before
    /// HumanToAsciiConversion.SumoName scopes it to the unit.
    /// </summary>
    public const string NSDelimit = "..";


    private string _plantinstance = "Plant";
    public Event GlobalModelChanged = new Event(true);
    public Event<ProcUnitArgs> UnitBeingAdded = new Event<ProcUnitArgs>(true);
    public Event<ProcUnitDeletionArgs> UnitBeingDeleted = new Event<ProcUnitDeletionArgs>(true);
    public Event<PipeEventArgs> PipeBeingDeleted = new Event<PipeEventArgs>(true);
    private Dictionary<int, ProcUnit> _units = new Dictionary<int, ProcUnit>();
    private Dictionary<int, Pipe> _pipes = new Dictionary<int, Pipe>();
    /// <summary>
    /// Per-component counter for generated unit names. The value is the next number AddUnit will
    /// use, so it reads 2 right after the first unit of a component is named.
    /// </summary>
    private Dictionary<String, int> _nextuid = new Dictionary<String, int>();
    private Projects.V1.BasicProject _project;
    private Models.Model _globalmodel;
    private LanguageSupport _lang = LanguageSupport.Instance();
    private Sumo.Support.Undomanager.UndoManager _undomanager = Support.Undomanager.UndoManager.Instance;
    /// <summary>
    /// Counter behind the generated pipe names "Pipe1", "Pipe2", …; NewDocument resets it to 1.
    /// </summary>
    private int _nextwid = 1;
    /// <summary>
    /// Next free identifier. Units and pipes share one identifier space because a pipe takes the
    /// identifier of its pipe unit.
    /// </summary>
    private int _nextpid = 1;
    /// <summary>
    /// File id mapped to the label, or the name when there is no label, of every unit node a load
    /// has tried. Load error messages can then name a unit even when it failed to load.
    /// </summary>
    private Dictionary<int, string> _wannabeunits = new Dictionary<int, string>();
    public Projects.V1.BasicProject Project { get { return _project; } }

    public bool IncompatibleLoad { get; set; }
    string _gp = "";

    public String SaveFile { get; set; }

    public String PlantInstanceName
    {
      get { return _plantinstance; }
      private set { _plantinstance = value; }
    }

    public Dictionary<Int32, Pipe> Pipes
    {
      get { return _pipes; }  
    }

    public Dictionary<Int32, ProcUnit> Units
    {
      get { return _units; }  
    }

    public UnitPalette UnitPalette { get; set; }

    public ModelPalette ModelPalette { get; set; }

    public Models.Model GlobalModel
    {
      get
      {
        return _globalmodel;
      }
      // A null value is ignored and the current model kept, but GlobalModelChanged is raised in
      // either case.
      set
      {
        if (value != null) _globalmodel = value;
        GlobalModelChanged.Invoke(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Reading hands out the current value and advances the counter, so each read consumes one
    /// identifier.
    /// </summary>
    public int NextPID
    {
      get { return _nextpid++; }
      set { _nextpid = value; }
    }

    public string GasPhase
    {
      get { return _gp; }
      set { _gp = value; }
    }

    public Dictionary<String, String> CoreSet { get; private set; }
    
    /// <summary>
    /// These look up the reserved identifiers created by NewPlantwide. The dictionary indexer
    /// throws KeyNotFoundException if they were never created, for example when the unit palette
    /// was empty.
    /// </summary>
    public ProcUnit Plantwide      { get { return _units[-1]; } }
    public ProcUnit EnergyCenter   { get { return _units[-2]; } }
    public ProcUnit CostCenter     { get { return _units[-3]; } }
    public ProcUnit SRTUnit        { get { return _units[-4]; } }
    public ProcUnit FlowDepUnit    { get { return _units[-5]; } }
    public ProcUnit CFPUnit        { get { return _units[-6]; } }
    public ProcUnit HRTUnit        { get { return _units[-7]; } }
    public Dictionary<string, Attribute<bool>> GlobalAttributes { get; private set; }

    /// <summary>
    /// Subtracts the seven reserved units only. Pipe units are still counted.
    /// </summary>
    public int RealUnitCount
    {
      get { return Units.Count - 7; }
    }

    public WorkingTable()
    {
      SaveFile = "";

      UnitPalette = UnitPalette.Instance();
      ModelPalette = ModelPalette.Instance();
      
      // The decimal separator is taken from the culture of the thread that constructs the table,
      // at construction time.
      HumanToAsciiConversion.DecimalSeparator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;

      PlantInstanceName = "Plant";
      CoreSet = new Dictionary<String, String>();
      
      GSE.Engine.SystemStateLoaded.RegisterPermanent(OnSystemStateLoaded);
      GlobalAttributes = new Dictionary<string, Attribute<bool>>();
    }

    /// <summary>
    /// A missing attribute reads as false, so an unset "Energy" attribute hides and deactivates
    /// energy units exactly as "off" does.
    /// </summary>
    public bool GetGlobalAttributeValue(string name)
    {
      if (!GlobalAttributes.ContainsKey(name)) return false;
      else return GlobalAttributes[name].Value;
    }

    /// <summary>
    /// For every core variable bound to a parameter, it stores the value the core now holds as the
    /// parameter's last sent value. The parameter's record then matches the system state that was
    /// just loaded.
    /// </summary>
    public void OnSystemStateLoaded(object sender, StringEventArgs e)
    {
      // update last sent parameter values based on new system state
      SumoCore core = (sender as ProtoEngine).Core;
      foreach (Variable v in core.Variables.Values)
      {
        if (v.Parameter != null)
          v.Parameter.LastSentValue = core.CSumo_Var_Get(v.FullName);
      }
    }
    

    /// <summary>
    /// The test is only an empty name. NewPlantwide also gives an empty name to the units at -4, -5
    /// and -7, so they pass it too.
    /// </summary>
    public bool IsPlantwide(ProcUnit pu)
    {
      return pu != null && pu.Name == "";
    }

    public ProcUnit GetUnitByID(int id)
    {
      return _units.ContainsKey(id) ? _units[id] : null;
    }

    public Pipe GetPipeByID(int id)
    {
      return _pipes.ContainsKey(id) ? _pipes[id] : null;
    }

    /// <summary>
    /// Checks both dictionaries because unit and pipe identifiers come from the same counter.
    /// </summary>
    public bool IsIDused(int id)
    {
      return _units.ContainsKey(id) || _pipes.ContainsKey(id);
    }

    /// <summary>
    /// Linear scan that returns the first match in dictionary enumeration order, or null.
    /// </summary>
    public ProcUnit GetUnitByVisibleName(string name)
    {
      foreach (ProcUnit pu in Units.Values)
      {
        if (name == pu.VisibleName)
          return pu;
      }
      return null;
    }

    public ProcUnit GetUnitByIncodeName(string name)
    {
      foreach (ProcUnit pu in Units.Values)
      {
        if (name == pu.Name)
          return pu;
      }
      return null;
    }

    /// <summary>
    /// Hit test with x in [Left, Left+Width) and y in (Top-12, Top+Height). Every unit is tested,
    /// including pipe and reserved units, and the first hit in enumeration order wins.
    /// </summary>
    public ProcUnit IsUnit(float x, float y)
    {
      foreach (ProcUnit pu in _units.Values)
      {
        if (x >= pu.Left && x < pu.Left + pu.Width &&
            y > pu.Top - 12 && y < pu.Top + pu.Height)
        {
          return pu;
        }
      }
      return null;
    }

    #region adding/deleting units and pipes

    /// <summary>
    /// Labels must be unique across units and pipes and must not equal a model name. The object
    /// with the given id is skipped, so keeping its own label is valid. A pipe and its pipe unit
    /// share an id, so both are skipped together.
    /// </summary>
    public AllowedNameResult AllowedLabel(string label, int id)
    {
      if (String.IsNullOrWhiteSpace(label))
        return AllowedNameResult.NoNameGiven;
      foreach (ProcUnit pu in Units.Values)
      {
        if (id == pu.Identifier) continue;
        if (label == pu.Label)
          return AllowedNameResult.ProcUnitName;
      }
      foreach (Pipe pi in Pipes.Values)
      {
        if (id == pi.Identifier) continue;
        if (label == pi.Label)
          return AllowedNameResult.PipeName;
      }
      if (ModelPalette.Instance().GetModel(label) != null)
        return AllowedNameResult.ModelName;
      return AllowedNameResult.Valid;
    }

    /// <summary>
    /// Tries the label as given, then appends 2, 3, … until AllowedLabel accepts it. For example,
    /// if "Tank" and "Tank2" are taken, the result is "Tank3".
    /// </summary>
    public string FirstAllowedLabel(string label, int id)
    {
      if (AllowedLabel(label, id) == AllowedNameResult.Valid)
        return label;
      String first = label;
      int n = 2;
      first = label + n;

      while (AllowedLabel(first, id) != AllowedNameResult.Valid)
      {
        ++n;
        first = label + n;
      }
      return first;
    }

    /// <summary>
    /// Checks run in order and the first failure is returned. An unchanged name gives SameAsPrev
    /// rather than Valid, which is why callers that need a full check blank the unit's name first.
    /// </summary>
    public AllowedNameResult AllowedName(string name, ProcUnit unit )
    {
      if (unit == null)
        return AllowedNameResult.NoNameGiven;
      if (string.IsNullOrEmpty(name))
        return AllowedNameResult.NoNameGiven;
      if (unit.Name == name)
        return AllowedNameResult.SameAsPrev;
      string nn = name;
      // After the character pattern, underscores may appear only singly and only inside the name.
      if (!Constants.ProcUnit.ValidCharsInPlantV4Name.IsMatch(nn))
        return AllowedNameResult.InvalidCharacter;

      if (nn.StartsWith("_") || nn.EndsWith("_"))
        return AllowedNameResult.StartsWithSpecial;
      if (nn.Contains("__"))
        return AllowedNameResult.InvalidCharacter;

      if (nn == "param")
        return AllowedNameResult.Keyword;
      if (ModelPalette.Instance().GetModel(nn) != null)
        return AllowedNameResult.ModelName;
      foreach (Pipe p in _pipes.Values)
      {
        if (p.Name == name)
          return AllowedNameResult.PipeName;
      }
      foreach (ProcUnit u in _units.Values)
      {
        if (name == u.Name)
          return AllowedNameResult.ProcUnitName;
      }
      return AllowedNameResult.Valid;
    }

    public void CancelAddingUnit(ProcUnit unit)
    {
      // Steps the component counter back by one so the number AddUnit just used is handed out
      // again. The component must already have an entry, or the indexer throws.
      _nextuid[unit.Shared.MultiPU.CompName]--;
    }

    /// <summary>
    /// With autochoose, the model-based chooser replaces the prototype. Otherwise the given
    /// prototype is checked against the model and kept. The clone then gets an identifier, a unique
    /// name and a unique label, and is added through an undo command inside a group that also
    /// raises UnitBeingAdded.
    /// </summary>
    public ProcUnit AddUnit(ProcUnit protoType, bool autochoose)
    {
      Dictionary<string, Attribute<string>> expandedHandling;
      if (autochoose)
        protoType = protoType.Shared.MultiPU.ModelBased.ChoosePrototype(this, out expandedHandling);
      else
        protoType.Shared.MultiPU.ModelBased.IsValidModelForUnit(this, protoType, out expandedHandling);

      ProcUnit pu = protoType.Clone(this);
      // Maps the prototype to its clone, as CreatePlantwideUnit also does for the reserved units.
      pu.SameUnit[protoType] = pu;
      // A clone with identifier -1 takes the next free identifier; any other identifier is kept.
      if (pu.Identifier == -1)
        pu.Identifier = NextPID;
      pu.ShowName = SumoSettings.WorkingTableSettings.ShowProcUnitNames && protoType.ShowName;
      pu.Parent = this;
      // Starts with a non-Valid result only so that the loop body runs at least once.
      AllowedNameResult result = AllowedNameResult.InvalidCharacter;
      String unitName = "";
      // Blanked so a name the clone inherited from the prototype cannot make AllowedName answer
      // SameAsPrev.
      pu.Name = "";
      while (result != AllowedNameResult.Valid)
      {
        int cc = 0;
        // For component "Tank", the first call finds no counter: cc is 1, the counter becomes 2
        // and the candidate is "Tank1". The next call uses 2 and stores 3. A counter stepped back
        // to 1 by CancelAddingUnit takes the else branch and restarts at 1. A taken candidate
        // loops with the next number.
        if (_nextuid.ContainsKey(pu.Shared.MultiPU.CompName) && _nextuid[pu.Shared.MultiPU.CompName] > 1)
        {
          cc = _nextuid[pu.Shared.MultiPU.CompName];
          _nextuid[pu.Shared.MultiPU.CompName]++;
        }
        else
        {
          cc = 1;
          _nextuid[pu.Shared.MultiPU.CompName] = 2;
        }
        unitName = HumanToAsciiConversion.Translate(pu.Shared.MultiPU.CompName + cc.ToString(), "_");
        // Underscores from the translation are removed, so the generated name never contains any.
        unitName = unitName.Replace("_", "");
        result = AllowedName(unitName, pu);
      }
      pu.Name = unitName;
      string prefix = pu.Shared.MultiPU.CompName.Trim();
      // The label comes from the component name translated through the language table, with the
      // raw name as default. It is then made unique, with the new unit's own identifier excluded.
      string label = _lang.TranslateEntryWithDefault(prefix, prefix);
      pu.Label = FirstAllowedLabel(label, pu.Identifier);
      // The add command and any commands run by UnitBeingAdded handlers are executed inside the
      // same group.
      _undomanager.BeginGroupCommandExecution(new GroupCommand());
      _undomanager.Execute(new AddUnitCommand(_project, this, pu));
      UnitBeingAdded.Invoke(this, new ProcUnitArgs(pu));
      _undomanager.FinishGroupCommandExecution();

      return pu;
    }

    /// <summary>
    /// Same checks as the unit overload in the same order, except that "param" is not rejected as a
    /// keyword.
    /// </summary>
    public AllowedNameResult AllowedName(string name, Pipe pipe)
    {
      if (pipe == null)
      {
        return AllowedNameResult.NoNameGiven;
      }
      if (string.IsNullOrEmpty(name))
      {
        return AllowedNameResult.NoNameGiven;
      }
      if (pipe.Name == name)
      {
        return AllowedNameResult.SameAsPrev;
      }
      string nn = name;
      if (!Constants.ProcUnit.ValidCharsInPlantV4Name.IsMatch(nn))
      {
        return AllowedNameResult.InvalidCharacter;
      }
      if (nn.StartsWith("_") || nn.EndsWith("_"))
      {
        return AllowedNameResult.StartsWithSpecial;
      }
      if (nn.Contains("__"))
      {
        return AllowedNameResult.InvalidCharacter;
      }
      if (ModelPalette.Instance().GetModel(nn) != null)
      {
        return AllowedNameResult.ModelName;
      }
      foreach (Pipe p in _pipes.Values)
      {
        if (p.Name == name)
        {
          return AllowedNameResult.PipeName;
        }
      }
      foreach (ProcUnit u in _units.Values)
      {
        if (name == u.Name)
        {
          return AllowedNameResult.ProcUnitName;
        }
      }
      return AllowedNameResult.Valid;
    }

    /// <summary>
    /// Inside one group, PipeBeingDeleted is raised first. If a unit shares the pipe's identifier,
    /// UnitBeingDeleted is raised and the commands its handlers put in the deletion args are
    /// executed. The disconnect command runs last.
    /// </summary>
    public void Disconnect(Pipe pipe)
    {
      _undomanager.BeginGroupCommandExecution(new GroupCommand());
      PipeBeingDeleted.Invoke(this, new PipeEventArgs(pipe));
      if (_units.ContainsKey(pipe.Identifier))
      {
        ProcUnitDeletionArgs a = new ProcUnitDeletionArgs(_units[pipe.Identifier]);
        UnitBeingDeleted.Invoke(this, a);
        foreach (ICommand cc in a.Commands)
        {
          UndoManager.Instance.Execute(cc);
        }
      }
      _undomanager.Execute(new PipeDisconnectCommand(_project, this, pipe));
      _undomanager.FinishGroupCommandExecution();
    }

    /// <summary>
    /// Needs one connector of input type and one of output type on the same phase, both without a
    /// pipe. If not, it returns null and changes nothing. If so, a pipe unit for the phase is
    /// auto-chosen, and a pipe with the same identifier is named, styled, labelled and connected,
    /// all in one group.
    /// </summary>
    public Pipe Connect(Connector A, Connector B, string name = null)
    {
      Connector inp;
      Connector outp;
      // With A input and B output, inp is A and outp is B. With A output and B input, they swap.
      // Two inputs or two outputs return null.
      if (A.CType == ConIO.Inp)
      {
        if (B.CType == ConIO.Inp)
        {
          return null;
        }
        inp = A;
        outp = B;
      }
      else
      {
        if (B.CType == ConIO.Outp && A.CType == ConIO.Outp)
        {
          return null;
        }
        inp = B;
        outp = A;
      }
      if (A.Phase != B.Phase)
      {
        return null;
      }
      if (inp.Pipes.Count > 0)
      {
        return null;
      }
      if (outp.Pipes.Count > 0)
      {
        return null;
      }

      _undomanager.BeginGroupCommandExecution(new GroupCommand());
      ProcUnit pipeUnit = this.UnitPalette.GetPipeUnit(A.Phase);
      ProcUnit pu = AddUnit(pipeUnit, true);
      pu.ShowName = false;
      Pipe p = new Pipe();
      p.ShowName = SumoSettings.WorkingTableSettings.ShowPipeNames;
      p.Input = inp;
      p.Output = outp;
      p.Identifier = pu.Identifier;
      p.Parent = this;
      // A generated name is used only when no name is passed and neither end belongs to an
      // EXTERNALPORTS unit. Pipes touching such a unit get no name here.
      if (name == null || string.IsNullOrEmpty(name))
      {
        if (A.Owner.Shared.Category != "EXTERNALPORTS" &&
          B.Owner.Shared.Category != "EXTERNALPORTS")
        {
          string wid = "";
          bool ok;
          // _nextwid advances past names already used by pipes. With "Pipe1" existing and the
          // counter at 1, the first try fails and "Pipe2" is taken. Only pipe names are compared
          // here.
          do
          {
            wid = "Pipe" + _nextwid++;
            ok = true;
            foreach (Pipe pip in Pipes.Values)
            {
              if (pip.Name == wid)
              {
                ok = false;
                break;
              }
            }
          } while (!ok);
          p.Name = wid;
        }
      }
      else
      {
        p.Name = name;
      }
      // Phase "L" gets a water liquid style. Other phases use a copy of their registered file
      // style, if one exists, and otherwise keep the pipe's default style.
      if (inp.Phase == "L")
      {
        p.PipeStyle = new LiquidPipeStyle("Water");
      }
      else if (FilePipeStyle.RegisteredStyles.ContainsKey(inp.Phase))
      {
        p.PipeStyle = FilePipeStyle.RegisteredStyles[inp.Phase].Clone(inp.Phase);
      }
      // The label is derived from the name, or from an empty name for unnamed pipes. It is shared
      // with the pipe unit, and AllowedLabel skips both because they have the same identifier.
      p.Label = FirstAllowedLabel(p.Name, p.Identifier);
      pu.Label = p.Label;
      _undomanager.Execute(new PipeConnectCommand(_project, this, p));
      _undomanager.FinishGroupCommandExecution();
      return p;
    }

    public void ChangePipeInput(Pipe pipe, Connector newcon)
    {
      // Only a connector of input type is accepted. Unlike ChangePipeOutput, its existing pipes
      // are not checked.
      if (newcon.CType != ConIO.Inp)
        return;
      _undomanager.Execute(new ChangePipeInputCommand(_project, pipe, newcon));
    }

    public void ChangePipeOutput(Pipe pipe, Connector newcon)
    {
      // The new output connector must be of output type and must have no pipe.
      if (newcon.CType != ConIO.Outp || newcon.Pipes.Count > 0)
        return;
      _undomanager.Execute(new ChangePipeOutputCommand(_project, pipe, newcon));
    }

    public void DisconnectAll(Connector c)
    {
      _undomanager.BeginGroupCommandExecution(new GroupCommand());
      // The loop ends only when each Disconnect removes the pipe from the connector's list. All
      // removals form one outer group.
      while (c.Pipes.Count > 0)
      {
        Disconnect(c.Pipes[0]);
      }
      _undomanager.FinishGroupCommandExecution();
    }

    #endregion adding/deleting units and pipes

    #region exporting

    void ExportParameter(FileBuilder fb, Parameter p, List<Scenario> scenarios)
    {
      ExportNamedParameter(fb, p.SumoName, p, scenarios);
    }
    /// <summary>
    /// Parameters at their default value are skipped. A line is the name, a tab and the value.
    /// Parameters available on the simulate tab add one tab-separated column per scenario, in the
    /// order of the scenarios list.
    /// </summary>
    void ExportNamedParameter(FileBuilder fb, string name, Parameter p, List<Scenario> scenarios)
    {
      if (p.IsDefault(false)) return;
      fb.Append(name + "\t" + p.Value);
      if (p.AvailableOnSimulateTab)
      {
        foreach (Scenario s in scenarios)
        {
          fb.Append("\t" + SumoConverter.ToString(s.VariableSetters[p].Value));
        }
      }
      fb.Append("\n");
    }

    /// <summary>
    /// Writes a [CONSTANT INPUT] section with a header, the global model parameters, the parameters
    /// of each active unit and the CoreSet pairs, then a [DYNAMIC INPUT] section listing enabled
    /// input tables. Any failure is logged and rethrown as IOException with the original as inner
    /// exception.
    /// </summary>
    public void ExportPlantParameters(string filename, string datapath)
    {
      try
      {
        using (FileBuilder fb = new FileBuilder(filename))
        {
          fb.Append("[CONSTANT INPUT]\n");
          // header
          var sc = GSE.Simulate.GetScenarios();
          var scs = new List<Scenario>(sc.Count);
          fb.Append("Full Symbol\tValue");
          foreach (var ss in sc)
          {
            // The "+" tab is left out of both the header and the scenario list, so header titles
            // and value columns stay aligned.
            if (ss.ITCPage_Text == "+") // hack for the '+' tab
              continue;
            scs.Add(GSE.Simulate.Scenarios[ss.ITCPage_Control]);
            fb.Append("\t" + ss.ITCPage_Text);
          }
          fb.Append("\n");

          // Parameters are refreshed by the unit expander before they are read, here and per unit
          // below.
          GSE.UnitExpander.UpdatePlantwideParameters(this);
          foreach (Parameter p in GlobalModel.Parameters.ParameterBySymbol.Values)
          {
            ExportParameter(fb, p, scs);
          }

          foreach (var upu in _units)
          {
            ProcUnit pu = upu.Value;
            if (!IsUnitActive(pu))
              continue;
            if (pu.Shared.MultiPU.CompName == "PipeFake")
              continue;
            GSE.UnitExpander.UpdateUnitParameters(this, pu);
            foreach (ParameterTable pt in pu.Parameters.Tables)
            {
              foreach (Parameter p in pt.Table.Values)
              {
                if (p.Disabled)
                  continue;
                ExportParameter(fb, p, scs);
              }
            }

            // A unit with custom parameters exports each enabled global parameter: its override if
            // one exists, otherwise the global value under a unit-scoped name, for example model
            // M, symbol k and NSDelimit giving "M..k". The non-default checks skip unchanged
            // values.
            if (pu.CustomParameters.Count > 0)
            {
              foreach (var skvp in GSE.WorkingTable.GlobalModel.Parameters.ParameterBySymbol)
              {
                if (skvp.Value.Disabled)
                  continue;
                if (pu.CustomParameters.ContainsKey(skvp.Value))
                {
                  ExportParameter(fb, pu.CustomParameters[skvp.Value], scs);
                }
                else
                {
                  if (skvp.Value.IsDefault(true))
                    continue;
                  ExportNamedParameter(fb, HumanToAsciiConversion.SumoName(pu, GlobalModel.Name+NSDelimit+skvp.Value.Symbol, true), skvp.Value, scs);
                }
              }
            }
          }

          foreach (var kvp in CoreSet)
          {
            fb.Append(kvp.Key + "\t" + kvp.Value + "\n");
          }

          // locations data
          fb.Append("[DYNAMIC INPUT]\n");
          foreach (var vpu in _units)
          {
            ProcUnit pu = vpu.Value;
            if (!IsUnitActive(pu))
              continue;
            if (pu.Shared.MultiPU.CompName == "PipeFake")
              continue;
            foreach (InputDataTable t in pu.InputData)
            {
              if (!t.Enabled)
                continue;
              // Each line holds the file name without directory, the interpolation, and the cycle
              // time in milliseconds or "N/A" when cycling is off.
              fb.Append(String.Format("{0}\t{1}\t{2}\n", Path.GetFileName(t.Filename), t.Interpolation, t.Cycle ? t.CycleTimeMs.ToString() : "N/A"));
            }
          }
          fb.Close();
        }
      }
      catch (Exception ex)
      {
        GSE.Logger.LogException(ex);
        throw new IOException(_lang.Translate("@ERROR_DRAWINGBOARD_IO_FILEWRITE", filename), ex);
      }
    }

    #endregion exporting

    #region saving

    /// <summary>
    /// Saves the network to file.
    /// </summary>
    public String SavePlantXML(string filename, string datapath, HashSet<string> files)
    {
      // The root element carries the plant name, version 4.3, gas phase, global model name (or
      // "(null)") and next identifier, followed by attributes, units, pipes and the global model.
      // Files recorded by the builder are added to the caller's set, and an MD5 of the
      // concatenated unit names is returned.
      SaveFile = filename;
      StringBuilder checkmd5 = new StringBuilder();
      FileBuilder fb;
      try
      {
        fb = new FileBuilder(filename);
      }
      catch (Exception)
      {
        // A failure to open the target becomes IOException with a translated message.
        throw new IOException(_lang.Translate("@ERROR_DRAWINGBOARD_IO_FILEWRITE", filename));
      }

      fb.Append("<plantdefinition");
      ProjectXmlHelper.AddXmlParam(fb, "name", PlantInstanceName);
      ProjectXmlHelper.AddXmlParam(fb, "version", "4.3");
      ProjectXmlHelper.AddXmlParam(fb, "gasphase", GasPhase);
      if (GlobalModel == null)
        ProjectXmlHelper.AddXmlParam(fb, "globalmodel", "(null)");
      else
        ProjectXmlHelper.AddXmlParam(fb, "globalmodel", GlobalModel.Name);
      // Saved so a reload continues numbering where this plant stopped. SanityIDCheck then
      // requires every stored identifier to be below it.
      ProjectXmlHelper.AddXmlParam(fb, "nextpid", _nextpid.ToString());
      fb.Append(">\n");

      ProjectXmlHelper.StartXmlTag("  ", fb, "attributes");
      fb.Append(">\n");
      foreach(var gsa in GlobalAttributes)
      {
        ProjectXmlHelper.StartXmlTag("    ", fb, "attribute");
        ProjectXmlHelper.AddXmlParam(fb, "key", gsa.Key);
        ProjectXmlHelper.AddXmlParam(fb, "value", gsa.Value.Value.ToString());
        fb.Append("/>\n");
      }
      ProjectXmlHelper.CloseXmlTag(fb, "attributes");

      foreach (ProcUnit pu in _units.Values)
      {
        pu.ObjectXML(fb, "  ", datapath);
        // The checksum covers only unit names, concatenated in dictionary enumeration order.
        checkmd5.Append(pu.Name);
      }

      foreach (Pipe pip in _pipes.Values)
      {
        pip.ObjectXML(fb, "  ");
      }
      if (GlobalModel != null)
      {
        GlobalModel.ObjectXML(fb, "  ");
      }
      fb.Append("</plantdefinition>\n");
      foreach (string file in fb.Files)
        files.Add(file);
      fb.Dispose();

      return DConv.MD5ofString(checkmd5.ToString());
    }

    #endregion saving

    #region loading


    /// <summary>
    /// Clears units, pipes, undo history and name counters, restarts both counters at 1, resets the
    /// model palette and the recorded load names, and then recreates the reserved units.
    /// </summary>
    public void NewDocument(BasicProject project)
    {
      _project = project;
      _units.Clear();
      _pipes.Clear();
      _undomanager.Clear();
      _nextuid.Clear();

      _nextwid = 1;
      _nextpid = 1;
      _undomanager.LastExecutedCommand = null;
      IncompatibleLoad = false;
      GasPhase = "default";
      ModelPalette.ResetAll();
      _wannabeunits.Clear();

      NewPlantwide();
    }

    /// <summary>
    /// Clones the palette entry for the given key and stores it under the given identifier. A
    /// missing key or an identifier already in use throws, and the error is rethrown with the key
    /// as message.
    /// </summary>
    private void CreatePlantwideUnit(String unit, int id, String name, String label)
    {
      try
      {
        ProcUnit u = UnitPalette.Instance().Units[unit].Clone(this);
        u.ShowName = false;
        u.Name = name;
        u.Label = label;
        u.Identifier = id;
        u.SameUnit[UnitPalette.Instance().Units[unit]] = u;

        _units.Add(u.Identifier, u);
      }
      catch (Exception ex)
      {
        GSE.Logger.LogException(ex);
        throw new Exception(unit, ex);
      }      
    }

    /// <summary>
    /// Nothing is created when the palette has no units. Otherwise the seven reserved units are
    /// created in order from -1 to -7, and a failure shows a message box, is logged and is
    /// rethrown.
    /// </summary>
    public void NewPlantwide()
    {
      if (UnitPalette.Instance().Units.Count > 0)
      {
        string cc = "";
        try
        {
          CreatePlantwideUnit("plantfactory", -1, "", "Plantwide");
          CreatePlantwideUnit("energy center",  -2, "EnergyCenter", "Energy center");
          CreatePlantwideUnit("cost center",     -3, "CostCenter", "Cost center");
          CreatePlantwideUnit("srticon",    -4, "", "SRT");
          CreatePlantwideUnit("flowdepicon", -5, "", "Flow dependence");
          CreatePlantwideUnit("cfp off", -6, "CFP", "Carbon Footprint");
          CreatePlantwideUnit("hrticon",  -7, "", "HRT");
        }
        catch (Exception ex)
        {
          SumoMessageBox.Show("Failed to load " + cc + ". The software will not start. Check the log for details.");
          GSE.Logger.LogException(ex);
          throw;
        }
      }
    }

    /// <summary>
    /// Pipe units are never shown. Energy-type units are hidden unless the "Energy" attribute is
    /// true.
    /// </summary>
    public bool IsUnitShown(ProcUnit pu)
    {
      if (UnitPalette.IsPipeUnit(pu))
        return false;
      if (GetGlobalAttributeValue("Energy") == false && pu.Shared.MultiPU.ProcUnitType == ProcUnitType.Energy)
        return false;
      return true;
    }
    /// <summary>
    /// Bounds shown units with non-negative identifiers, widened upward by the font height and
    /// rightward to the measured name width plus 5, and pipe endpoints whose two owners are shown.
    /// Then a margin of 10 is added. For example, one unit at Left 100, Top 50, Width 40, Height 30
    /// with font height 12 and name width 60 gives (90, 28, 85, 62).
    /// </summary>
    public RectangleF GetPlantBoundaries()
    {
      float left = float.PositiveInfinity;
      float top = float.PositiveInfinity;
      float right = float.NegativeInfinity;
      float bottom = float.NegativeInfinity;
      foreach (ProcUnit pu in Units.Values)
      {
        if (pu.Identifier >= 0 && IsUnitShown(pu))
        {
          if (pu.Left < left)
            left = pu.Left;
          if (pu.Top - Constants.DPI.DefaultFontHeight < top)
            top = pu.Top - Constants.DPI.DefaultFontHeight;
          if (pu.Left + pu.Width > right)
            right = pu.Left + pu.Width;
          if (pu.Top + pu.Height > bottom)
            bottom = pu.Top + pu.Height;
          Size sz = System.Windows.Forms.TextRenderer.MeasureText(pu.VisibleName, SumoGUITools.GUIUtility.DefaultFont);
          float rr = pu.Left + sz.Width + 5;
          if (rr > right)
            right = rr;
        }
      }
      foreach (Pipe pp in Pipes.Values)
      {
        if (IsUnitShown(pp.Input.Owner) && IsUnitShown(pp.Output.Owner))
        {
          if (pp.InputPoint.X < left)
            left = pp.InputPoint.X;
          if (pp.InputPoint.Y < top)
            top = pp.InputPoint.Y;
          if (pp.InputPoint.X > right)
            right = pp.InputPoint.X;
          if (pp.InputPoint.Y > bottom)
            bottom = pp.InputPoint.Y;
          if (pp.OutputPoint.X < left)
            left = pp.OutputPoint.X;
          if (pp.OutputPoint.Y < top)
            top = pp.OutputPoint.Y;
          if (pp.OutputPoint.X > right)
            right = pp.OutputPoint.X;
          if (pp.OutputPoint.Y > bottom)
            bottom = pp.OutputPoint.Y;
        }
      }
      // Left stays infinite only when nothing was counted, and then a fixed 20 by 20 box at the
      // origin is returned.
      if (Single.IsInfinity(left))
      {
        left = 0;
        right = 20;
        top = 0;
        bottom = 20;
      }
      else
      {
        left -= 10;
        right += 10;
        top -= 10;
        bottom += 10;
      }
      return new RectangleF(left, top, right - left, bottom - top);
    }

    public void AssignDefaultGlobalModel()
    {
      // The model named in the settings is tried first, then the model from the "Model selection"
      // option with the "Model " prefix removed. Last comes the model "none", together with a
      // broadcast error message.
      GlobalModel = ModelPalette.GetModel(GSE.Settings.GetDefaultModel());
      // retry
      if (GlobalModel == null) GlobalModel = ModelPalette.GetModel(GSE.SystemCode.ModelOptions.Tables["Model selection"].Selected.Value.Replace("Model ", ""));
      if (GlobalModel != null)
        ModelPalette.EnsureLoad(GlobalModel);
      else
      {
        GlobalModel = ModelPalette.GetModel("none");
        ModelPalette.EnsureLoad(GlobalModel);

        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization,
                                                          LanguageSupport.Instance().Translate("@ERROR_WORKINGTABLE_NODEFAULTMODEL", GSE.Settings.GetDefaultModel()),
                                          LanguageSupport.Instance().Translate("@ERROR_WORKINGTABLE_NODEFAULTMODEL_SUGGESTION"),
                                                                BasicErrorTypes.Error));
      }
    }

    /// <summary>
    /// Process-unit nodes that LoadPlantXML could not load in its first pass, which includes every
    /// reserved unit with a negative id. LoadDelayedData processes them.
    /// </summary>
    List<XmlNode> _delayedLoad = new List<XmlNode>();

    /// <summary>
    /// Loads the network from a file
    /// </summary>
    /// <param name="filename"></param>
    public void LoadPlantXML(String filename, String datapath)
    {
      // Relative paths resolve against datapath while loading, and the previous directory is
      // restored near the end. The document root must carry "nextpid". Any other "version" than
      // 4.3 marks the load incompatible and reports an error whose key depends on the version
      // found.
      _delayedLoad.Clear();
      String cwd = Directory.GetCurrentDirectory();
      Directory.SetCurrentDirectory(datapath);
      StreamReader fb = new StreamReader(filename);
      String xmlText = fb.ReadToEnd();
      XmlDocument xml = new XmlDocument();
      fb.Close();
      xml.LoadXml(xmlText);
      SaveFile = filename;
      if (xml.ChildNodes[0].Attributes["version"] == null || xml.ChildNodes[0].Attributes["version"].Value != "4.3")
      {
        string key = "@PROJECTISSUES_PLANTVERSION_DIFFERENT";
        if (xml.ChildNodes[0].Attributes["version"] != null && (xml.ChildNodes[0].Attributes["version"].Value == "3" || xml.ChildNodes[0].Attributes["version"].Value == "3.1"))
          key = "@PROJECTISSUES_PLANTVERSION_WEFTECBETA";
        else if (xml.ChildNodes[0].Attributes["version"] != null && xml.ChildNodes[0].Attributes["version"].Value == "4.2")
          key = "@PROJECTISSUES_PLANTVERSION_SUMO16";
        IncompatibleLoad = true;
        _project.ErrorManager.AddError(BasicErrorTypes.Main,
                    LanguageSupport.Instance().Translate(key),
                    LanguageSupport.Instance().Translate("@PROJECTISSUES_PLANTVERSION_DIFFERENT_SUGGESTION"), 0);
      }
      // The older root "ph" attribute is mapped onto the "pH" global attribute, true only for
      // "on".
      if (xml.ChildNodes[0].Attributes["ph"] != null) // legacy location of the attribute
      {
        GlobalAttributes["pH"] = new Attribute<bool>("pH", "pH", xml.ChildNodes[0].Attributes["ph"].Value == "on");
      }
      foreach(XmlNode n in xml.SelectNodes("/plantdefinition/attributes/attribute"))
      {
        string key = ProjectXmlHelper.ReadParamString(n, "key", "");
        // Only attribute keys already present in GlobalAttributes are read; unknown keys in the
        // file are dropped.
        if (!String.IsNullOrEmpty(key) && GlobalAttributes.ContainsKey(key))
          GlobalAttributes[key] = new Attribute<bool>(key, key, ProjectXmlHelper.ReadParamBool(n, "value", false));
      }
      if (xml.ChildNodes[0].Attributes["gasphase"] != null)
      {
        GasPhase = xml.ChildNodes[0].Attributes["gasphase"].Value;
      }
      // Step 0 means the model was not found and step 1 that it was found but failed to load. This
      // picks the error key. Either way the default global model is assigned.
      int step = 0;
      string globalname = ProjectXmlHelper.ReadParamString(xml.ChildNodes[0], "globalmodel", "");
      try
      {
        Models.Model found = ModelPalette.GetModel(globalname);
        if (found == null)
          throw new IOException("couldn't find model");
        GlobalModel = found;
        ++step;
        if (GlobalModel == null || (GlobalModel.EnsureLoaded() == false))
          throw new IOException("couldn't load model");
      }
      catch (Exception ex)
      {
        GSE.Logger.LogException(ex);
        _project.ErrorManager.AddError(BasicErrorTypes.Error, LanguageSupport.Instance().Translate(step == 0 ? "@PROJECTISSUES_MODELNOTFOUND" : "@PROJECTISSUES_MODELFAILURE", globalname), LanguageSupport.Instance().Translate("@PROJECTISSUES_MODELFAILURE_SUGGESTION"), 105);
        AssignDefaultGlobalModel();
      }
      int nextpid = Convert.ToInt32(xml.ChildNodes[0].Attributes["nextpid"].Value);
      // Set before units are loaded, but AddUnit and Connect consume identifiers during the load,
      // so it is set again from the file value at the end.
      _nextpid = nextpid;

      // load pw parameters
      foreach (XmlNode n in xml.SelectNodes("/plantdefinition/parametertable"))
      {
        GSE.UnitExpander.UpdatePlantwideParameters(this);
        Plantwide.Parameters.UpdateParametersFromXMLNode(n, Project.ErrorManager, "Plantwide Parameters");
      }
      foreach (XmlNode n in xml.SelectNodes("/plantdefinition/parameterset"))
      {
        if (ProjectXmlHelper.ReadParamString(n, "name", "") == Plantwide.Parameters.Name)
        {
          GSE.UnitExpander.UpdatePlantwideParameters(this);
          Plantwide.Parameters.UpdateParametersFromXMLNode(n, Project.ErrorManager, "Plantwide Parameters");
        }
      }

      foreach (XmlNode node in xml.SelectNodes("/plantdefinition/model"))
      {
        LoadModelFromNode(node);
      }

      foreach (XmlNode node in xml.SelectNodes("/plantdefinition/procunit"))
      {
        int dumm;
        // LoadPositive returns null for nodes with negative ids and for units that failed to load.
        // Both kinds are deferred, and LoadDelayedData ignores failed nodes with non-negative ids.
        ProcUnit u = LoadProcUnitXMLNode(node, LoadUnit.LoadPositive, out dumm);
        if (u == null)
          _delayedLoad.Add(node);
      }
      foreach (XmlNode node in xml.SelectNodes("/plantdefinition/pipe"))
      {
        this.LoadPipeFromNode(this.Units, node, true);
      }
      // Pipe units whose pipe did not load are collected first and removed after the scan, because
      // the dictionary cannot change while it is enumerated.
      List<int> pipeUnitsWithoutPipe = new List<int>();
      foreach (var kvp in _units)
      {
        if (this.UnitPalette.IsPipeUnit(kvp.Value))
          if (!_pipes.ContainsKey(kvp.Key))
            pipeUnitsWithoutPipe.Add(kvp.Key);
      }
      foreach (int i in pipeUnitsWithoutPipe)
      {
        _units.Remove(i);
      }

      List<ICommand> changeunitchoice = new List<ICommand>();
      foreach (ProcUnit pu in _units.Values)
      {
        // A unit invalid for the current model is queued for a change to the chooser's prototype
        // only when that prototype is a different component. Each queued change is reported as
        // information.
        if (!pu.IsValidForModel)
        {
          Dictionary<string, Attribute<string>> expandedHandling;
          ProcUnit prototype = pu.ModelBased.ChoosePrototype(this, out expandedHandling);
          if (prototype.Shared.CompName != pu.Shared.CompName)
          {
            changeunitchoice.Add(new ChangeProcessUnitCommand(_project, pu, prototype, true));
            Project.ErrorManager.AddError(BasicErrorTypes.Info, LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_OPTIONS_BETTERCHOICE", pu.VisibleName), LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_OPTIONS_BETTERCHOICE_SUGGESTION"), 5);
          }
        }
      }

      // plantwide dynamic input by file
      var plantwideInputTables = Plantwide.InputData.ToList();
      // Plantwide tables are re-read from their saved files. A table whose text fails to parse is
      // reported and dropped, and tables with dates are counted by the simulation.
      Plantwide.InputData.Clear();
      foreach (InputDataTable idt in plantwideInputTables)
      {
        using (StreamReader srr = new StreamReader(idt.SaveFilename))
        {
          String tableText = srr.ReadToEnd();
          if (idt.PastedData(tableText, true, Plantwide) == false)
          {
            Project.ErrorManager.AddError(BasicErrorTypes.Error, LanguageSupport.Instance().Translate("@PROJECTISSUE_DYNAMICDATALOADFAILURE", Plantwide.Name, LanguageSupport.Instance().Translate(idt.LastError)), LanguageSupport.Instance().Translate("@PROJECTISSUE_DYNAMICDATALOADFAILURE_SUGGESTION"), 5);
            continue;
          }
          Plantwide.InputData.Add(idt);
          if (idt.HasDate)
            GSE.Simulate.IncDynamicInputWithDate();
        }
      }      
      // plantwide dynamic input by value
      foreach (XmlNode node in xml.SelectNodes("/plantdefinition/inputdata"))
      {
        // Builds a plantwide table from each inputdata node. Both file paths are reduced to file
        // names inside the project data path. Any exception in this block is logged and the node
        // skipped.
        InputDataTable idt = new InputDataTable(Project);
        idt.Project = _project;
        try
        {
          idt.Name = node.Attributes["name"].Value;
          idt.Owner = null;
          idt.Interpolation = (InterpolationType)ProjectXmlHelper.ReadParamInt(node, "interpolation", 0);
          idt.Cycle = ProjectXmlHelper.ReadParamBool(node, "cycle", false);
          idt.CycleStartMs = ProjectXmlHelper.ReadParamLong(node, "cyclestartms", 0);
          idt.CycleTimeMs = ProjectXmlHelper.ReadParamLong(node, "cycletimems", 0);
          idt.Enabled = ProjectXmlHelper.ReadParamBool(node, "enabled", true);
          try
          {
            // reference relative to plant directory, so the load of dynamic data can fail
            idt.SaveFilename = Path.Combine(Project.ProjectDataPath, Path.GetFileName(ProjectXmlHelper.ReadParamString(node, "data", "")));
            idt.Filename = Path.Combine(Project.ProjectDataPath, Path.GetFileName(ProjectXmlHelper.ReadParamString(node, "filename", "")));
          }
          catch (ArgumentException ex)
          { GSE.Logger.LogException(ex); }
          String fn;
          using (StreamReader sr = new StreamReader(idt.SaveFilename)) fn = sr.ReadToEnd();
          if (idt.PastedData(fn, true, null) == false)
          {
            Project.ErrorManager.AddError(BasicErrorTypes.Error, LanguageSupport.Instance().Translate("@PROJECTISSUE_DYNAMICDATALOADFAILURE", "Plant", LanguageSupport.Instance().Translate(idt.LastError)), LanguageSupport.Instance().Translate("@PROJECTISSUE_DYNAMICDATALOADFAILURE_SUGGESTION"), 5);
            continue;
          }
          Plantwide.InputData.Add(idt);
          if (idt.HasDate)
            GSE.Simulate.IncDynamicInputWithDate();
        }
        catch (Exception ex)
        {
          GSE.Logger.LogException(ex);
        }
      }

      // The queued unit changes run through the undo manager, and the history is then cleared so
      // the loaded plant starts with nothing to undo.
      foreach (ICommand cc in changeunitchoice)
      {
        _undomanager.Execute(cc);
      }
      _undomanager.Clear();
      _undomanager.LastExecutedCommand = null;
      _nextpid = nextpid;
      Directory.SetCurrentDirectory(cwd);
      SanityIDCheck();
    }

    /// <summary>
    /// Throws IOException if the unit and pipe IDs are inconsistent
    /// </summary>
    public void SanityIDCheck()
    {
      // check preliminary condition
      foreach (var kvp in _units)
      {
        // Each unit must be stored under its own identifier below _nextpid, and a non-pipe unit
        // must not share its identifier with a pipe. For example, with _nextpid 12 a unit keyed 12
        // throws. Negative reserved identifiers always pass the upper bound.
        if (kvp.Key != kvp.Value.Identifier || kvp.Key >= _nextpid ||
            !this.UnitPalette.IsPipeUnit(kvp.Value) && GetPipeByID(kvp.Key) != null)
          throw new IOException("Plant file is damaged - ProcUnitID#" + kvp.Key + "~" + kvp.Value.Identifier + " maximum is " + _nextpid);
      }
      foreach (var kvp in _pipes)
      {
        // Each pipe must be stored under its own identifier below _nextpid, and the unit with that
        // identifier must be a pipe unit.
        if (kvp.Key != kvp.Value.Identifier || kvp.Key >= _nextpid ||
            UnitPalette.Instance().IsPipeUnit(GetUnitByID(kvp.Key)) == false)
          throw new IOException("Plant file is damaged - PipeID#" + kvp.Key + "~" + kvp.Value.Identifier + " maximum is " + _nextpid);
      }
    }

    /// <summary>
    /// Must follow LoadPlantXML, whose first pass fills the list. Each deferred node is applied to
    /// the existing reserved unit with its negative id, and the list is then emptied.
    /// </summary>
    public void LoadDelayedData()
    {
      foreach (XmlNode node in _delayedLoad)
      {
        int dumm;
        LoadProcUnitXMLNode(node, LoadUnit.LoadNegative, out dumm);
      }
      _delayedLoad.Clear();
    }

    /// <summary>
    /// Load process unit from node
    /// </summary>
    /// <param name="node"></param>
    /// <returns></returns>
    public ProcUnit LoadProcUnitXMLNode(XmlNode node, LoadUnit loadID, out int oldId)
    {
      // Reads class (lower-cased), id (default 0), name (default the class) and label, and records
      // the node in _wannabeunits before anything is validated. oldId stays -999 unless an id is
      // read. Any exception while finding or creating the unit is logged, reported and returns
      // null.
      ProcUnit pu = null;
      string name;
      string uname = ProjectXmlHelper.ReadParamString(node, "class", "").ToLowerInvariant();
      int idoverride = ProjectXmlHelper.ReadParamInt(node, "id", 0);
      name = ProjectXmlHelper.ReadParamString(node, "name", uname);
      string label = ProjectXmlHelper.ReadParamString(node, "label", "");
      bool autoc = ProjectXmlHelper.ReadParamBool(node, "autochosen", true);
      _wannabeunits[idoverride] = String.IsNullOrEmpty(label) ? name : label;
       
      oldId = -999;

      try
      {
        if (node == null || node.Name != "procunit")
          return null;
        if (idoverride >= 0 && loadID == LoadUnit.LoadNegative)
          return null;
        // Negative ids are never added, only resolved to existing reserved units. If the stored
        // class differs but is one of the unit's MultiPU variants, a change command is executed
        // directly, outside the undo manager, and the unit is looked up again.
        if (idoverride < 0)
        {
          if (loadID != LoadUnit.LoadNegative)
            return null;
          pu = Units[idoverride];
          if (pu.Shared.CompName.ToLowerInvariant() != uname)
          {
            foreach (ProcUnit inside in pu.Shared.MultiPU.ProcessUnits)
            {
              if (inside.Shared.CompName.ToLowerInvariant() == uname)
              {
                ChangeProcessUnitCommand cpu = new ChangeProcessUnitCommand(_project, pu, UnitPalette.Units[uname], autoc);
                cpu.Execute();
                pu = Units[idoverride];
                break;
              }
            }
          }
        }
        else if (this.UnitPalette.Units.ContainsKey(uname))
        {
          pu = AddUnit(UnitPalette.Units[uname], false);
        }
        else
        {
          // An unknown class goes to the plugin compatibility converter first and then to the
          // default prototype of a MultiPU with that name. If neither exists, the dictionary
          // lookup throws into the catch.
          pu = PluginList.PUConverter.CompatibilityUnit(this, uname, false);
          // degradation via multipu
          if (pu == null)
            pu = AddUnit(this.UnitPalette.MultiPUs[uname].DefaultPrototype, false);
        }

        if (loadID != LoadUnit.DontLoadId)
        {
          // AddUnit stored the unit under a fresh identifier, so it is moved to the id from the
          // file. An id already in use makes Add throw, and the unit is reported as missing.
          Units.Remove(pu.Identifier);
          pu.Identifier = Convert.ToInt32(node.Attributes["id"].Value);
          oldId = pu.Identifier;
          Units.Add(pu.Identifier, pu);
        }
        else
          oldId = Convert.ToInt32(node.Attributes["id"].Value);
      }
      catch (Exception ex)
      {
        GSE.Logger.LogError("EXCEPTION", "Exception during unit load: " + (idoverride <= 0 || !_wannabeunits.ContainsKey(idoverride) ? uname : (uname + " - " + _wannabeunits[idoverride])) );
        GSE.Logger.LogException(ex);
        _project.ErrorManager.AddError(BasicErrorTypes.Error,
                                       LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCUNITMISSING", idoverride <= 0 || !_wannabeunits.ContainsKey(idoverride) ? uname : (uname + " - " + _wannabeunits[idoverride])), 
                                       LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCUNITMISSING_SUGGESTION"), 100);
        return null;
      }

      // A partial failure while reading unit data only adds a warning; the unit is still returned.
      if (!pu.FromXML(node))
        _project.ErrorManager.AddError(BasicErrorTypes.Warning,
                                       LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCUNITPARAM", uname + " - " + pu.VisibleName),
                                       LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCUNITPARAM_SUGGESTION"), 5);

      // Names of non-reserved units are checked with the name blanked so the unit does not clash
      // with itself. An invalid name is replaced by the translated component name plus the first
      // free number, for example "Tank2" when "Tank1" is taken. An empty label is first filled
      // from the old name.
      if (loadID != LoadUnit.DontLoadId && pu.Identifier >= 0)
      {
        string oldName = pu.Name;
        name = pu.Name;
        pu.Name = "";
        if (AllowedName(name, pu) != AllowedNameResult.Valid)
        {
          if (String.IsNullOrWhiteSpace(pu.Label))
            pu.Label = FirstAllowedLabel(name, pu.Identifier);
          name = HumanToAsciiConversion.Translate(pu.Shared.MultiPU.CompName, "");
          int j = 1;
          while (AllowedName(name + j, pu) != AllowedNameResult.Valid)
          {
            ++j;
          }
          name += j;
          Project.ErrorManager.AddError(BasicErrorTypes.Warning,
            LanguageSupport.Instance().Translate("@PROJECTISSUES_INVALIDUNITNAME",
              oldName,
              name),
            LanguageSupport.Instance().Translate("@PROJECTISSUES_INVALIDUNITNAME_SUGGESTION"), 100);
        }
        pu.Name = name;
      }
      
      return pu;
    }

    /// <summary>
    /// Connects the output connector of "outputunit" to the input connector of "inputunit", with
    /// connector names mapped through the plugin converter. Any failure, including a refused
    /// connection, is logged and reported with the names from _wannabeunits, and the method returns
    /// null.
    /// </summary>
    public Pipe LoadPipeFromNode(Dictionary<Int32, ProcUnit> units, XmlNode node, bool loadID = false)
    {
      int inputid = -1;
      int outputid = -1;
      string inputConn = "";
      string outputConn = "";
      string name = "";
      try
      {
        if (node == null || node.Name != "pipe")
          return null;

        outputid = Convert.ToInt32(node.Attributes["outputunit"].Value);
        inputid = Convert.ToInt32(node.Attributes["inputunit"].Value);
        inputConn = node.Attributes["inputconn"].Value;
        inputConn = PluginList.PUConverter.CompatibilityPipe(units[inputid], inputConn);
        outputConn = node.Attributes["outputconn"].Value;
        outputConn = PluginList.PUConverter.CompatibilityPipe(units[outputid], outputConn);

        Connector op = units[outputid].GetConnector(outputConn);
        Connector ip = units[inputid].GetConnector(inputConn);

        if (node.Attributes["name"] != null && node.Attributes["name"].Value != null)
          name = node.Attributes["name"].Value.ToString();

        Pipe p = Connect(op, ip, name);

        // The pipe and its pipe unit are moved to the file id. If a unit already uses that id, the
        // new pipe unit is left out and the pipe is paired with the existing unit.
        if (loadID)
        {
          Pipes.Remove(p.Identifier);

          ProcUnit u = Units[p.Identifier];
          Units.Remove(p.Identifier);

          p.Identifier = Convert.ToInt32(node.Attributes["id"].Value);

          if (!Units.ContainsKey(p.Identifier))
          {
            u.Identifier = p.Identifier;
            Units.Add(u.Identifier, u);
          }

          Pipes.Add(p.Identifier, p);
        }

        p.FromXML(node);
        // A pipe still on a placeholder "PipeFake" unit gets the real pipe unit for its phase when
        // the palette has one. The new unit is stored under the pipe's identifier in place of the
        // old one.
        if (Units[p.Identifier].Shared.MultiPU.CompName == "PipeFake")
        {
          var realpipe = UnitPalette.Instance().GetPipeUnit(p.Input.Phase);
          if (realpipe.Shared.MultiPU.CompName != "PipeFake")
          {
            ProcUnit newu = AddUnit(realpipe, true);
            newu.ShowName = false;
            Units.Remove(newu.Identifier);
            newu.Identifier = p.Identifier;
            Units[newu.Identifier] = newu;
          }
        }

        string oldName = p.Name;
        name = p.Name;
        p.Name = "";
        // The same repair as for units: a name is checked with the pipe's name blanked, and an
        // invalid name becomes "Pipe" plus the first free number, with a warning naming both.
        if (AllowedName(name, p) != AllowedNameResult.Valid)
        {
          if (String.IsNullOrWhiteSpace(p.Label))
            p.Label = FirstAllowedLabel(name, p.Identifier);
          name = "Pipe";
          int j = 1;
          while (AllowedName(name + j, p) != AllowedNameResult.Valid)
          {
            ++j;
          }
          name += j;
          Project.ErrorManager.AddError(BasicErrorTypes.Warning,
            LanguageSupport.Instance().Translate("@PROJECTISSUES_INVALIDPIPENAME",
              oldName,
              name),
            LanguageSupport.Instance().Translate("@PROJECTISSUES_INVALIDPIPENAME_SUGGESTION"), 90);
        }
        p.Name = name;

        return p;
      }
      catch (Exception ex)
      {
        GSE.Logger.LogException(ex);
        string inputUnitName = _wannabeunits.ContainsKey(inputid) ? _wannabeunits[inputid] : "Unknown unit";
        string outputUnitName = _wannabeunits.ContainsKey(outputid) ? _wannabeunits[outputid] : "Unknown unit";
        _project.ErrorManager.AddError(BasicErrorTypes.Error,
        LanguageSupport.Instance().Translate("@PROJECTISSUES_PIPECONNECTION",

          inputUnitName,
          inputConn,
          outputUnitName,
          outputConn),
        LanguageSupport.Instance().Translate("@PROJECTISSUES_PIPECONNECTION_SUGGESTION"), 90);
        return null;
      }
    }

    /// <summary>
    /// A model that is missing or fails to load is reported as an error and null is returned. A
    /// stored md5check that differs from the model's only marks the load incompatible and adds
    /// information. A failure while reading parameters is reported as a warning, and the model is
    /// still returned.
    /// </summary>
    public Models.Model LoadModelFromNode(XmlNode node)
    {
      string errorKey = "@PROJECTISSUES_MODELNOTFOUND";
      BasicErrorTypes err = BasicErrorTypes.Error;
      string suggestionKey = "@PROJECTISSUES_MODELFAILURE_SUGGESTION";
      string name = ProjectXmlHelper.ReadParamString(node, "name", "");
      Models.Model m = null;
      try
      {
        m = ModelPalette.GetModel(name);
        if (m == null) throw new IOException("couldn't find model");
        if (ProjectXmlHelper.ReadParamString(node, "md5check", "") != m.MD5Check)
        {
          IncompatibleLoad = true;
          _project.ErrorManager.AddError(BasicErrorTypes.Info, LanguageSupport.Instance().Translate("@PROJECTISSUES_MODEL_CHANGED", name), LanguageSupport.Instance().Translate("@PROJECTISSUES_MODEL_CHANGED_SUGGESTION"), 105);
        }
        
        // From here on a failure means the model was found, so the error key changes from not
        // found to failed.
        errorKey = "@PROJECTISSUES_MODELFAILURE";
        if (!ModelPalette.Instance().EnsureLoad(m)) throw new IOException("couldn't load model");
      }
      catch (Exception ex)
      {
        GSE.Logger.LogException(ex);
        _project.ErrorManager.AddError(err, LanguageSupport.Instance().Translate(errorKey, name), LanguageSupport.Instance().Translate(suggestionKey), 105);
        return null;
      }
      try
      {
        err = BasicErrorTypes.Warning;
        suggestionKey = "@PROJECTISSUES_MODELPARAM_SUGGESTION";
        errorKey = "@PROJECTISSUES_MODELPARAM";
        m.FromXML(node, _project.ErrorManager);
        return m;
      }
      catch (Exception ex)
      {
        GSE.Logger.LogException(ex);
        _project.ErrorManager.AddError(err, LanguageSupport.Instance().Translate(errorKey, name), LanguageSupport.Instance().Translate(suggestionKey), 105);
        return m;
      }
    }

    #endregion loading

    #region simulation

    public void RefreshDynamicInputs()
    {
      // Pushes every input table of every unit, reserved and pipe units included, to the engine.
      foreach (ProcUnit pu in _units.Values)
        foreach (InputDataTable idt in pu.InputData)
          idt.UpdateEngine(GSE.Project, GSE.Engine, true);
    }

    private static string[] _delimit = new[] { ".." };

    public List<string> GetInputCommandsForCore(SumoCore core, SCSType scstype, bool reinitTSVs)
    {
      List<string> bg = new List<string>();
      // One script per start type. For example, SCSType.ColdStart writes "script_ColdStart.scs"
      // into the project data path. The single returned command executes that file.
      string scriptName = String.Format("script_{0}.scs", scstype);
      WriteScriptForCore(Project.ProjectDataPath, scriptName, core, scstype, reinitTSVs);
      bg.Add("execute \"" + Project.ProjectDataPath + Path.DirectorySeparatorChar + scriptName + "\"");
      return bg;
    }
    

    /// <summary>
    /// Records the engine name and clears the last sent value. If the core knows the variable, the
    /// parameter is bound to it, the display name is also set on the variant with "__param__"
    /// replaced by "__", and the parameter's command is appended. For example,
    /// "Sumo__Plant__param__k" also labels "Sumo__Plant__k".
    /// </summary>
    private void InitParameter(IStringBuilder sb, SumoCore core, Parameter p, string fullname, bool forcevalue, bool canbemissing)
    {
      p.SumoName = fullname;
      p.LastSentValue = String.Empty;
      if (core.Variables.ContainsKey(fullname))
      {
        core.Variables[fullname].Parameter = p;
        core.Variables[fullname].FormattedName = p.Name;
        string s = fullname.Replace("__param__", "__");
        if (core.Variables.ContainsKey(s))
        {
          core.Variables[s].FormattedName = p.Name;
        }
        sb.Append(p.GetCoreCommand(forcevalue));
        GSE.Logger.LogDebug("CORE_COMMUNICATION", "INITPARAM Parameter initialized: " + fullname);
      }
      else
      {
        // A missing variable raises a warning only for non-constant parameters that are not
        // allowed to be missing. Missing constants are only logged.
        if (!p.Rule.Constant && !canbemissing)
        {
          TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.CoreMessages, LanguageSupport.Instance().Translate("@WARNING_GUICORE_VARIABLEMISSING", fullname), LanguageSupport.Instance().Translate("@WARNING_GUICORE_VARIABLEMISSING_SUGGESTION"), BasicErrorTypes.Warning));
          GSE.Logger.LogDebug("CORE_COMMUNICATION", "INITPARAM Parameter missing: " + fullname);
        }
        else if (p.Rule.Constant)
        {
          GSE.Logger.LogDebug("CORE_COMMUNICATION", "INITPARAM Constant missing: " + fullname);
        }
      }
    }

    public bool IsUnitActive(ProcUnit pu)
    {
      // With "Energy" not true, pipe units, the energy center and energy-type units are inactive.
      // "PipeFake" units are inactive in every case.
      if (GetGlobalAttributeValue("Energy") == false)
      {
        if (UnitPalette.Instance().IsPipeUnit(pu))
          return false;
        if (pu == EnergyCenter)
          return false;
        if (pu.Shared.MultiPU.ProcUnitType == ProcUnitType.Energy)
          return false;
      }

      if (pu.Shared.MultiPU.CompName == "PipeFake")
        return false;
      return true;
    }

    public void WriteScriptForCore(string dir, string scriptname, SumoCore core, SCSType scstype, bool reinitTSVs)
    {
      // Separators are normalised to forward slashes and a trailing slash is added, so "C:\data"
      // becomes "C:/data/".
      dir = dir.Replace("\\", "/");
      if (!dir.EndsWith("/"))
        dir += "/";

      GSE.Logger.LogDebug("PROJECT", "Create script at " + dir + scriptname);
      using (var fb = new FileBuilder(dir + scriptname))
      {
        fb.Append("path \"" + dir + "\";\n");

        // Only a cold start sets dynamic mode and initialises the plantwide, SRT, HRT and
        // flow-dependence parameters, all under "Sumo__Plant__param__" plus the translated symbol.
        // The global model parameters follow, each prefixed with the model name.
        if (scstype == SCSType.ColdStart)
        {
          fb.Append("mode dynamic;\n");
          fb.Append("#plantwide parameters\n");
          GSE.UnitExpander.UpdatePlantwideParameters(this);
          foreach (Parameter p in Plantwide.Parameters.ParameterBySymbol.Values)
          {
            InitParameter(fb, core, p, "Sumo__Plant__param__" + HumanToAsciiConversion.Translate(p.Symbol, "_"), false, false);
          }
          foreach (Parameter p in SRTUnit.Parameters.ParameterBySymbol.Values)
          {
            InitParameter(fb, core, p, "Sumo__Plant__param__" + HumanToAsciiConversion.Translate(p.Symbol, "_"), false, false);
          }
          foreach (Parameter p in HRTUnit.Parameters.ParameterBySymbol.Values)
          {
            InitParameter(fb, core, p, "Sumo__Plant__param__" + HumanToAsciiConversion.Translate(p.Symbol, "_"), false, false);
          }
          foreach (Parameter p in FlowDepUnit.Parameters.ParameterBySymbol.Values)
          {
            InitParameter(fb, core, p, "Sumo__Plant__param__" + HumanToAsciiConversion.Translate(p.Symbol, "_"), false, false);
          }

          fb.Append("#global model\n");
          foreach (Parameter p in GlobalModel.Parameters.ParameterBySymbol.Values)
          {
            InitParameter(fb, core, p, "Sumo__Plant__param__" + HumanToAsciiConversion.Translate(GlobalModel.Name + "__" + p.Symbol, "_"), false, false);
            // check for global model overrides of custommodel parameters ie those that aren't reinitialized earlier (this case)
            foreach (var pu in Units.Values)
            {
              // Every unit with custom parameters but no override for this global parameter gets a
              // clone under a unit-scoped name. It is marked as allowed to be missing, so absent
              // core variables raise no warning.
              if (pu.CustomParameters.Count > 0)
              {
                if (!pu.CustomParameters.ContainsKey(p))
                {
                  Parameter newp = p.Clone(pu);
                  InitParameter(fb, core, newp, HumanToAsciiConversion.Translate(String.Format("Sumo__Plant__{0}__param__{1}__{2}", pu.GetFullName(), GlobalModel.Name, p.Symbol), "_"), false, true);
                }
              }
            }
          }
        }

        foreach (var upu in _units)
        {
          ProcUnit pu = upu.Value;
          if (!IsUnitActive(pu))
            continue;
          if (pu.Shared.MultiPU.CompName == "PipeFake")
            continue;
          GSE.UnitExpander.UpdateUnitParameters(this, pu);
          // Each active unit's block starts with a comment holding its dictionary key and full
          // name, followed by one block per parameter table.
          fb.Append("# id#" + upu.Key + ": " + pu.GetFullName() + "\n");
          foreach (ParameterTable pt in pu.Parameters.Tables)
          {
            fb.Append("# parameters " + pt.Name + "\n");
            foreach (Parameter p in pt.Table.Values)
            {
              // disabled pu's can never send data
              string fn = HumanToAsciiConversion.SumoName(pu, p.Symbol, true);
              // Disabled parameters are skipped before any engine name is assigned.
              if (p.Disabled)
                continue;
              // Parameters whose name ends in "_0" are sent on every start, with their value
              // forced on a cold start; all others only on a cold start. Either way the parameter
              // gets its engine name, which later edits and scenarios are sent under.
              if (fn.EndsWith("_0"))
                InitParameter(fb, core, p, fn, scstype == SCSType.ColdStart, false);
              else if (scstype == SCSType.ColdStart)
                InitParameter(fb, core, p, fn, false, false);
              else
                p.SumoName = fn;
            }
          }

          // locals set a new value
          if (scstype == SCSType.ColdStart)
          {
            // Local overrides are sent only on a cold start and only for symbols the global model
            // still defines, under the same unit-scoped name the clones above use.
            if (pu.CustomParameters.Count > 0)
            {
              fb.Append("#local model parameters\n");
              foreach (var wkvp in pu.CustomParameters)
              {
                if (GlobalModel.Parameters.ParameterBySymbol.ContainsKey(wkvp.Key.Symbol))
                {
                  InitParameter(fb, core, wkvp.Value, HumanToAsciiConversion.Translate(String.Format("Sumo__Plant__{0}__param__{1}__{2}", pu.GetFullName(), GlobalModel.Name, wkvp.Key.Symbol), "_"), false, false);
                }
              }
            }
          }
        }

        if (scstype == SCSType.ColdStart)
        {
          // model options

          fb.Append("#model options\n");
          // Each CoreSet pair is written as a statement such as "set key value;", on a cold start
          // only.
          foreach (var kvp in CoreSet)
          {
            fb.Append("set ");
            fb.Append(kvp.Key);
            fb.Append(" ");
            fb.Append(kvp.Value);
            fb.Append(";\n");
          }
        }

        fb.Append("#plantwide\n");
        // Plantwide equation commands from every equation page are appended for every start type.
        foreach (var ges in GSE.PlantWide.GetEquationPages())
        {
          SchemeStore.GetScheme(ges.Chart.Scheme).GetCoreCommands(ges.Chart, fb);
        }

        // The complete script text is logged at debug level before the file is closed.
        GSE.Logger.LogDebug("PROJECT", "Script:\n" + fb.ToString());
        fb.Close();
      }
    }

    #endregion
  }
}
