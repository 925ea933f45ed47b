using System;
using System.Collections.Generic;
using SumoGUITools.Support;
using AlriBex.Support;
using System.Drawing;

using Sumo.Support.DataManipulation.BinaryLogic;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;

namespace Sumo.Logic.Plants
{
    ///<summary>
    ///Holds all information of a conditional image for a ProcUnit.
    ///<summary>
    internal class PUImageEntry
    {
        #region [Nice&Close]Properties
        public String Symbol { get; set; }
        public String Name { get; set; }
        // For the GUI 
        public Image Image { get; set; }
        // For the filewriter
        public String ImageFile { get; set; }
        // Condition to check
        public ILogicMethod Condition { get; set; }
        #endregion

        ///<summary>
        ///Creates a new PUImageEntry.
        ///<paramref name="symbol">Symbol of the condition.</paramref>
        ///<paramref name="image">Path to the Image.</paramref>
        ///<paramref name="condition">Condition.</paramref>
        ///<summary>
        public PUImageEntry(String symbol, String name, String image, ILogicMethod condition)
        {
            Symbol = symbol;
            ImageFile = image;
            // A missing or unreadable image file leaves Image null but keeps ImageFile, so the
            // file writer still gets the path.
            if (String.IsNullOrEmpty(image) || !SumoFileHandler.Exists(image))
            {
                Image = null;
            }
            else
            {
                try
                {
                    Image = SumoGUIFileHandler.ImageFromFile(image);
                }
                catch (Exception ex)
                {
                    GSE.Logger.LogException(ex);
                    Image = null;
                }
            }
            Name = name;
            Condition = condition;
        }
    }

    ///<summary>
    ///Convert a String to a BinaryOperator.
    ///<summary>
  internal static class BinaryOperatorExpander
  {
    /// <summary>
    /// Accepts several spellings per operator: "=" and "==" both mean Equal, and "!=", "&lt;&gt;"
    /// and "/=" mean NotEqual. Anything else, including null, throws ArgumentException. Matching is
    /// exact, so surrounding spaces fail.
    /// </summary>
    public static BinaryOperator FromString(String str)
    {
      switch (str)
      {
        case "<":
          return BinaryOperator.Less;
        case "<=":
          return BinaryOperator.LessOrEqual;
        case "==":
        case "=":
          return BinaryOperator.Equal;
        case ">":
          return BinaryOperator.Greater;
        case ">=":
          return BinaryOperator.GreaterOrEqual;
        case "!=":
        case "<>":
        case "/=":
          return BinaryOperator.NotEqual;
        default:
          throw new ArgumentException("'" + str + "' is not a valid binary operator");
      }
    }
  }

    ///<summary>
    ///<code>PUImageEntryCondition</code> checks the value of to parameters of a given ProcUnit object. It checks both the parameter list and the
    /// attribute list or the parameter and the Engine (if one is loaded).
    ///<summary>
    internal class PUImageEntryCondition : ILogicMethod
    {
        /// <summary>
        /// Operands are symbols looked up on the unit. If no lookup matches, the text is parsed as
        /// a number, so "5" works as a constant.
        /// </summary>
        String _a;
        String _b;
        BinaryOperator _op;

        ///<summary>
        ///Creates a new PUImageEntryCondition.
        ///<paramref name="a">Left operator for the BinaryOperator.</paramref>
        ///<paramref name="op">Binary operator.</paramref>
        ///<paramref name="b">Right operator for the BinaryOperator.</paramref>
        ///<summary>
        public PUImageEntryCondition(String a, BinaryOperator op, String b)
        {
            _a = a;
            _b = b;
            _op = op;
        }


