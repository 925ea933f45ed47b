/*
 * Supplies the value column of the objective-function table: a translated header in row 0, then
 * each entry's last value, unit-converted and formatted. Row r reads Entries[r - 1], so the row
 * count is always one more than the entry count.
 */
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using AlriBex;
using Sumo.Support.Conversion;
using SumoGUITools.LightControls;


namespace Sumo.GUI.Charts.ObjFuns
{
    class ObjFunValueColumn : ITimeTableColumn
    {
        private ObjFunTab Parent;


        public int ITTC_Count
        {
            get { return Parent.Entries.Count + 1; }
        }

        public ObjFunValueColumn(ObjFunTab parent)
        {
            Parent = parent;
        }

        public string ITTC_ColumnWidthIndicator()
        {
            int _longest = 0;
            string _ret = "";
            // Measures the header and the entries alike, and the first longest string wins. With
            // an empty list, only the header is compared.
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
                return LanguageSupport.Instance().Translate("@TR_OBJFUN_HEADER_VALUE");
            // LastValue goes to the converter's FromInCode with the entry's current and in-code
            // units. The result is rounded to the reference's preferred decimals.
            return DecimalFormatter.Format(UnitConverter.MasterInstance.FromInCode(Parent.Entries[index - 1].LastValue,
                Parent.Entries[index - 1].CurrentUnit, Parent.Entries[index - 1].InCodeUnit), Parent.Entries[index - 1].Reference.PreferredDecimals);
        }

        public CellStyle ITTC_GetStyle(TimeTable t, int index)
        {
            return (index == 0 ? t.HeaderStyle : t.NormalStyle);
        }
    }
}
