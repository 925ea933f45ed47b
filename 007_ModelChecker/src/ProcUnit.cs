/*
 * Describes a process unit with its ports, attribute lists, load state, hash and test counters,
 * and decides whether a given model may be used with it.
 */
using System.Collections.Generic;

namespace ModelChecker
{
    class ProcUnit
    {
        public string Name { get; set; }
        public string FullPath { get; set; }
        public List<Port> Inputs { get; set; }
        public List<Port> Outputs { get; set; }
        public List<string> ValidModels { get; set; }
        public List<string> InvalidModels { get; set; }
        public int TestCount { get; set; }
        public int SuccessCount { get; set; }
        public bool Loaded { get; set; }
        public string MD5 { get; set; }

        public List<Dictionary<string, Dictionary<string, string>>> list_attributes { get; set; }
        public List<Dictionary<string, Dictionary<string, string>>> list_AttributesGroup { get; set; }

        public ProcUnit()
        {
            Inputs = new List<Port>();
            Outputs = new List<Port>();
            ValidModels = new List<string>();
            InvalidModels = new List<string>();
            list_attributes = new List<Dictionary<string, Dictionary<string, string>>>();
            list_AttributesGroup = new List<Dictionary<string, Dictionary<string, string>>>();
            Loaded = false;

        }

        /// <summary>
        /// A unit that is not loaded accepts no model. A non-empty ValidModels acts as an
        /// allow-list and overrides InvalidModels entirely. Otherwise a non-empty InvalidModels
        /// acts as a deny-list, and with both lists empty every model is accepted. Matching is an
        /// exact, case-sensitive string comparison.
        /// </summary>
        public bool ValidModel(string model)
        {
            if (!Loaded)
            {
                return false;
            }

            if (ValidModels.Count>0)
            {
                return ValidModels.Contains(model);
            }

            if (InvalidModels.Count>0)
            {
                return !InvalidModels.Contains(model);
            }
            return true;
        }
    }
}