        ///<summary>Determines the value of a variable in the Engine.<summary>
        ///<paramref name="pu" />ProcUnit to check.
        ///<paramref name="sumosymbol" />SUMO Symbol without the prefix.
    private double GetValueFromEngine(ProcUnit pu, String sumosymbol)
    {
      // The engine is consulted only for units with a parent. Units without one, and symbols the
      // engine lacks, fall back to the attribute and then to number parsing.
      if ((pu.Parent != null))
      {
          String fullnameofvariable = HumanToAsciiConversion.SumoName(pu, sumosymbol, false);
          if (GSE.Engine.Core.Variables.ContainsKey(fullnameofvariable))
          {
            return GSE.Engine.GetCurrentValue(GSE.Engine.Core.Variables[fullnameofvariable].FullName);
          }
      }
      // A present attribute counts as 1 and an absent one as 0, so "Heating" != "0" is true when
      // that attribute is on.
      switch (pu.Attributes.GetAttributeValue(sumosymbol))
      {
        case AttributePresent.True:
          return 1;
        case AttributePresent.False:
          return 0;
        default:
          return SumoConverter.ToDouble(sumosymbol);
      }
    }

    ///<summary>
    ///<code>GetValueFromParameters</code> checks the value of a symbol in the parameters of a given ProcUnit.
    ///<summary>
    private double GetValueFromParameters(ProcUnit pu, String symbol)
    {
      // A parameter takes precedence over an attribute with the same symbol.
      if (pu.Parameters.ParameterBySymbol.ContainsKey(symbol))
      {
        return SumoConverter.ToDouble(pu.Parameters.ParameterBySymbol[symbol].Value);
      }
      switch (pu.Attributes.GetAttributeValue(symbol))
      {
        case AttributePresent.True:
          return 1;
        case AttributePresent.False:
          return 0;
        default:
          return SumoConverter.ToDouble(symbol);
      }
    }

    ///<summary>
    ///<code>GetValue</code> returns the status of the condition.
    ///<paramref name="parameter">ProcUnit to check.</paramref>
    ///<summary>
    public bool GetValue(object parameter)
    {
      ProcUnit pu = (ProcUnit)parameter;
      // Both sides always use the same source, chosen by whether a model is loaded.
      double valueleft = GSE.Engine.IsModelLoaded ? GetValueFromEngine(pu, _a) : GetValueFromParameters(pu, _a);
      double valueright = GSE.Engine.IsModelLoaded ? GetValueFromEngine(pu, _b) : GetValueFromParameters(pu, _b);
      switch (_op)
      {
        case BinaryOperator.Less:
          return valueleft < valueright;
        case BinaryOperator.LessOrEqual:
          return valueleft <= valueright;
        case BinaryOperator.Equal:
          // This compares the doubles exactly.
          return valueleft == valueright;
        case BinaryOperator.Greater:
          return valueleft > valueright;
        case BinaryOperator.GreaterOrEqual:
          return valueleft >= valueright;
        case BinaryOperator.NotEqual:
          return valueleft != valueright;
        default:
          // Should never happen
          throw new Exception("PUImageEntryCondition misses an operator:" + _op.ToString());
      }
    }
  }

    ///<summary>
    ///<code>PUImageEntryCondition</code> checks the load status of the model. 
    ///<summary>
  internal class PUImageEntryConditionLoadedState : ILogicMethod
  {
    bool _loaded;

    ///<summary>
    ///Creates a new PUImageEntryConditionLoadedState object.
    ///<paramref name="loaded">Load state to be true for the condition to be true.</paramref>
    ///<summary>
    public PUImageEntryConditionLoadedState(bool loaded)
    {
      _loaded = loaded;
    }

    ///<summary>
    ///Checks the load state of the model.
    ///<paramref name="parameter">Only here for type reasons. Can be null.</paramref>
    ///<summary>
    public bool GetValue(object parameter = null)
    {
      return GSE.Engine.IsModelLoaded == _loaded;
    }
  }

    ///<summary>
    ///<code>PUImageEntryConditionRunningMode</code> checks the run mode of the model.
    ///<summary>
  internal class PUImageEntryConditionRunningMode : ILogicMethod
  {
    string _mode;

    ///<summary>
    ///Creates a new PUImageEntryConditionRunningMode object.
    ///<paramref name="mode">Run mode to check.</paramref>
    ///<summary>
    public PUImageEntryConditionRunningMode(string mode)
    {
      _mode = mode;
    }

