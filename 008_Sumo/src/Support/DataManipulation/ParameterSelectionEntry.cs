/*
 * Records a selected Parameter with its process unit's identifier and its model, using
 * int.MinValue to mean "no unit" and null to mean "no model". HasProcUnit and HasModel test these
 * markers, and ParameterSelection.UpdateSelection chooses its lookup from them.
 */
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Sumo.Logic.Models;

namespace Sumo.Support.DataManipulation {
    class ParameterSelectionEntry {
        public int ProcessUnitID = int.MinValue;
        public Parameter Parameter;
        public bool Enabled = true;
        public Model Model;

        public bool HasProcUnit {
            get {
                return ProcessUnitID != int.MinValue;
            }
        }

        public bool HasModel {
            get {
                return Model != null;
            }
        }

        public ParameterSelectionEntry(Parameter parameter, ProcUnit pu,  Model m) {
            Parameter = parameter;
            // A real unit whose Identifier equals int.MinValue would read as having no unit.
            ProcessUnitID = pu == null ? int.MinValue : pu.Identifier;
            Model = m;
        }

        public override string ToString() {
            return string.Format("{0} {1} {2}", ProcessUnitID, HasModel, Parameter.ToSafeString());
        }
    }
}
