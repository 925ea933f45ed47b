/*
 * Converts values between the units they are stored in (in-code units) and display units chosen
 * per unit system. Each Conversion is a linear map: display value = native × Factor + Constant.
 * Conversions are indexed by in-code unit and target label in _byunit, and by in-code unit and
 * system name in _bysystem. The "!!SystemDefault!!" target resolves through that second table and
 * CurrentUnitSystem. The constructor seeds day, millisecond and Celsius conversions, while Add
 * registers further ones and gives each new system an hours or days display for milliseconds.
 */
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Sumo.Support.Conversion
{

    class UnitConverter:IUnitConverter
    {

        /// <summary>
        /// One linear mapping from an in-code unit to a display label. ConvertToNative needs a
        /// nonzero Factor, and the parameterless constructor leaves it at 0.
        /// </summary>
        public class Conversion
        {
            public string InCodeUnit;
            public string CurrentUnit;
            public string System;
            public double Factor;
            public double Constant;

            /// <summary>
            /// For example, °C to F: 100 × 1.8 + 32 = 212.
            /// </summary>
            public virtual double ConvertFromNative(double native)
            {
                return native * Factor + Constant;
            }

            /// <summary>
            /// Inverse of ConvertFromNative: (212 − 32) / 1.8 = 100.
            /// </summary>
            public virtual double ConvertToNative(double value)
            {
                return (value - Constant) / Factor;
            }

            /// <summary>
            /// Constant stays 0 here. It must be set separately for offset units, as the
            /// constructor does for Fahrenheit.
            /// </summary>
            public Conversion(string native, string unit, string system, double factor)
            {
                this.InCodeUnit = native;
                this.CurrentUnit = unit;
                this.System = system;
                this.Factor = factor;
            }

            public Conversion()
            {

            }

            /// <summary>
            /// Copies all five fields. GetConversion returns the stored instances themselves, so a
            /// copy is needed to change one without altering the table.
            /// </summary>
            public Conversion Clone()
            {
                return new Conversion() { InCodeUnit = this.InCodeUnit, CurrentUnit = this.CurrentUnit,
                    System = this.System, Factor = this.Factor, Constant = this.Constant };
            }
        }

        #region data
        /// <summary>
        /// Maps an in-code unit and a system name to the Conversion that system displays.
        /// GetCurrentUnitForInCodeUnit reads it.
        /// </summary>
        private Dictionary<string, Dictionary<string, Conversion>> _bysystem = new Dictionary<string, Dictionary<string, Conversion>>();
        /// <summary>
        /// Maps an in-code unit and a target label to a Conversion. This is the table every
        /// conversion lookup uses.
        /// </summary>
        private Dictionary<string, Dictionary<string, Conversion>> _byunit = new Dictionary<string, Dictionary<string, Conversion>>();
        /// <summary>
        /// Unit labels passed to Add, measured by GetWidestUnit. The built-in labels from the
        /// constructor are not in it.
        /// </summary>
        private HashSet<string> _allunits = new HashSet<string>();

        public static readonly UnitConverter MasterInstance = new UnitConverter();

        public Event CurrentUnitSystemChanged { get; private set; } = new Event(true);
        #endregion

        #region public methods and properties
        public UnitConverter()
        {
            this.UnitSystems = new List<string>();
            // The constructor registers no system under this name, so until Add registers one,
            // every in-code unit displays as itself.
            _currentsystem = "In code";
            this._byunit["d"] = new Dictionary<string, Conversion>();
            this._byunit["d"]["d"] = new Conversion("d", "d", "", 1);
            // Day-based factors: 2 d is 2 × 86400 = 172800 sec.
            this._byunit["d"]["ms"] = new Conversion("d", "ms", "", 1000 * 60 * 60 * 24);
            this._byunit["d"]["sec"] = new Conversion("d", "sec", "", 60 * 60 * 24);
            this._byunit["d"]["min"] = new Conversion("d", "min", "", 60 * 24);
            this._byunit["d"]["h"] = new Conversion("d", "h", "", 24);
            this._byunit["ms"] = new Dictionary<string, Conversion>();
            this._byunit["ms"]["msec"] = new Conversion("ms", "msec", "", 1);
            this._byunit["ms"]["ms"] = new Conversion("ms", "ms", "", 1);
            // Millisecond-based factors: 7200000 ms × 1/3600000 = 2 h.
            this._byunit["ms"]["sec"] = new Conversion("ms", "sec", "", 1.0/1000);
            this._byunit["ms"]["min"] = new Conversion("ms", "min", "", 1.0 / (1000 * 60));
            this._byunit["ms"]["h"] = new Conversion("ms", "h", "", 1.0 / (1000 * 60 *60));
            this._byunit["ms"]["d"] = new Conversion("ms", "d", "", 1.0 / (1000 * 60 * 60 * 24));
            // Left empty here. Add fills it with one entry per system, choosing ms to h or ms to
            // d.
            this._bysystem["ms"] = new Dictionary<string, Conversion>();
            this._byunit["°C"] = new Dictionary<string, Conversion>();
            this._byunit["°C"]["°C"] = new Conversion("°C", "°C", "", 1);
            // Aliases of Celsius, all with factor 1, so each converts without change.
            this._byunit["°C"]["C"] = new Conversion("°C", "C", "", 1);
            this._byunit["°C"]["Celsius"] = new Conversion("°C", "Celsius", "", 1);
            this._byunit["°C"]["Co"] = new Conversion("°C", "Co", "", 1);
            this._byunit["°C"]["oC"] = new Conversion("°C", "oC", "", 1);
            var conv = new Conversion("°C", "F", "", 1.8);
            conv.Constant = 32;
            this._byunit["°C"]["F"] = conv;
        }

        public List<string> GetAvailableConversions(string nativeunit)
        {
            List<string> retval = new List<string>();
            // Returns the registered target labels. "?" and unknown units yield a one-element list
            // holding the input.
            if (nativeunit != "?" && _byunit.ContainsKey(nativeunit))
            {
                foreach (var kv in _byunit[nativeunit])
                {
                    if (!retval.Contains(kv.Value.CurrentUnit))
                    {
                        retval.Add(kv.Value.CurrentUnit);

                    }
                }
            }
            if (retval.Count < 1)
            {
                retval.Add(nativeunit);
            }
            return retval;
        }

        public Conversion GetConversion(string nativeUnit, string targetUnit = "!!SystemDefault!!")
        {
            // The unknown unit "?" always converts with factor 1. Its CurrentUnit may then be the
            // "!!SystemDefault!!" marker itself.
            if (nativeUnit == "?")
            {
                return new Conversion() { Factor = 1, InCodeUnit = nativeUnit, CurrentUnit = targetUnit};
            }
            // Identity conversions are new objects on each call. A null unit is reported as "?" to
            // "?".
            if (nativeUnit == targetUnit || nativeUnit == null)
            {
                Conversion retval = new Conversion() { Factor = 1};
                if (nativeUnit == null)
                {
                    nativeUnit = "?";
                    targetUnit = "?";
                }
                retval.InCodeUnit = nativeUnit;
                retval.CurrentUnit = targetUnit;
                return retval;
            }
            if(targetUnit == "!!SystemDefault!!")
            {
                // The resolved label is either the in-code unit, which takes the identity branch,
                // or a label registered in _byunit.
                return GetConversion(nativeUnit, GetCurrentUnitForInCodeUnit(nativeUnit));
            }
            if (!_byunit.ContainsKey(nativeUnit))
            {
                // An unknown in-code unit or target label gives null, not an identity conversion.
                return null;
            }
            if (_byunit[nativeUnit].ContainsKey(targetUnit))
            {
                // Returns the stored instance, which is shared with every other caller.
                return _byunit[nativeUnit][targetUnit];
            }
            return null;
        }

        public bool CanConvert(string nativeunit, string tounit)
        {
            // Always true, even for unknown units, matching GetConversion's fallback to the unit
            // itself for the system default.
            if(tounit == "!!SystemDefault!!")
            {
                return true;
            }
            if (nativeunit == tounit)
            {
                return true;
            }
            if (!_byunit.ContainsKey(nativeunit))
            {
                return false;
            }
            return _byunit[nativeunit].ContainsKey(tounit);
        }

        string _currentsystem = "";
        public string CurrentUnitSystem
        {
            get
            {
                return _currentsystem;
            }
            set
            {
                // There is no check against UnitSystems and no equality test, so every assignment
                // raises CurrentUnitSystemChanged.
                _currentsystem = value;
                CurrentUnitSystemChanged.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Systems listed in the order Add first saw them.
        /// </summary>
        public List<string> UnitSystems {get; private set;}
        



        public string GetCurrentUnitForInCodeUnit(string nativeunit)
        {
            // Falls back to the in-code unit when it has no system table or the current system has
            // no entry for it.
            if (nativeunit == "?" || !_bysystem.ContainsKey(nativeunit) ||  !_bysystem[nativeunit].ContainsKey(_currentsystem))
            {
                return nativeunit;
            }
            return _bysystem[nativeunit][_currentsystem].CurrentUnit;
        }

        /// <summary>
        /// Registers a target unit under a native unit and a system. Re-adding the same label is
        /// allowed only with the same factor. Constant is 0 unless the label already carries one.
        /// </summary>
        public void Add(string nativeunit, string system, string unit, double factor)
        {
            Conversion c = new Conversion();
            c.Factor = factor;
            c.InCodeUnit = nativeunit;
            c.System = system;
            c.CurrentUnit = unit;
            if (!_byunit.ContainsKey(nativeunit))
            {
                _byunit[nativeunit] = new Dictionary<string, Conversion>();
            }
            if (!_bysystem.ContainsKey(nativeunit))
            {
                _bysystem[nativeunit] = new Dictionary<string, Conversion>();
            }
            // For example, Add("°C", "Imperial", "F", 1.8) keeps the constructor's Constant 32.
            // The factors are compared as exact doubles.
            if (_byunit[nativeunit].ContainsKey(unit) && _byunit[nativeunit][unit].Factor != c.Factor)
            {
                throw new System.InvalidOperationException(unit +" unit is added more than once to native unit " + nativeunit +"with different factors");
            }
            if (_byunit[nativeunit].ContainsKey(unit))
            {
                c.Constant = _byunit[nativeunit][unit].Constant;
            }
            // Both tables point at the same object. A later Add for the same system overwrites
            // that system's choice.
            _byunit[nativeunit][unit] = c;
            _bysystem[nativeunit][system] = c;
            _allunits.Add(nativeunit);
            _allunits.Add(unit);
            // On a system's first appearance, milliseconds get a display unit for it: names
            // containing "in hour" in any case use hours, and others use days. For nativeunit "ms"
            // this replaces the entry just stored for that system.
            if (!UnitSystems.Contains(system))
            {
                UnitSystems.Add(system);
                _bysystem["ms"][system] = (system.ToLowerInvariant().Contains("in hour")) ? _byunit["ms"]["h"] : _byunit["ms"]["d"];
            }
        }

        public double ToInCode(double value, string sourceUnit, string nativeUnit)
        {
            if (sourceUnit == nativeUnit)
            {
                return value;
            }
            if(sourceUnit == "!!SystemDefault!!")
            {
                return ToInCode(value, this.GetCurrentUnitForInCodeUnit(nativeUnit), nativeUnit);
            }
            // Unregistered units throw KeyNotFoundException here, unlike the FormatException from
            // FromInCode. For example, 212 from "F" to "°C" gives 100.
            var conv = _byunit[nativeUnit][sourceUnit];
            return conv.ConvertToNative(value);            
        }

        public double FromInCode(double value, string targetUnit, string inCodeUnit)
        {
            if (targetUnit == inCodeUnit)
            {
                return value;
            }
            if (targetUnit == "!!SystemDefault!!")
            {
                return this.FromInCode(value, this.GetCurrentUnitForInCodeUnit(inCodeUnit), inCodeUnit);
            }
            // Unknown units throw FormatException with both names in the message. "?" gets no
            // special handling here.
            if (!_byunit.ContainsKey(inCodeUnit))
            {
                throw new FormatException(string.Format("Native unit '{0}' does not exists (tried to convert to '{1}'", inCodeUnit, targetUnit));
            }
            if (!_byunit[inCodeUnit].ContainsKey(targetUnit))
            {
                throw new FormatException(string.Format("DEBUG Target Unit '{0}' does not exist (tried to convert from '{1}'", targetUnit, inCodeUnit));
            }
            // For example, 7200000 in "ms" to "h" gives 2.
            return _byunit[inCodeUnit][targetUnit].ConvertFromNative(value);
        }

        Dictionary<Font, int> _widest = new Dictionary<Font, int>();

        /// <summary>
        /// Returns the widest rendered width among the labels in _allunits for this font, cached
        /// per font. It is 0 when no unit has been added.
        /// </summary>
        public int GetWidestUnit(Font f)
        {
            if (_widest.ContainsKey(f))
            {
                return _widest[f];
            }
            int retval = 0;
            Size s;
            foreach(var st in _allunits)
            {
                s = TextRenderer.MeasureText(st, f);
                if (s.Width > retval)
                {
                    retval = s.Width;
                }
            }
            _widest[f] = retval;
            return retval;
        }
        #endregion
    }
}