    ///<summary>
    ///Checks the run mode of the model.
    ///<paramref name="parameter">Only here for type reasons. Can be null.</paramref>
    ///<summary>
    public bool GetValue(object parameter = null)
    {
      // True only while running; a matching mode on a stopped engine gives false.
      return GSE.Engine.IsRunning && GSE.Engine.RunningMode == _mode;
    }
  }

    ///<summary>
    ///<code>PUImageEntryConditionParameterCheck</code> checks if a given ProcUnit has a given Parameter in its <seealso cref="ParameterCollection">ParameterCollection</seealso>.
    ///<summary>
  internal class PUImageEntryConditionParameterCheck : ILogicMethod
  {
    string _symbol;

    ///<summary>
    ///Creates a new PUImageEntryConditionParameterCheck object.
    ///<paramref name="symbol">Which parameter to check for.</paramref>
    ///<summary>
    public PUImageEntryConditionParameterCheck(string symbol)
    {
      _symbol = symbol;
    }

    ///<summary>
    ///Checks if a given ProcUnit has a given Parameter in its <seealso cref="ParameterCollection">ParameterCollection</seealso>.
    ///<paramref name="parameter">The ProcUnit to check.</paramref>
    ///<summary>
    public bool GetValue(object parameter)
    {
      return ((ProcUnit)parameter).Parameters.ParameterBySymbol.ContainsKey(_symbol);
    }
  }

    ///<summary>
    ///<code>PUImageEntryConditionVariableCheck</code> checks if a given ProcUnit has a given parameter or a variable with a given symbol.
    ///<summary>
  internal class PUImageEntryConditionVariableCheck : ILogicMethod
  {
    string _symbol;

    ///<summary>
    ///Creates a new PUImageEntryConditionVariableCheck object.
    ///<paramref name="symbol">Which parameter to check for.</paramref>
    ///<summary>
    public PUImageEntryConditionVariableCheck(string symbol)
    {
      _symbol = symbol;
    }

    ///<summary>
    ///Checks if a given ProcUnit has a given Parameter in its parameter list. Checks the Engine's variable list if a model is loaded.
    ///<paramref name="parameter">The ProcUnit to check.</paramref>
    ///<summary>
    public bool GetValue(object parameter)
    {
      ProcUnit pu = (ProcUnit)parameter;
      // Parameters are checked first, and engine variables only when a model is loaded.
      if (pu.Parameters.ParameterBySymbol.ContainsKey(_symbol))
        return true;
      if (GSE.Engine.IsModelLoaded)
      {
        String fullnameofvariable = HumanToAsciiConversion.SumoName(pu, _symbol, false);
        return GSE.Engine.Core.Variables.ContainsKey(fullnameofvariable);
      }
      return false;
    }
  }

    ///<summary>
    ///Represents a unit tool. Gets used by the <seealso cref="SubTab">ribbon GUI elements</seealso> and <seealso cref="UnitToolControl">ProcUnitBar tools</seealso>.
    ///<summary>
  internal class PUTool
  {
    #region [Nice&Close]Properties
    public string Symbol { get; set; }
    public string Name { get; set; }
    public string FileName { get; set; }
    #endregion

    ///<summary>
    ///Creates a new PUTool and splits the rule. Non-Rules are treated as ("No Feature X","False")
    ///<paramref name="symbol">Name of the function call.</paramref>
    ///<paramref name="name">Name to show in the GUI.</paramref>
    ///<paramref name="filename">Tool file.</paramref>
    ///<paramref name="rule">Special show rule.</paramref>
    ///<summary>
    public PUTool(string symbol, string name, string filename, string rule)
    {
      Symbol = symbol;
      Name = name;
      FileName = filename;
      // The rule is a semicolon list: "Non-X" requires attribute X absent, and "X" requires it
      // present. "Heating; Non-Cooling" gives Heating=true and Cooling=false. A blank rule adds no
      // requirement.
      if (!String.IsNullOrWhiteSpace(rule))
      {
        foreach (string s in rule.Split(';'))
        {
          string featurename = s.Trim();
          if (featurename.StartsWith("Non-"))
            AttributeRequirements[featurename.Substring(4)] = false;
          else
            AttributeRequirements[featurename] = true;
        }
      }
    }

