/*
 * Supplies the variable column for an ObjFunTab's entries. Row 0 is the translated header and row
 * i shows the formatted name that entry i-1's Reference computes, so the column has one row more
 * than there are entries.
 */
using SumoGUITools.LightControls;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.ObjFuns {
	class ObjFunVariableColumn : ITimeTableColumn {
		private ObjFunTab Parent;
		public int ITTC_Count {
			get {
				return Parent.Entries.Count + 1;
			}
		}
		public ObjFunVariableColumn (ObjFunTab parent) {
			Parent = parent;
		}

		public string ITTC_ColumnWidthIndicator() {
			int biggest = 0;
			string result = "";
			// Walks the header and every entry row and keeps the first longest string as the width
			// sample.
			for (int i = 0; i <= Parent.Entries.Count; i++) {
				string s = ITTC_GetString (i);
				if (s.Length > biggest) {
					result = s;
					biggest = s.Length;
				}
			}
			return result;
		}

		public string ITTC_GetString (int index) {
			if (index == 0)
				return LanguageSupport.Instance().Translate("@TR_OBJFUN_HEADER_VARIABLE");
			return Parent.Entries[index - 1].Reference.ComputeFormattedName();
		}

		public CellStyle ITTC_GetStyle (TimeTable t, int index) {
			if (index == 0)
				return t.HeaderStyle;
			return t.NormalStyle;
		}
	}
}
