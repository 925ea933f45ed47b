/*
 * Models one port of a process unit. A port has a phase, an input/output kind, the pipes attached
 * to it, a GUI position on a 0..100 scale of the unit's box and derived display names. SetGUIPos
 * stores that position and the outward direction. GetAbsolutePosition then maps the position into
 * drawing coordinates for a unit centred on a point, applying quarter-turn rotations and
 * mirroring. ConIOString gives short text labels for the input/output kind.
 */
using System;
using System.Drawing;

using SumoGUITools.Support;
using AlriBex.Support;

using Sumo.Support;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;

namespace Sumo.Logic.Plants
{

    internal static class ConIOString
    {
        /// <summary>
        /// Gives "inp" or "out" for the two named kinds; any other value falls back to the enum's
        /// own name.
        /// </summary>
        public static String ToStr(ConIO c)
        {
            switch (c)
            {
                case ConIO.Inp:
                    return "inp";
                case ConIO.Outp:
                    return "out";
                default:
                    return c.ToString();
            }
        }
    }

    ///<summary>
    ///Represents a connector. The gui-positions start from lower-left going clock-wise.
    ///<summary>
internal class Connector
{
    #region [Nice&Close]Properties
    ProcUnit _owner;
    public ProcUnit Owner
    {
      get { return _owner; }
      set
      {
        _owner = value;
      }
    }
    /// <summary>
    /// The pipes attached to this port; IsOpenForConnection and both piped-name properties decide
    /// by its count.
    /// </summary>
    EventfulList<Pipe> _pipes = new EventfulList<Pipe>();
    /// <summary>
    /// Phase is backed by _atype, which the constructor fills from its atype argument.
    /// </summary>
    public String Phase
    {
      get { return _atype; }
      set
      {
        _atype = value;
      }
    }

    ConIO _ctype;
    public ConIO CType
    {
      get { return _ctype; }
      set
      {
        _ctype = value;
      }
    }
    ///<summary> Position in percent / 100.<SEE ALSO="SumoGUITools.Support.Vector2D"><summary>
    public Vector2D GUIPos
    {
      get { return (Vector2D)_guipos; }
    }
    public EventfulList<Pipe> Pipes
    {
      get { return _pipes; }
    }
    public String TranslatedName
    {
      get
      {
        // The translation key is built from the upper-cased original name, so port "in1" looks up
        // "@TR_PROCUNIT_PORT_IN1". A result still starting with "@" counts as untranslated, and
        // the original name is shown instead.
        String ret = LanguageSupport.Instance().Translate("@TR_PROCUNIT_PORT_" + OriginalName.ToUpperInvariant());
        if (ret.StartsWith("@"))
          return OriginalName;
        return ret;
      }
    }

    public String TranslatedPipedName
    {
      get
      {
        // With exactly one pipe, the port shows that pipe's label (when pipe labels are visible
        // and the label is non-empty) or else the pipe's name. With zero or several pipes it shows
        // its own translated name.
        if (Pipes.Count == 1)
        {
          if (SumoSettings.WorkingTableSettings.PipeLabelVisible && !String.IsNullOrEmpty(Pipes[0].Label))
            return Pipes[0].Label;
          else
            return Pipes[0].Name;
        }
        else
        {
          return TranslatedName;
        }
      }
    }
    public String PipedName
    {
      get
      {
        // With zero or several pipes the name is the owner's computed name followed by the port
        // name; with one pipe it is the pipe's computed name.
        if (Pipes.Count != 1) 
          return Owner.CalculatedSumoName + _name;
        return Pipes[0].CalculatedSumoName;
      }
    }

    public String OriginalName { get; private set; }
    
    ///<summary> Absolute position in mm.<summary>
    public Vector2D AbsPos { get; set; }
    public Vector2D Direction { get; private set; }
    public String ImageEntry { get; set; }
    public int ImageSize { get; set; }
    public bool Rule_EnergyMode { get; set; }
    public String PositionString { get; set; }
    public ProcUnitType ProcUnitType
    {
      get
      {
        // Energy-mode ports always report Energy. Other ports take the type from the owner's
        // MultiPU, so Owner and Owner.Shared.MultiPU must be set before this is read.
        if (!Rule_EnergyMode)
          return Owner.Shared.MultiPU.ProcUnitType;
        return ProcUnitType.Energy;
      }
    }
    #endregion