    #region [Nice&Close]Properties


    /// <summary>
    /// As a field initializer this runs before the constructor body, so the constructor can fill
    /// it.
    /// </summary>
    public Dictionary<String, bool> AttributeRequirements = new Dictionary<String, bool>();
    #endregion

    ///<summary>
    ///Initializes this tool, i.e. searches the active process code folders for the location of the tool.
    ///</summary>
    public bool Init()
    {
      (ProcessCodeInfo pci, string p) = GetPath(false);

      // Searches without language preference and is true if the tool file exists in any active
      // process code folder.
      return ((pci != null) || (p != null));
    }

    /// <summary>
    /// Searches the active process code folders in settings order and returns the first hit. With
    /// lspec, each folder's Tools/&lt;culture&gt; subfolder is tried before its plain Tools folder.
    /// Returns (null, null) when nothing is found.
    /// </summary>
    public (ProcessCodeInfo pci, string path) GetPath(bool lspec)
    {
      string lang = LanguageSupport.Instance().Translate("@CULTUREINFO");
      foreach (ProcessCodeInfo pci in GSE.Settings.ProcessCodes)
      {
        if (pci.Active)
        {
          if (lspec)
          {
            // Local Support, prefer it
            String pname1 = System.IO.Path.Combine(pci.Path, "Tools", lang, FileName);
            if (SumoFileHandler.Exists(pname1))
            {
              return (pci, pname1);
            }
          }
          String pname2 = System.IO.Path.Combine(pci.Path, "Tools", FileName);
          if (SumoFileHandler.Exists(pname2))
          {
            return (pci, pname2);
          }
        }
      }
      return (null, null);
    }

    ///<summary>
    ///Checks if this tool is present for a given ProcUnit.
    ///<paramref name="pu">ProcUnit to check.</paramref>
    ///<summary>
    public bool IsToolPresentForPU(ProcUnit pu)
    {
      // The copy is named Unit<Identifier>_<CompName>_<Symbol> plus the tool file's extension and
      // must match GetPUSpecificTool. pu.Parent is required.
      string filename = string.Format("Unit{0}_{1}_{2}", pu.Identifier, pu.Shared.CompName, Symbol);

      return SumoFileHandler.Exists(System.IO.Path.Combine(pu.Parent.Project.ProjectDataPath, filename) + System.IO.Path.GetExtension(FileName));
    }

    ///<summary>
    ///Returns the project-specific copy of this tool. Copies it if necessary.
    ///<paramref name="pu">ProcUnit to use.</paramref>
    ///<summary>
    public string GetPUSpecificTool(ProcUnit pu)
    {
      string filename = string.Format("Unit{0}_{1}_{2}", pu.Identifier, pu.Shared.CompName, Symbol);
      string toolname = System.IO.Path.Combine(pu.Parent.Project.ProjectDataPath, filename) + System.IO.Path.GetExtension(FileName);
      // An existing copy is reused, so edits made in the project copy persist.
      if (SumoFileHandler.Exists(toolname))
        return toolname;
      // Copies the language-preferred original, overwriting any file at the target.
      SumoFileHandler.Copy(GetPath(true).Item2, toolname, true);

      return toolname;
    }

    ///<summary>
    ///Return only if this tool should be active for the ProcUnit.
    ///<paramref name="pu">ProcUnit to check.</paramref>
    ///<summary>
    public bool IsToolActiveForPU(ProcUnit pu)
    {
      // Every requirement must hold, so a tool with no requirements is always active.
      foreach (var r in AttributeRequirements)
      {
        if ((pu.Attributes.GetAttributeValue(r.Key) == AttributePresent.True) != r.Value)
          return false;
      }
      return true;
    }
  }
}
