/*
 * Describes one model variable owned by a SumoCore and fetches its unit and size lazily. The unit
 * is asked from the owner on the first read after a model has loaded and is then cached. Size
 * tracking runs as a cycle: FixSize accepts the current size, and GetSizeChanged compares one
 * fresh read against that accepted size and caches the answer until the next FixSize.
 */
using System;
using System.Diagnostics;

namespace AlriBex
{
    /// <summary>
    /// Contains all info about variables.
    /// </summary>
    [DebuggerDisplay("{Name} - {FullName}")]
    public class Variable
    {
        public Variable(SumoCore owner)
        {
            Owner = owner;
        }

        public string Unit
        {
            get
            {
                if (_unitfilled)
                    return _unit;
                else
                {
                    // Before the model reaches Loaded, '?' is returned without caching, so a later
                    // read asks the owner again.
                    if (Owner.ModelLoaded < ModelLoadedStatus.Loaded)
                        return "?";

                    _unit = Owner.GetUnit(this);
                    _unitfilled = true;
                    return _unit;
                }
            }
            set
            {
                _unit = value;
                _unitfilled = true;
            }
        }

        /// <summary>
        /// Name of another variable whose value gives this variable's size. An empty name means a
        /// scalar of size 1.
        /// </summary>
        public string DimensionVariable { get; set; } = "";
        public int Size { get; set; } = 1;
        public int OldSize { get; set; } = 1;
        public int IntType { get; set; }
        public CType_e Type { get; set; }
        public int ArrayIndex { get; set; }
        public int NameIndex { get; set; }
        public string FullName { get; set; }
        public string Name { get; set; }
        public string FormattedName { get; set; }
        public SumoCore Owner { get; set; }

        /// <summary>
        /// Accepts the current Size as OldSize.
        /// </summary>
        public void FixSize()
        {
            _sizeChanged = false;
            _alreadyCheckedSize = false;
            OldSize = Size;
        }

        /// <summary>
        /// Did the size of the variable change since the last call to FixSize?
        /// </summary>
        /// <returns></returns>
        public bool GetSizeChanged()
        {
            if (_sizeChanged)
                return true;

            // After one unchanged check, later calls return false without reading again until
            // FixSize. With OldSize 3 and a dimension value of 5, the first call sets Size to 5
            // and returns true, and calls keep returning true until FixSize makes OldSize 5.
            if (_alreadyCheckedSize)
                return false;

            // The comparison is against OldSize, the value accepted by FixSize.
            int temp = OldSize;

            _sizeChanged = GetCurrentSize() != temp;
            _alreadyCheckedSize = true;

            return _sizeChanged;
        }

        /// <summary>
        /// Calls CSumo_Var_Get.
        /// </summary>
        public int GetCurrentSize()
        {
            if (string.IsNullOrEmpty(DimensionVariable))
                return 1;
            try
            {
                // Updates Size as a side effect. If the read or the conversion fails, 1 is
                // returned and Size keeps its previous value.
                Size = Convert.ToInt32(Owner.CSumo_Var_Get(DimensionVariable));
                return Size;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        private string _unit = "?";
        private bool _unitfilled = false;
        private bool _sizeChanged = false;
        private bool _alreadyCheckedSize = false;
    }
}
