/*
 * Supplies the function column of the objective-function table: a translated header in row 0, then
 * each entry's translated function string. The row count is the entry count plus the header row,
 * so three entries give four rows.
 */
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using AlriBex;
using Sumo.Support.Conversion;
using SumoGUITools.LightControls;


namespace Sumo.GUI.Charts.ObjFuns
{
    class ObjFunFunctionColumn : ITimeTableColumn
    {
        private ObjFunTab Parent;


        public int ITTC_Count
        {
            get { return Parent.Entries.Count + 1; }
        }

        public ObjFunFunctionColumn(ObjFunTab parent)
        {
            Parent = parent;
        }

        public string ITTC_ColumnWidthIndicator()
        {
            int _longest = 0;
            string _ret = "";
            // The bound uses <= because row 0 is the header. With no entries, only the header
            // string is measured.
            for (int i = 0; i <= Parent.Entries.Count; i++)
            {
                string here = ITTC_GetString(i);
                if (here.Length > _longest)
                {
                    _ret = here;
                    _longest = here.Length;
                }
            }
            return _ret;
        }

        public string ITTC_GetString(int index)
        {
            if (index == 0)
                return LanguageSupport.Instance().Translate("@TR_OBJFUN_HEADER_FUNCTION");
            return LanguageSupport.Instance().Translate(Parent.Entries[index - 1].FunctionString);
        }

        public CellStyle ITTC_GetStyle(TimeTable t, int index)
        {
            return (index == 0 ? t.HeaderStyle : t.NormalStyle);
        }
    }
}
