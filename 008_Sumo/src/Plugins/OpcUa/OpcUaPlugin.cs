/*
 * Connects the simulation engine to an OPC UA server and exchanges mapped variable values with it
 * during the engine's data-communication callback. SetDefaultINI must run before Init, because
 * Init reads the control and time tag names from the stored settings and builds the read requests
 * that Connect, CheckMandatoryTags and cbDataComm all reuse. LoadMappings and SaveMappings move
 * the input and output mapping lists to and from the CSV file named by OldFileName. On each
 * callback cbDataComm reads the control tags and moves a due server time forward by the engine's
 * interval. It then polls until the server clock reaches that time, and finally writes outputs and
 * reads inputs for the mappings of the matching IO type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sumo.GUI.Main;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins.Interfaces;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using SumoOpc;
using AlriBex.Support;

namespace Sumo.Plugins.OpcUa
{
  /// <summary>
  /// Holds at most one server connection, in _opcClient. A null client means disconnected, and
  /// Connect, CheckMandatoryTags and the data callback test for it before contacting the server.
  /// </summary>
  class OpcUaPlugin : ISumoPlugin, IOpc, IOpcDatabinding, INotifyPropertyChanged
  {
    /// <summary>
    /// Read request for the two control tags. Index 0 is the fast-mode multiplier tag and index 1
    /// is the continue flag, which is the order ToSumoControl relies on.
    /// </summary>
    private OpcInfo _sumoControlInfo;
    /// <summary>
    /// Read request for the server time. Init builds it with one identifier; time_from reads a
    /// request with more than one identifier as six separate date-part values.
    /// </summary>
    private OpcInfo _fullTimeInfo;
    /// <summary>
    /// INI key names. SetDefaultINI registers defaults for them, Init reads the tag names, and
    /// Connect and LicenseChanged read the URL and config path.
    /// </summary>
    internal const string ServerIniKey = "OPC_UA_Url";
    internal const string FastModeMultiplier = "OPC_FastModeMultiplier";
    internal const string SumoContinue = "OPC_SumoContinue";
    internal const string Time = "OPC_Time";
    internal const string Config = "OPC_Config";
    private BasicProject _project;
    private WrapperInstance _opcClient;
    private MainForm _mainform;
    private OpcDashboard _opcDialog;
    /// <summary>
    /// The display names are the exact text written to and parsed from the IOType column of the
    /// mapping CSV. Renaming one stops files that were already written from matching it on load.
    /// </summary>
    private readonly List<ComboItem> _IOTypes = new List<ComboItem>
    {
      new ComboItem
      {
        // Invalid is -1, so the lookup helpers can return it when a name is not found.
        Value       = (int) IOTypeCode.Invalid,
        DisplayName = "<Invalid>"
      },
      new ComboItem
      {
        Value       = (int) IOTypeCode.Parameter,
        DisplayName = "Parameter"
      },
      new ComboItem
      {
        Value       = (int) IOTypeCode.Dynamic,
        DisplayName = "Dynamic"
      },
    };
    /// <summary>
    /// Display names used for the SumoType column. FindSumoType and mapping_to_line convert between
    /// these names and the codes.
    /// </summary>
    private readonly List<ComboItem> _sumoTypes = new List<ComboItem>
    {
      new ComboItem
      {
        Value       = (int) SumoTypeCode.Invalid,
        DisplayName = "<Invalid>"
      },
      new ComboItem
      {
        Value       = (int) SumoTypeCode.Real,
        DisplayName = "REAL"
      },
      new ComboItem
      {
        Value       = (int) SumoTypeCode.Int,
        DisplayName = "INT"
      },
      new ComboItem
      {
        Value       = (int) SumoTypeCode.Bool,
        DisplayName = "BOOL"
      },
      new ComboItem
      {
        Value       = (int) SumoTypeCode.String,
        DisplayName = "STRING"
      },
    };
    /// <summary>
    /// Both BOOL and STRING also appear in _sumoTypes with different numeric values, so each CSV
    /// column has to be looked up in its own list.
    /// </summary>
    private List<ComboItem> _opcTypes = new List<ComboItem>
    {
      new ComboItem
      {
        Value       = (int) DataType.Invalid,
        DisplayName = "<Invalid>"
      },
      new ComboItem
      {
        Value       = (int) DataType.Double,
        DisplayName = "DOUBLE"
      },
      new ComboItem
      {
        Value       = (int) DataType.Single,
        DisplayName = "FLOAT"
      },
      new ComboItem
      {
        Value       = (int) DataType.SByte,
        DisplayName = "BYTE"
      },
      new ComboItem
      {
        Value       = (int) DataType.Byte,
        DisplayName = "UBYTE"
      },
      new ComboItem
      {
        Value       = (int) DataType.Int16,
        DisplayName = "SHORT"
      },
      new ComboItem
      {
        Value       = (int) DataType.UInt16,
        DisplayName = "USHORT"
      },
      new ComboItem
      {
        Value       = (int) DataType.Int32,
        DisplayName = "LONG"
      },
      new ComboItem
      {
        Value       = (int) DataType.UInt32,
        DisplayName = "ULONG"
      },
      new ComboItem
      {
        Value       = (int) DataType.Int64,
        DisplayName = "LONGLONG"
      },
      new ComboItem
      {
        Value       = (int) DataType.UInt64,
        DisplayName = "ULONGLONG"
      },
      new ComboItem
      {
        Value       = (int) DataType.Boolean,
        DisplayName = "BOOL"
      },
      new ComboItem
      {
        Value       = (int) DataType.String,
        DisplayName = "STRING"
      },
    };
    /// <summary>
    /// The live mapping lists. io_communication stores positions in these lists and later indexes
    /// back into them, so the lists must not change while a callback is running.
    /// </summary>
    private readonly List<VariableMapping> _outputMappings = new List<VariableMapping>();
    private readonly List<VariableMapping> _inputMappings = new List<VariableMapping>();
    public  event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// MinValue means that no start time was given. At simulation time zero, cbDataComm uses this
    /// value when it is set and falls back to the server clock otherwise.
    /// </summary>
    public DateTime StartTime { get; private set; } = DateTime.MinValue;
    /// <summary>
    /// Parameter mappings are exchanged once, at simulation time zero. Dynamic mappings are
    /// exchanged each time the due server time is reached, and immediately whenever the continue
    /// flag is set.
    /// </summary>
    private enum IOTypeCode
    {
      Invalid   = -1,
      Parameter = 0,
      Dynamic   = 1,
    }

    /// <summary>
    /// Selects how to_object and to_array parse the engine's text value before converting it to the
    /// OPC type.
    /// </summary>
    private enum SumoTypeCode
    {
      Invalid = -1,
      Real    = 0,
      Int     = 1,
      Bool    = 2,
      String  = 3,
    }
    private ToolStripMenuItem _miOpc;

    public OpcUaPlugin()
    {
      
    }
    /// <summary>
    /// Stores the settings manager and registers the five keys with their default values and
    /// descriptions. Init reads tag names through the stored manager, so this must be called before
    /// Init.
    /// </summary>
    public void SetDefaultINI(MixedSettingsMgr settings)
    {
      this.settings = settings;
      settings.INI.AddCommentedValue(ServerIniKey,        "opc.tcp://localhost:00000", "OPC server Url");
      settings.INI.AddCommentedValue(FastModeMultiplier,  "SumoControl.FastModeMultiplier", "Speeds up a real time simulation");
      settings.INI.AddCommentedValue(SumoContinue,        "SumoControl.SumoContinue", "Specifies a flag to continue a stuck simulation");
      settings.INI.AddCommentedValue(Time,                "Server.ServerStatus.CurrentTime", "Specifies data-time information (seconds)");
      settings.INI.AddCommentedValue(Config,              Path.Combine(GSE.Settings.WorkingDirectory,"Sumo.Config.xml"),"Specifies OPC config XML file");
    }
    /// <summary>
    /// Adds the dashboard menu item in the disabled state; AfterModelInitialized enables it once a
    /// model loads successfully. The final LicenseChanged call applies the current license at once
    /// instead of waiting for the first change event.
    /// </summary>
    public void GUILoaded(MainForm mainform)
    {
      GSE.License.LicenseChanged.RegisterPermanent(LicenseChanged);
      _mainform = mainform;
      _miOpc = new ToolStripMenuItem("OPC Dashboard...")
      {
        Enabled = false
      };
      mainform.mi_advanced.DropDownItems.Add(_miOpc);
      _miOpc.Click += miOpcDashboard_Click;
      _mainform.Invoke((MethodInvoker) (() =>
      {
        _miOpc.Enabled = false;
      }));
      LanguageSupport.Instance().AddControl(_miOpc, LanguageSupport.MenuItemText, @"@TR_PLUGINMENU_OPCDASHBOARD");
      LicenseChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Shows the menu item according to the license flag. When that flag is set and the configured
    /// config file does not exist, writes the embedded default config there, creating the directory
    /// first. Any failure is only logged, so a missing config file shows up later, when Connect
    /// passes the path to the wrapper.
    /// </summary>
    public void LicenseChanged(object sender, EventArgs e)
    {
      _miOpc.Visible = GSE.License.DTT;
      var configFile = GSE.Settings.INI.GetString(Config, "");
      if (GSE.License.DTT &&  !SumoFileHandler.Exists(configFile))
      {
        try
        {
          var directory = Path.GetDirectoryName(configFile);
          SumoFileHandler.CreateLocalDirectory(directory,false);
          using var sr = new StreamWriter(configFile);
          sr.Write(Properties.Resources.Sumo_Config);
        }
        catch (Exception ex)
        {
          GSE.Logger.LogException(ex);
        }
      }
    }

    public void GUIClosing()
    {
      Close();
    }

    /// <summary>
    /// Creates the dashboard on first use and reuses it afterwards; ClearDialog drops the
    /// reference, so the next click builds a fresh one.
    /// </summary>
    private void miOpcDashboard_Click(object sender, EventArgs e)
    {
      if (_opcDialog == null)
      {
        _opcDialog = new OpcDashboard(this);
        _opcDialog.Init(GSE.Engine.Core);
      }
      _opcDialog.Show();
      _opcDialog.Activate();
    }

    /// <summary>
    /// Registers the engine callbacks and builds the control and time read requests from the INI
    /// tag names. Values and StatusCodes are sized to Identifiers because the results of each Read
    /// are later taken from them by index.
    /// </summary>
    public void Init(BasicProject project)
    {
      _project = project;
      GSE.Engine.CallbackStarted.RegisterProject(cbDataComm);
      GSE.Engine.AfterModelInitialized.RegisterProject(AfterModelInitialized);

      _sumoControlInfo = new OpcInfo
      {
        Identifiers = new[]
        {
          settings.INI.GetString(FastModeMultiplier, ""),
          settings.INI.GetString(SumoContinue, "")
        },
      };
      _sumoControlInfo.Values      = new object[_sumoControlInfo.Identifiers.Length];
      _sumoControlInfo.StatusCodes = new uint[_sumoControlInfo.Identifiers.Length];

      _fullTimeInfo = new OpcInfo
      {
        Identifiers = new[]
        {
          settings.INI.GetString(Time, "")
        }
      };
      _fullTimeInfo.Values      = new object[_fullTimeInfo.Identifiers.Length];
      _fullTimeInfo.StatusCodes = new uint[_fullTimeInfo.Identifiers.Length];
    }

    /// <summary>
    /// Runs through the form's Invoke, so the menu item is changed on the UI thread whichever
    /// thread raised the model event.
    /// </summary>
    private void AfterModelInitialized(object sender, ModelLoadedArgs e)
    {
      _mainform.Invoke((MethodInvoker) (() =>
      {
        _miOpc.Enabled = e.Success;
      }));
    }

    public void Close()
    {
      Disconnect();
    }

    /// <summary>
    /// Adds the name of each CSV file found in the project data path to includedFiles, so the
    /// mapping files travel with the project.
    /// </summary>
    public void Save(string directory, HashSet<string> includedFiles)
    {
      var directoryInfo = new DirectoryInfo(GSE.Project.ProjectDataPath);
      foreach (var fi in directoryInfo.GetFiles("*.csv"))
      {
        includedFiles.Add(fi.Name);
      }
    }

    public void Load(string directory)
    {
    }

    /// <summary>
    /// Refuses when already connected or when no URL is given. Otherwise it connects using the
    /// configured config file and browses the tags, and only then stores the client, so a failed
    /// connect or browse leaves the plugin disconnected. Last, it reads the control tags once. If
    /// that read or the conversion fails, an error is returned but the stored connection stays
    /// open.
    /// </summary>
    public IError Connect(string serverUrl, DateTime startTime)
    {
      if (_opcClient != null || string.IsNullOrEmpty(serverUrl))
      {
        return new OpcError("Please specify a server Url or disconnect first.");
      }
      GSE.Logger.LogInfo("OPC UA",$"Trying to connect to {serverUrl}");
      var (err, wrapper) = OpcUaWrapper.ConnectVerbose(GSE.Settings.INI.GetString(Config,""),serverUrl,msg => Trace.WriteLine(msg));
      if (err != null)
      {
        GSE.Logger.LogInfo("OPC UA",err.Error());
        return err;
      }
      GSE.Logger.LogInfo("OPC UA", "Browsing devices...");
      (err, BrowseInfo) = OpcUaWrapper.Browse(wrapper, "");
      if (err != null)
      {
        GSE.Logger.LogInfo("OPC UA",err.Error());
        return err;
      }
      _opcClient = wrapper;
      // The browsed identifiers are only logged here; callers reach the full list through
      // BrowseInfo.
      foreach (var identifier in BrowseInfo.Identifiers)
      {
        GSE.Logger.LogInfo("OPC UA", $"OPC tag added: {identifier}");
      }

      // Stored before the control read, so it is set even when that read fails and the method
      // returns an error.
      StartTime = startTime;

      err = OpcUaWrapper.Read(_opcClient, _sumoControlInfo);
      if (err != null)
      {
        LogCommError(err, _sumoControlInfo);
        return err;
      }

      try
      {
        // Convert throws when a control value cannot be converted; the exception is caught here
        // and returned as an IError instead.
        ToSumoControl(_sumoControlInfo);
      }
      catch (Exception e)
      {
        err = new OpcError(e.Message);
        return err;
      }
      return null;
    }

    /// <summary>
    /// Resets all connection state, including both mapping lists and OldFileName. After a
    /// disconnect, LoadMappings and SaveMappings report that no file name is specified until a new
    /// one is set.
    /// </summary>
    public void Disconnect()
    {
      if (_opcClient == null) { return;}
      OpcUaWrapper.Close(_opcClient);
      _opcClient   = null;
      BrowseInfo   = default(BrowseInfo);
      StartTime    = DateTime.MinValue;
      OldFileName  = "";
      _inputMappings.Clear();
      _outputMappings.Clear();
    }
    /// <summary>
    /// Called when the dashboard goes away, so the next menu click creates a new instance.
    /// </summary>
    public void ClearDialog()
    {
      _opcDialog = null;
    }

    /// <summary>
    /// Reads the time request first and then the control request, returning the first read error or
    /// bad tag status found. Null means both requests were read and every tag had good status.
    /// </summary>
    public IError CheckMandatoryTags()
    {
      // Reads one request and checks each slot's status in identifier order, stopping at the first
      // bad one.
      IError check_badstatus(OpcInfo opcInfo)
      {
        if (opcInfo.Identifiers == null)
        {
          return new OpcError("Empty identifier list in OpcInfo, nothing to do.");
        }
        var err = OpcUaWrapper.Read(_opcClient, opcInfo);
        if (err != null)
        {
          return err;
        }
        // A single bad status fails the whole check, even when the other tags in the request read
        // fine.
        for (int i = 0; i < opcInfo.Identifiers.Length; i++)
        {
          if (OpcUaWrapper.IsBadStatus(opcInfo.StatusCodes[i]))
          {
            return new OpcError("Cannot read " + opcInfo.Identifiers[i] + " status: " + OpcUaWrapper.StatusText(opcInfo.StatusCodes[i]));
          }
        }
        return null;
      }

      if (_opcClient == null)
      {
        return new OpcError("Not connected to OPC server.");
      }
      IError error = check_badstatus(_fullTimeInfo);
      if (error != null)
      {
        return error;
      }
      error = check_badstatus(_sumoControlInfo);
      if (error != null)
      {
        return error;
      }
      return null;
    }

    /// <summary>
    /// Parses the CSV named by OldFileName into the two mapping lists, replacing their old
    /// contents. Columns are found by header name, so their order may vary, and a missing column
    /// falls back to a default: -1 codes, "?" text, an empty tag, scaling 1 or offset 0. Rows are
    /// split on plain commas, so a field containing a comma shifts the row and gets it skipped.
    /// </summary>
    public IError LoadMappings()
    {
      // Returns the OPC type code for a display name, or -1 when the name is not in _opcTypes.
      int find_Opc_type(string displayValue)
      {
        var st = _opcTypes.FirstOrDefault(ot => ot.DisplayName == displayValue);
        return st?.Value ?? (int)IOTypeCode.Invalid;
      }
      // Mappings refer to engine variables, so loading is refused until the engine core has its
      // variables.
      if (GSE.Engine.Core.Variables == null)
      {
        return new OpcError("No core variables available yet.");
      }

      if (string.IsNullOrEmpty(OldFileName))
      {
        return new OpcError("No file name is specified.");
      }

      var fileName = OldFileName;
      if (!File.Exists(fileName))
      {
        return new OpcError("File not found: " + fileName);
      }
      using var stream = new FileStream(fileName, FileMode.Open);
      using var sr = new StreamReader(stream);
      // Header names are trimmed, so spaces after the commas do not prevent a match.
      var header  = sr.ReadLine().Split(',').Select(p => p.Trim()).ToList();
      var ioIndex = header.FindIndex(h => h == "IO");
      var itIndex = header.FindIndex(h => h == "IOType");
      var snIndex = header.FindIndex(h => h == "SumoName");
      var stIndex = header.FindIndex(h => h == "SumoType");
      var suIndex = header.FindIndex(h => h == "SumoUnit");
      var otIndex = header.FindIndex(h => h == "OpcTag");
      var odIndex = header.FindIndex(h => h == "OpcType");
      var ouIndex = header.FindIndex(h => h == "OpcUnit");
      var arIndex = header.FindIndex(h => h == "IsArray");
      var scIndex = header.FindIndex(h => h == "Scaling");
      var ofIndex = header.FindIndex(h => h == "Offset");
      var coIndex = header.FindIndex(h => h == "Comment");
      _outputMappings.Clear();
      _inputMappings.Clear();
      while (!sr.EndOfStream)
      {
        var line = sr.ReadLine().Split(',');
        // Rows whose field count differs from the header are skipped without any message. This
        // includes blank lines, which split into a single field.
        if (line.Length != header.Count) { continue; }
        var mapping = new VariableMapping
        {
          IOType    = itIndex > -1 ? FindIOType(line[itIndex].Trim())      :  -1,
          SumoName  = snIndex > -1 ? line[snIndex].Trim()                  : "?",
          SumoType  = stIndex > -1 ? FindSumoType(line[stIndex].Trim())    :  -1,
          SumoUnit  = suIndex > -1 ? line[suIndex].Trim()                  : "?",
          OpcTag    = otIndex > -1 ? line[otIndex].Trim()                  :  "",
          OpcType   = odIndex > -1 ? find_Opc_type(line[odIndex].Trim())   :  -1,
          OpcUnit   = ouIndex > -1 ? line[ouIndex].Trim()                  : "?",
          Comment   = coIndex > -1 ? line[coIndex].Trim()                  : "?",
        };
        // IsArray keeps the value VariableMapping starts with when the column is missing or its
        // text is not True or False.
        if (arIndex > -1)
        {
          if (bool.TryParse(line[arIndex].Trim(), out var isArray))
          {
            mapping.IsArray = isArray;
          }
        }
        // Parsed with the invariant culture, so 0.5 reads the same in every locale. An empty or
        // unparseable field gives scaling 1.0 and offset 0.0, which leaves values unchanged in the
        // transforms.
        if (!double.TryParse(scIndex > -1 ? line[scIndex]: "", NumberStyles.Float, CultureInfo.InvariantCulture, out var scaling))
        {
          scaling = 1.0;
        }
        if (!double.TryParse(ofIndex > -1 ? line[ofIndex] : "", NumberStyles.Float, CultureInfo.InvariantCulture, out var offset))
        {
          offset = 0.0;
        }
        mapping.Scaling = scaling;
        mapping.Offset  = offset;
        switch (ioIndex > -1 ? line[ioIndex] : "?")
        {
          case "O":
            _outputMappings.Add(mapping);
            break;
          case "I":
            _inputMappings.Add(mapping);
            break;
        }
      }
      return null;
    }

    /// <summary>
    /// Deletes any existing file first, then writes a header followed by one row per output mapping
    /// and then one per input mapping. When both lists are empty it returns right after the delete,
    /// so no file is left.
    /// </summary>
    public IError SaveMappings() 
    {
      if (GSE.Engine.Core.Variables == null)
      {
        return new OpcError("No core variables available yet.");
      }
      if (string.IsNullOrEmpty(OldFileName))
      {
        return new OpcError("No file name is specified.");
      }
      var fileName = OldFileName;
      if (File.Exists(fileName))
      {
        try
        {
          File.Delete(fileName);
        }
        catch (Exception e)
        {
          var err = new OpcError("Cannot overwrite " + fileName);
          GSE.Logger.LogInfo("OPC UA",err.Error());
          GSE.Logger.LogInfo("OPC UA",e.Message);
          return err;
        }
      }
      // At this point the old file is already gone, so an empty mapping set removes the file from
      // disk.
      if (_outputMappings.Count == 0 && _inputMappings.Count == 0)
      {
        return null;
      }
      var line = new System.Text.StringBuilder(1000);
      // Fills the shared builder with one row: O or I, IOType, SumoName, SumoType, SumoUnit,
      // OpcTag, OpcType, OpcUnit, IsArray, Scaling, Offset, Comment. First throws when a mapping
      // holds a code that is missing from its list, so every code must come from these lists.
      void mapping_to_line(VariableMapping vm,string io)
      {
        line.Clear();
        line.Append(io);
        line.Append(",");
        line.Append(_IOTypes.First(st => st.Value == vm.IOType).DisplayName);
        line.Append(",");
        line.Append(vm.SumoName);
        line.Append(",");
        line.Append(_sumoTypes.First(st => st.Value == vm.SumoType).DisplayName);
        line.Append(",");
        line.Append(vm.SumoUnit);
        line.Append(",");
        line.Append(vm.OpcTag);
        line.Append(",");
        line.Append(_opcTypes.First(ot => ot.Value == vm.OpcType).DisplayName);
        line.Append(",");
        line.Append(vm.OpcUnit);
        line.Append(",");
        // A bool is appended as True or False, which bool.TryParse reads back in LoadMappings.
        line.Append(vm.IsArray);
        line.Append(",");
        // Invariant culture keeps the decimal point as a dot, matching the invariant parse in
        // LoadMappings.
        line.Append(vm.Scaling.ToString(CultureInfo.InvariantCulture));
        line.Append(",");
        line.Append(vm.Offset.ToString(CultureInfo.InvariantCulture));
        line.Append(",");
        // Removes commas from the comment on the mapping object itself, so the row keeps the same
        // number of fields as the header.
        vm.Comment = vm.Comment?.Replace(",", "");
        line.Append(vm.Comment);
      }
      // CreateNew fails if the file exists; the delete above is what makes room for it.
      using var stream = new FileStream(fileName, FileMode.CreateNew);
      using var sw     = new StreamWriter(stream);
      sw.WriteLine(VariableMapping.CsvColumnHeader());
      foreach (var vm in _outputMappings)
      {
        mapping_to_line(vm,"O");
        sw.WriteLine(line.ToString());
      }
      foreach (var vm in _inputMappings)
      {
        mapping_to_line(vm,"I");
        sw.WriteLine(line.ToString());
      }
      sw.Flush();
      return null;
    }

    public string ProjectDirectory => _project.ProjectDataPath;
    /// <summary>
    /// Path of the mapping CSV used by LoadMappings and SaveMappings. Disconnect resets it to
    /// empty.
    /// </summary>
    public string OldFileName { get; set; }

    /// <summary>
    /// Returns the IO type code for a display name, or -1 when no entry matches.
    /// </summary>
    public int FindIOType(string displayValue)
    {
      var st = _IOTypes.FirstOrDefault(s => s.DisplayName == displayValue);
      return st?.Value ?? (int) IOTypeCode.Invalid;
    }

    /// <summary>
    /// Returns the Sumo type code for a display name, or -1 when no entry matches.
    /// </summary>
    public int FindSumoType(string displayValue)
    {
      var st = _sumoTypes.FirstOrDefault(s => s.DisplayName == displayValue);
      return st?.Value ?? (int) SumoTypeCode.Invalid;
    }

    /// <summary>
    /// Returns the code of dataType when _opcTypes lists it, and the Invalid code otherwise, so any
    /// type missing from the list maps to Invalid.
    /// </summary>
    public int FindOpcType(DataType dataType)
    {
      var st = _opcTypes.FirstOrDefault(ot => ot.Value == (int) dataType);
      return st?.Value ?? (int)DataType.Invalid;
    }
    /// <summary>
    /// Set by Connect and reset to its default by Disconnect.
    /// </summary>
    public BrowseInfo BrowseInfo { get; private set; }

    public bool IsConnected
    {
      get { return _opcClient != null; }
    }

    public bool IsDisconnected
    {
      get { return _opcClient == null; }
    }

    private bool _hasMappingError = false;
    /// <summary>
    /// Raises PropertyChanged only when the value actually changes. io_communication assigns it at
    /// the end of every exchange, so it reflects the most recent one.
    /// </summary>
    public bool HasMappingError
    {
      get {return _hasMappingError;}
      private set
      {
        if (_hasMappingError != value)
        {
          _hasMappingError = value;
          NotifyPropertyChanged("HasMappingError");
        }
      }
    }

    /// <summary>
    /// Read-only views over the code lists, used to fill the dashboard's selection lists.
    /// </summary>
    public IReadOnlyList<ComboItem> IOTypes
    {
      get { return _IOTypes; }
    }

    public IReadOnlyList<ComboItem> SumoTypes
    {
      get
      {
        return _sumoTypes;
      }
    }

    public IReadOnlyList<ComboItem> OpcTypes
    {
      get {return _opcTypes; }
    }

    /// <summary>
    /// Returns the live list rather than a copy. Edits made through it are exactly what
    /// SaveMappings writes and io_communication exchanges.
    /// </summary>
    public List<VariableMapping> OutputMappings
    {
      get { return _outputMappings; }
    }

    public List<VariableMapping> InputMappings
    {
      get { return _inputMappings; }
    }
    /// <summary>
    /// Set by SetDefaultINI. Init reads tag names from this manager, while Connect and
    /// LicenseChanged read GSE.Settings.INI.
    /// </summary>
    private AlriBex.Support.MixedSettingsMgr settings;

    /// <summary>
    /// Minimal IError carrying only a message text.
    /// </summary>
    private class OpcError : IError
    {
      private readonly string msg;

      public OpcError(string message)
      {
        msg = message;
      }

      public string Error()
      {
        return msg;
      }
    }

    /// <summary>
    /// Server time at which the next exchange is due. It is set to the start time at simulation
    /// time zero and then advanced by the engine's data-communication interval on each callback.
    /// </summary>
    private DateTime _nextSimTime;

    /// <summary>
    /// Runs on each engine data-communication callback while connected, returning early when
    /// Sumo__StopTime reads "0" or the run mode is steady. It reads the control tags, and if the
    /// continue flag is set it exchanges Dynamic mappings at once. Otherwise it reads the server
    /// time and advances the due time, exchanging Parameter mappings at simulation time zero. It
    /// then blocks, polling until the server time reaches the due time, and exchanges Dynamic
    /// mappings.
    /// </summary>
    private void cbDataComm(object sender, EventArgs e)
    {
      // With more than one identifier, Values[0] through Values[5] become the second, minute,
      // hour, day, month and year arguments of the DateTime. A conversion or range failure is
      // logged and gives MinValue, which callers treat as no time. A single value is converted
      // directly, and a failure there throws.
      DateTime time_from(OpcInfo info)
      {
        if (info.Identifiers.Length > 1)
        {
          try
          {
            var ss = Convert.ToInt32(info.Values[0]);
            var mm = Convert.ToInt32(info.Values[1]);
            var hh = Convert.ToInt32(info.Values[2]);
            var dd = Convert.ToInt32(info.Values[3]);
            var mt = Convert.ToInt32(info.Values[4]);
            var yr = Convert.ToInt32(info.Values[5]);
            return new DateTime(yr, mt, dd, hh, mm, ss);
          }
          catch (Exception e)
          {
            GSE.Logger.LogInfo("OPC UA","DateTime conversion error: " + e.Message);
            return DateTime.MinValue;
          }
        }
        else
        {
          return Convert.ToDateTime(info.Values[0]);
        }
      }

      // Converts the engine's text for one scalar to the OPC type, returning null for empty text.
      // Int rounds scaling and offset to integers and computes (value + offset) * scaling; for
      // example, text 5 with offset 2 and scaling 10 gives 70. Real does the same in doubles. Bool
      // accepts true or false, then integers, then doubles, where any non-zero value means true.
      object to_object(string valueText,VariableMapping vm)
      {
        if (String.IsNullOrEmpty(valueText))
        {
          return null;
        }
        // Converts the computed value to the CLR type selected by vm.OpcType, and unknown codes
        // fall through to the string case. Convert throws on overflow, for example 300 as Byte,
        // and io_communication catches that and records a mapping error.
        object ia<T>(T value)
        {
          switch (vm.OpcType)
          {
            case (int) DataType.Double:
              return Convert.ToDouble(value);
            case (int) DataType.Single:
              return Convert.ToSingle(value);
            case (int) DataType.SByte:
              return Convert.ToSByte(value);
            case (int) DataType.Byte:
              return Convert.ToByte(value);
            case (int) DataType.Int16:
              return Convert.ToInt16(value);
            case (int) DataType.UInt16:
              return Convert.ToUInt16(value);
            case (int) DataType.Int32:
              return Convert.ToInt32(value);
            case (int) DataType.UInt32:
              return Convert.ToUInt32(value);
            case (int) DataType.Int64:
              return Convert.ToInt64(value);
            case (int) DataType.UInt64:
              return Convert.ToUInt64(value);
            case (int) DataType.Boolean:
              return Convert.ToBoolean(value);
            default:
            case (int) DataType.String:
              return value.ToString();
          }
        }
        switch (vm.SumoType)
        {
          // A Bool mapping is neither scaled nor offset.
          case (int) SumoTypeCode.Bool:
            if (bool.TryParse(valueText, out var vb))
            {
              return vb;
            }
            if (Int32.TryParse(valueText, out var vi))
            {
              return vi != 0;
            }
            if (double.TryParse(valueText, out var vd))
            {
              return vd != 0.0;
            }
            return null;
          case (int) SumoTypeCode.Int:
            if (Int32.TryParse(valueText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
            {
              var scale = Convert.ToInt32(vm.Scaling);
              var offst = Convert.ToInt32(vm.Offset);
              return ia((i+offst)*scale);
            }
            return null;
          case (int) SumoTypeCode.Real:
            if (double.TryParse(valueText,NumberStyles.Float,CultureInfo.InvariantCulture,out var dbl))
            {
              return ia((dbl+vm.Offset)*vm.Scaling);
            }
            return null;
          case (int) SumoTypeCode.String:
            return valueText;
          default:
            return null;
        }
      }

      // Converts each text of an array value. Only Real and Int Sumo types are handled; any other
      // type gives null. An element that fails to parse becomes 0 instead of failing the whole
      // array.
      object to_array(string[] valueTexts, VariableMapping vm)
      {
        // Builds an array of the CLR type selected by vm.OpcType. A single element that overflows
        // its target type throws and fails the whole value.
        object ic<T>(T[] tvalues)
        {
          switch (vm.OpcType)
          {
            case (int) DataType.Double:
              return tvalues.Select(v => Convert.ToDouble(v)).ToArray();
            case (int)DataType.Single:
            {
              var units = new float[tvalues.Length];
              for (int i = 0; i < units.Length; i++)
              {
                units[i] = Convert.ToSingle(tvalues[i]);
              }

              return units;
            }
            case (int)DataType.SByte:
            {
              var units = new sbyte[tvalues.Length];
              for (int i = 0; i < units.Length; i++)
              {
                units[i] = Convert.ToSByte(tvalues[i]);
              }

              return units;
            }
            case (int)DataType.Byte:
            {
              var units = new byte[tvalues.Length];
              for (int i = 0; i < units.Length; i++)
              {
                units[i] = Convert.ToByte(tvalues[i]);
              }

              return units;
            }
            case (int)DataType.Int16:
            {
              var units = new short[tvalues.Length];
              for (int i = 0; i < units.Length; i++)
              {
                units[i] = Convert.ToInt16(tvalues[i]);
              }

              return units;
            }
            case (int)DataType.UInt16:
            {
              var units = new ushort[tvalues.Length];
              for (int i = 0; i < units.Length; i++)
              {
                units[i] = Convert.ToUInt16(tvalues[i]);
              }

              return units;
            }
            case (int)DataType.Int32:
            {
              var units = new int[tvalues.Length];
              for (int i = 0; i < units.Length; i++)
              {
                units[i] = Convert.ToInt32(tvalues[i]);
              }

              return units;
            }
            case (int)DataType.UInt32:
            {
              var units = new uint[tvalues.Length];
              for (int i = 0; i < units.Length; i++)
              {
                units[i] = Convert.ToUInt32(tvalues[i]);
              }

              return units;
            }
            case (int)DataType.Int64:
            {
              var units = new long[tvalues.Length];
              for (int i = 0; i < units.Length; i++)
              {
                units[i] = Convert.ToInt64(tvalues[i]);
              }

              return units;
            }
            case (int)DataType.UInt64:
            {
              var units = new ulong[tvalues.Length];
              for (int i = 0; i < units.Length; i++)
              {
                units[i] = Convert.ToUInt64(tvalues[i]);
              }

              return units;
            }
            case (int)DataType.Boolean:
            {
              var units = new bool[tvalues.Length];
              for (int i = 0; i < units.Length; i++)
              {
                units[i] = Convert.ToBoolean(tvalues[i]);
              }

              return units;
            }
            default:
            case (int)DataType.String:
            {
              var units = new string[tvalues.Length];
              for (int i = 0; i < units.Length; i++)
              {
                units[i] = tvalues[i].ToString();
              }

              return units;
            }
          }
        }

        switch (vm.SumoType)
        {
          case (int)SumoTypeCode.Real:
          {
            double[] dvalues = new double[valueTexts.Length];
            for (int i = 0; i < valueTexts.Length; i++)
            {
              if (double.TryParse(valueTexts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var dbl))
              {
                dvalues[i] = (dbl + vm.Offset) * vm.Scaling;
              }
              else
              {
                dvalues[i] = 0.0;
              }
            }
            return ic(dvalues);
          }
          case (int)SumoTypeCode.Int:
          {
            int[] dvalues = new int[valueTexts.Length];
            for (int i = 0; i < valueTexts.Length; i++)
            {
              if (Int32.TryParse(valueTexts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var ii))
              {
                // Computed in double and truncated toward zero by the cast; for example, 3 with
                // offset 0 and scaling 0.5 gives 1.5, which becomes 1.
                dvalues[i] = (int)((ii + vm.Offset) * vm.Scaling);
              }
              else
              {
                dvalues[i] = 0;
              }
            }
            return ic(dvalues);
          }
          default:
            return null;
        }
      }

      // Converts a value read from the server into the engine's text form by inverting the output
      // transform, value / Scaling - Offset. For example, 70 with scaling 10 and offset 2 gives 5.
      // Numeric arrays become numbers each followed by a space, booleans become 1 or 0, and null
      // becomes empty text.
      string from_object(object val, VariableMapping vm)
      {
        if (val == null) { return ""; }
        // Shared by the array helpers below. Only one of them runs per call, so it always starts
        // empty.
        string arrayText = "";
        string double_array_to_string()
        {
          double[] scaled_vals = (double[]) val;
          for (int i = 0; i < scaled_vals.Length; i++)
          {
            arrayText += (scaled_vals[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
          }

          return arrayText;
        }
        string float_array_to_string()
        {
          var scaled_vals = (float[]) val;
          for (int i = 0; i < scaled_vals.Length; i++)
          {
            arrayText += (scaled_vals[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
          }

          return arrayText;
        }
        string sbyte_array_to_string()
        {
          var scaled_vals = (sbyte[]) val;
          for (int i = 0; i < scaled_vals.Length; i++)
          {
            arrayText += (scaled_vals[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
          }

          return arrayText;
        }
        string byte_array_to_string()
        {
          var scaled_vals = (byte[]) val;
          for (int i = 0; i < scaled_vals.Length; i++)
          {
            arrayText += (scaled_vals[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
          }

          return arrayText;
        }
        string short_array_to_string()
        {
          var scaled_vals = (short[]) val;
          for (int i = 0; i < scaled_vals.Length; i++)
          {
            arrayText += (scaled_vals[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
          }

          return arrayText;
        }
        string ushort_array_to_string()
        {
          var scaled_vals = (ushort[]) val;
          for (int i = 0; i < scaled_vals.Length; i++)
          {
            arrayText += (scaled_vals[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
          }

          return arrayText;
        }
        string int_array_to_string()
        {
          var scaled_vals = (int[]) val;
          for (int i = 0; i < scaled_vals.Length; i++)
          {
            arrayText += (scaled_vals[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
          }

          return arrayText;
        }
        string uint_array_to_string()
        {
          var scaled_vals = (uint[]) val;
          for (int i = 0; i < scaled_vals.Length; i++)
          {
            arrayText += (scaled_vals[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
          }

          return arrayText;
        }
        string long_array_to_string()
        {
          var scaled_vals = (long[]) val;
          for (int i = 0; i < scaled_vals.Length; i++)
          {
            arrayText += (scaled_vals[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
          }

          return arrayText;
        }
        string ulong_array_to_string()
        {
          var scaled_vals = (ulong[]) val;
          for (int i = 0; i < scaled_vals.Length; i++)
          {
            arrayText += (scaled_vals[i] / vm.Scaling - vm.Offset).ToString(CultureInfo.InvariantCulture) + " ";
          }

          return arrayText;
        }
        // Switches on the lower-cased CLR type name, so a Double[] value matches "double[]" and a
        // Single matches "single". Any type not listed falls through to ToString.
        switch (val.GetType().Name.ToLower())
        {
          case "double[]":
            return double_array_to_string();
          case "double":
            // Scaling is a double, so the division happens in double and a zero scaling gives
            // infinity or NaN rather than an exception.
            return (((double) val / vm.Scaling) - vm.Offset).ToString(CultureInfo.InvariantCulture);
          case "single[]":
            return float_array_to_string();
          case "single":
            return (((float) val / vm.Scaling) - vm.Offset).ToString(CultureInfo.InvariantCulture);
          case "sbyte[]":
            return sbyte_array_to_string();
          case "sbyte":
            return (((sbyte) val / vm.Scaling) - vm.Offset).ToString(CultureInfo.InvariantCulture);
          case "byte[]":
            return byte_array_to_string();
          case "byte":
            return (((byte) val / vm.Scaling) - vm.Offset).ToString(CultureInfo.InvariantCulture);
          case "int16[]":
            return short_array_to_string();
          case "int16":
            return (((short) val / vm.Scaling) - vm.Offset).ToString(CultureInfo.InvariantCulture);
          case "uint16[]":
            return ushort_array_to_string();
          case "uint16":
            return (((ushort) val / vm.Scaling) - vm.Offset).ToString(CultureInfo.InvariantCulture);
          case "int32[]":
            return int_array_to_string();
          case "int32":
            return (((int) val / vm.Scaling) - vm.Offset).ToString(CultureInfo.InvariantCulture);
          case "uint32[]":
            return uint_array_to_string();
          case "uint32":
            return (((uint) val / vm.Scaling) - vm.Offset).ToString(CultureInfo.InvariantCulture);
          case "int64[]":
            return long_array_to_string();
          case "int64":
            return (((long) val / vm.Scaling) - vm.Offset).ToString(CultureInfo.InvariantCulture);
          case "uint64[]":
            return ulong_array_to_string();
          case "uint64":
            return (((ulong) val / vm.Scaling) - vm.Offset).ToString(CultureInfo.InvariantCulture);
          case "boolean[]":
            // Boolean arrays become 1 and 0 values joined by single spaces, without the trailing
            // space the numeric arrays get.
            return string.Join(" ", ((bool[]) val).Select(x => x ? "1" : "0"));
          case "boolean":
            return (bool) val ? "1" : "0";
          case "string[]":
            return string.Join(" ", (string[]) val);
          default:
            return val.ToString();
        }
      }

      
      if (_opcClient == null)
      {
        return; // Nothing to do
      }

      // The engine returns variable values as text. A value of "0" here ends the callback before
      // any server traffic.
      var sumoIsStopped = GSE.Engine.Core.CSumo_Var_Get("Sumo__StopTime");
      if (sumoIsStopped == "0")
      {
        return;
      }
      if (GSE.Engine.RunningMode == "steady")
      {
        return; // steady run; Nothing to do.
      }
      
      DateTime simTime; // soon to be set...
      // The control tags are read on every callback, so a continue flag set on the server is seen
      // at the next callback.
      IError err = OpcUaWrapper.Read(_opcClient, _sumoControlInfo);
      if (err != null)
      {
        LogCommError(err,_sumoControlInfo);
        return;
      }
      SumoControl sumoControl = ToSumoControl(_sumoControlInfo);

      // Sleeps 100 ms per round and rereads the control and time tags until the server time
      // reaches _nextSimTime. Returns true when that time is reached or the continue flag appears,
      // and false on a read error or missing time. An exception disconnects the client. The engine
      // callback stays blocked for the whole wait.
      bool poll_opc_server()
      {
        // When the server time has already reached the due time, the loop is skipped and polling
        // returns true without sleeping.
        while (simTime < _nextSimTime)
        {
          System.Threading.Thread.Sleep(100);
          try
          {
            err = OpcUaWrapper.Read(_opcClient, _sumoControlInfo);
            if (err != null)
            {
              LogCommError(err,_sumoControlInfo);
              return false;
            }
            sumoControl = ToSumoControl(_sumoControlInfo);
            if (sumoControl.SumoContinue)
            {
              return true; // expedite communication to server
            }
            if (_fullTimeInfo.Identifiers != null)
            {
              err = OpcUaWrapper.Read(_opcClient, _fullTimeInfo);
              if (err != null)
              {
                LogCommError(err,_fullTimeInfo);
                return false;
              }
              simTime = time_from(_fullTimeInfo);
            }
            else
            {
              simTime = DateTime.MinValue;
            }
            if (simTime == DateTime.MinValue)
            {
              GSE.Logger.LogInfo("OPC UA", "No time information specified on the server.");
              return false;
            }
            GSE.Logger.LogInfo("OPC UA", $"Polling..., server time: {simTime.ToString(CultureInfo.InvariantCulture)}");
          }
          catch (Exception e)
          {
            GSE.Logger.LogInfo("OPC UA", e.Message);
            Disconnect();
            return false;
          }
        }
        return true;
      }

      // Exchanges the mappings whose IOType equals commIoTypeCode. It first counts them to size
      // the requests, then reads the inputs and sends each to the engine, then converts and writes
      // the outputs. Every mapping in both lists has its Error cleared, including those of the
      // other IO type. HasMappingError ends up true if any read, conversion or write failed.
      void io_communication(int commIoTypeCode)
      {
        // Initialize command info structures
        int inputCount = 0;
        int outputCount = 0;
        for (int i = 0; i < _inputMappings.Count; i++)
        {
          if (_inputMappings[i].IOType == commIoTypeCode)
          {
            inputCount++;
          }
        }
        for (int i = 0; i < _outputMappings.Count; i++)
        {
          if (_outputMappings[i].IOType == commIoTypeCode)
          {
            outputCount++;
          }
        }
        var opcInputInfo = new OpcInfo
        {
          Identifiers = new string[inputCount],
          Values      = new object[inputCount],
          StatusCodes = new uint[inputCount]
        };
        var opcOutputInfo = new OpcInfo
        {
          Identifiers = new string[outputCount],
          Values      = new object[outputCount],
          StatusCodes = new uint[outputCount]
        };
        var inputIndexes   = new List<int>(inputCount);
        var outputIndexes  = new List<int>(outputCount);

        // inputIndexes[k] is the list position of the k-th matching input, so slot k of the
        // request leads back to its mapping in opc_read.
        for (int i = 0; i < _inputMappings.Count; i++)
        {
          var mapping = _inputMappings[i];
          mapping.Error = null;
          if (mapping.IOType == commIoTypeCode)
          {
            inputIndexes.Add(i);
            opcInputInfo.Identifiers[inputIndexes.Count - 1] = mapping.OpcTag;
          }
        }
        // Inputs are read and sent to the engine before the outputs are read from the engine and
        // written to the server.
        bool hasInputError = opc_read(inputIndexes, opcInputInfo);
        bool hasOutputError = false;
        for (int i = 0; i < _outputMappings.Count; i++)
        {
          var   mapping  = _outputMappings[i];
          mapping.Error = null;
          if (mapping.IOType == commIoTypeCode)
          {
            outputIndexes.Add(i);
            var index = outputIndexes.Count - 1;
            opcOutputInfo.Identifiers[index] = mapping.OpcTag;
            
            string valueText     = GSE.Engine.Core.CSumo_Var_Get(mapping.SumoName);
            try
            {
              if (mapping.IsArray)
              {
                // The engine returns an array value as one text with the elements separated by
                // semicolons.
                string[] valueTexts = valueText.Split(new char[] {';'});
                opcOutputInfo.Values[index] = to_array(valueTexts, mapping);
              }
              else
              {
                opcOutputInfo.Values[index] = to_object(valueText, mapping);
              }
            }
            catch (Exception e)
            {
              // The failed slot keeps a null value, and this Error stops opc_write from replacing
              // it with a status message.
              mapping.Error     = $"Write error when converting original value: " + valueText + " to type " +
                                      ((DataType) mapping.OpcType).ToString();
              hasOutputError = true;
              GSE.Logger.LogInfo("OPC UA",mapping.Error);
              GSE.Logger.LogInfo("OPC UA",e.Message);
            }
          }
        }
        bool hasWriteError = opc_write(outputIndexes, opcOutputInfo);
        // All three flags are already computed, so the result is true if any stage failed.
        HasMappingError = hasInputError | hasWriteError | hasOutputError;
      }

      // Returns true when any input failed. A request-level read error is logged and reported only
      // when the request has identifiers, so an empty request goes on to a loop that does nothing
      // and returns false. It assigns the enclosing err variable.
      bool opc_read(List<int> inputIndexes, OpcInfo inputInfo)
      {
        bool errorFlag = false;
        // read available inputs
        err = OpcUaWrapper.Read(_opcClient, inputInfo);
        if (err != null && inputInfo.Identifiers.Length > 0)
        {
          LogCommError(err, inputInfo);
          return true;
        }
        for (int j = 0; j < inputInfo.Identifiers.Length; j++)
        {
          var inputMapping = _inputMappings[inputIndexes[j]];
          if (OpcUaWrapper.IsBadStatus(inputInfo.StatusCodes[j]))
          {
            // A bad status skips this input, so the engine variable keeps its previous value for
            // this cycle.
            inputMapping.Error = $"Input error {inputInfo.Identifiers[j]} = {inputInfo.Values[j]}, status: {OpcUaWrapper.StatusText(inputInfo.StatusCodes[j])}.";
            GSE.Logger.LogInfo("OPC UA",inputMapping.Error);
            errorFlag = true;
          }
          else
          {
            try
            {
              string s = from_object(inputInfo.Values[j],inputMapping);
              // Each good value reaches the engine as a text command of the form "set name value".
              GSE.Engine.Core.CSumo_Command_Send("set " + inputMapping.SumoName + " " + s);
            }
            catch (Exception e)
            {
              errorFlag = true;
              var type = _opcTypes.Single(ot => ot.Value == inputMapping.OpcType).DisplayName;
              inputMapping.Error     = $"Read error when converting original value: " + 
                (inputInfo.Values[j]).ToString() + " to type " + type;
              GSE.Logger.LogInfo("OPC UA",inputMapping.Error);
              GSE.Logger.LogInfo("OPC UA",e.Message);
            }
          }
        }
        return errorFlag;
      }

      // Writes all outputs in one request and logs each slot's status. A bad status becomes the
      // mapping's Error and raises the flag only when conversion had not already set an Error. The
      // caller flags conversion failures separately.
      bool opc_write(List<int> outputIndexes, OpcInfo outputInfo)
      {
        bool errorFlag = false;
        err = OpcUaWrapper.Write(_opcClient, outputInfo);
        for (int j = 0; j < outputInfo.Identifiers.Length; j++)
        {
          var s = $"Output {outputInfo.Identifiers[j]} = {outputInfo.Values[j]}, status: {OpcUaWrapper.StatusText(outputInfo.StatusCodes[j])}.";
          if (OpcUaWrapper.IsBadStatus(outputInfo.StatusCodes[j]))
          {
            var vm = _outputMappings[outputIndexes[j]];
            if (String.IsNullOrEmpty(vm.Error))
            {
              errorFlag = true;
              vm.Error = s;
            }
          }
          GSE.Logger.LogInfo("OPC UA",s);
        }
        return errorFlag;
      }

      // The continue flag skips all time checks and exchanges Dynamic mappings right away.
      if (sumoControl.SumoContinue)
      {
        io_communication((int)IOTypeCode.Dynamic);
        return;
      }
      // Without a time tag there is no clock to pace against, so only the continue path exchanges
      // data.
      if (_fullTimeInfo.Identifiers == null)
      {
        return;
      }
      err = OpcUaWrapper.Read(_opcClient, _fullTimeInfo);
      if (err != null)
      {
        LogCommError(err,_fullTimeInfo);
        return;
      }
      // Used as a millisecond interval when _nextSimTime is advanced below. Int64.Parse throws if
      // the text is not an integer.
      string dataCommText = GSE.Engine.Core.CSumo_Var_Get("Sumo__DataComm");
      if (String.IsNullOrEmpty(dataCommText))
      {
        return; // unable to communicate with server time interval
      }
      Int64 dataCommValue = Int64.Parse(dataCommText);
      string timeText = GSE.Engine.Core.CSumo_Var_Get("Sumo__Time");
      if (String.IsNullOrEmpty(timeText))
      {
        return;
      }

      // Zero marks the simulation start. The final log line shows this value divided by 1000.
      Int64 timeValue = Int64.Parse(timeText);
      simTime         = DateTime.MinValue;
      // At the start, the given StartTime takes precedence over the server clock. Parameter
      // mappings are exchanged once, and the due time is reset to the start, so the first Dynamic
      // exchange waits one interval past it.
      if (timeValue == 0)
      {
        if (StartTime != DateTime.MinValue)
        {
          simTime = StartTime;
          GSE.Logger.LogInfo("OPC UA", "Simulation expected to start at " + simTime.ToString(CultureInfo.InvariantCulture));
        }
        else if (_fullTimeInfo.Identifiers != null)
        {
          simTime = time_from(_fullTimeInfo);
        }
        else
        {
          return;
        }
        io_communication((int)IOTypeCode.Parameter);
        _nextSimTime = simTime;
      }
      else if (_fullTimeInfo.Identifiers !=  null)
      {
        simTime = time_from(_fullTimeInfo);
      }
      else
      {
        return;
      }

      // MinValue means time_from failed or no time was available, so the cycle is skipped without
      // waiting.
      if (simTime == DateTime.MinValue)
      {
        return;
      }
      // For example, starting at time T with a DataComm of 1000 makes the first wait last until T
      // plus one second, the next until T plus two seconds, and so on.
      _nextSimTime = _nextSimTime.AddMilliseconds(dataCommValue);
      GSE.Logger.LogInfo("OPC UA", $"DataComm Start, OPC server time: {simTime.ToString(CultureInfo.InvariantCulture)}, waiting until: {_nextSimTime.ToString(CultureInfo.InvariantCulture)}.");
      if (!poll_opc_server())
      {
        return;
      }

      // update output and input
      var dbgTimer = new System.Diagnostics.Stopwatch();
      dbgTimer.Start();
      io_communication((int)IOTypeCode.Dynamic);
      dbgTimer.Stop();
      GSE.Logger.LogInfo("OPC UA", $"DataComm End, OPC communication duration: {dbgTimer.ElapsedMilliseconds}ms, Sumo simulation time: {timeValue/1000}");
    }

    /// <summary>
    /// Logs the tags of the failed request together with the wrapper's message; a null error logs
    /// nothing.
    /// </summary>
    private void LogCommError(IError err, OpcInfo info)
    {
      if (err == null)
      {
        return;
      }
      GSE.Logger.LogInfo("OPC UA","Error reading tag(s): " + String.Join(", ",info.Identifiers));
      GSE.Logger.LogInfo("OPC UA", err.Error());
    }

    /// <summary>
    /// Indexes 0 and 1 follow the identifier order built in Init. A tag with bad status leaves the
    /// SumoControl default for that field. A good status with a value Convert cannot handle throws.
    /// </summary>
    private SumoControl ToSumoControl(OpcInfo info)
    {
      var target = new SumoControl();
      if (!OpcUaWrapper.IsBadStatus(info.StatusCodes[0]))
      {
        target.FastModeMultiplier = Convert.ToDouble(info.Values[0]);
      }

      if (!OpcUaWrapper.IsBadStatus(info.StatusCodes[1]))
      {
        target.SumoContinue = Convert.ToBoolean(info.Values[1]);
      }

      return target;
    }

    /// <summary>
    /// HasMappingError may be set from the engine callback, so the event is raised through the main
    /// form's Invoke when called off the UI thread. _mainform is set in GUILoaded, which therefore
    /// has to run first.
    /// </summary>
    private void NotifyPropertyChanged(string propertyName)
    {
      if (_mainform.InvokeRequired)
      {
        _mainform.Invoke((MethodInvoker)(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName))));
        return;
      }
      
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
