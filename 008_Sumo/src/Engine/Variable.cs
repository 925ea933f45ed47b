/*
 * Describes one engine variable: its type, names and indices, a unit fetched lazily through an
 * IUnitProvider, and, for real arrays, a size read from a dimension variable of the loaded core.
 */
using System;
using System.Collections.Generic;
using Sumo.Support.DataManipulation;
using Sumo.Engine.Interfaces;

namespace Sumo.Engine
{
    class Variable
    {
        private bool _unitfilled = false;
        private IUnitProvider _proxy = null;
        private List<int> _sizes = new List<int>();
        string _unit = "?";

        /// <summary>
        /// Caches the provider's unit on the first read after the model is loaded. Reads before
        /// that return "?" without caching, so a later read still asks. Setting a unit overrides
        /// the cache and fixes its value.
        /// </summary>
        public string InCodeUnit
        {
            get
            {
                if (_unitfilled)
                    return _unit;
                if (GSE.Engine.Core.ModelLoaded < ModelLoadedStatus.Loaded)
                    return "?";
                _unit = _proxy.GetUnit(this);
                _unitfilled = true;
                return _unit;
            }
            set
            {
                _unit = value;
                _unitfilled = true;
            }
        }
        public int intType { get; set; }
        public CType_e Type { get; set; }

        public int ArrayIndex { get; set; }
        public int NameIndex { get; set; }

        public string FullName { get; set; }
        public string Name { get; set; }
        public string FormattedName { get; set; }

        public Parameter Parameter { get; set; }

        public string DimensionVariable { get; set; }
        public int DimensionIndex { get; set; } = -1;

        /// <summary>
        /// Scalars and reads before load give 1. DimensionIndex is resolved once from
        /// DimensionVariable and then kept; any exception, such as a missing variable name, also
        /// gives 1.
        /// </summary>
        public int GetCurrentSize()
        {
            if (Type != CType_e.REALARRAY)
                return 1;

            if (GSE.Engine.Core.ModelLoaded < ModelLoadedStatus.Loaded)
                return 1;

            try
            {
                if (DimensionIndex < 0)
                    DimensionIndex = GSE.Engine.Core.Variables[DimensionVariable].ArrayIndex;
                return (int)GSE.Engine.Core.CSumo_Var_Get_Int_Pos(DimensionIndex);
            }
            catch (Exception)
            {
                return 1;
            }
        }

        public Variable(IUnitProvider proxy)
        {
            _proxy = proxy;
            Parameter = null;
            DimensionVariable = "";
        }
    }


}
