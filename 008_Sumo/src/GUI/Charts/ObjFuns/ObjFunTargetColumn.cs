/*
 * Supplies the target column of a time table built from an ObjFunTab's entries. Row 0 holds the
 * translated header, and row i shows the cell text that entry i-1's Target produces from that
 * entry.
 */
using SumoGUITools.LightControls;
using AlriBex.Support;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.ObjFuns {
	class ObjFunTargetColumn : ITimeTableColumn {
		private ObjFunTab Parent;
		public int ITTC_Count {
			get {
				return Parent.Entries.Count + 1;
			}
		}
		public ObjFunTargetColumn (ObjFunTab parent) {
			Parent = parent;
		}

		public string ITTC_ColumnWidthIndicator() {
			int biggest = 0;
			string result = "";
			// Scans all Count rows, header included, and keeps the first string of the greatest
			// length.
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
				return LanguageSupport.Instance().Translate("@TR_OBJFUN_HEADER_TARGET");
			return Parent.Entries[index - 1].Target.GetCellText(Parent.Entries[index - 1]);
		}

		public CellStyle ITTC_GetStyle (TimeTable t, int index) {
			if (index == 0)
				return t.HeaderStyle;
			return t.NormalStyle;
		}
	}
}