    #region privates
    String _atype = "";
    /// <summary>
    /// The stored GUI position, which GUIPos hands out as a Vector2D.
    /// </summary>
    PointF _guipos = new PointF(0, 0);
    #endregion

    String _name = "";
    ///<summary>Creates a connector.<summary> 
    public Connector(ProcUnit owner, String name, String atype, ConIO ctype, String imEntry, int imSize)
    {
        _owner = owner;
        _atype = atype;
        _ctype = ctype;
        _name = name;
        ImageEntry = imEntry;
        ImageSize = imSize;
        // OriginalName keeps the constructor name; it builds translation keys, and
        // MultiProcessUnit matches ports across units by it.
        OriginalName = _name;
    }

    public void SetGUIPos(float x, float y, Vector2D dir)
    {
      _guipos.X = x;
      _guipos.Y = y;
      // When dir is within 0.1 of zero, the direction is derived from whichever axis lies farther
      // from the centre value 50. For example, (90, 40) is 40 off in x and 10 off in y, giving
      // +UnitX; (50, 5) gives -UnitY. A tie picks the Y axis.
      if (dir.CloseEnough(Vector2D.Null, 0.1f))
        if (Math.Abs(x - 50) > Math.Abs(y - 50))
          Direction = x >= 50 ? Vector2D.UnitX : -1 * Vector2D.UnitX;
        else
          Direction = y >= 50 ? Vector2D.UnitY : -1 * Vector2D.UnitY;
      else
        Direction = dir;
    }


    public override string ToString()
    {
        return _name;
    }

    ///<summary>Calculate the absolute position of the connector.<summary>
    public PointF GetAbsolutePosition(float cx, float cy, float w, float h, int rotates = 0, bool mirrorH = false, bool mirrorV = false)
    {
      PointF ret;
      ret = new PointF();
      // x and y start at the top-left corner of the w-by-h box centred on (cx, cy); for odd
      // rotations w and h swap roles because the box is turned.
      float x = cx - w / 2;
      float y = cy - h / 2;
      if (rotates % 2 == 1)
      {
        x = cx - h / 2;
        y = cy - w / 2;
      }

      // Mirroring moves the origin to the opposite edge and negates the extent, so the formulas
      // below measure back from that edge.
      if (mirrorH)
      {
        if ((rotates % 2) == 0)
          x += w;
        else
          y += w;
        w = -w;
      }

      if (mirrorV)
      {
        if ((rotates % 2) == 0)
          y += h;
        else
          x += h;
        h = -h;
      }
      // Only rotations 0..3 are handled; any other value returns (0, 0). Example, case 0: with
      // cx=100, cy=50, w=40, h=20 and GUIPos (25, 100), x=80 and y=40, so the result is (80+10,
      // 40+20) = (90, 60).
      switch (rotates)
      {
        case 3:
          ret.X = x + h * GUIPos.Y / 100;
          ret.Y = y + w - w * GUIPos.X / 100;
          break;
        case 2:                                                          
          ret.X = x + w - w * GUIPos.X / 100;
          ret.Y = y + h - h * GUIPos.Y / 100;
          break;
        case 1:
          ret.X = x + h - h * GUIPos.Y / 100;
          ret.Y = y + w * GUIPos.X / 100;
          break;
        case 0:
          ret.X = x + w * GUIPos.X / 100;
          ret.Y = y + h * GUIPos.Y / 100;
          break;
      }
      return ret;
    }


    ///<summary>
    ///Returns this connectors state.
    ///<summary>
    public bool IsOpenForConnection()
    {
      // An input accepts any number of pipes; an output is open only while no pipe is attached.
      return (CType == ConIO.Inp) || (Pipes.Count == 0);
    }
  }
}
