/*
 * Supplies the error column of the objective-function table. Row 0 is a header that shows the
 * tab's accumulated value to three decimals. Each later row shows one entry's weighted error. Rows
 * map to the tab's Entries list shifted by one, and the row count is read from that list each
 * time.
 */
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using AlriBex;
using Sumo.Support.Conversion;
using SumoGUITools.LightControls;


namespace Sumo.GUI.Charts.ObjFuns
{
    class ObjFunErrorColumn : ITimeTableColumn
    {
        private ObjFunTab Parent;


        public int ITTC_Count
        {
            get { return Parent.Entries.Count + 1; }
        }

        public ObjFunErrorColumn(ObjFunTab parent)
        {
            Parent = parent;
        }

        public string ITTC_ColumnWidthIndicator()
        {
            int _longest = 0;
            string _ret = "";
            // Walks the header and every entry row. Only a strictly longer string replaces the
            // current pick, so on a tie the earlier row wins.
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
                return LanguageSupport.Instance().Translate("@TR_OBJFUN_HEADER_ERROR", DecimalFormatter.Format(Parent.LastAccumulatedValue,3));
            // The entry is Entries[index - 1]: for example, index 2 reads Entries[1]. Its last
            // error times its weight is rounded to its reference's preferred decimals.
            return DecimalFormatter.Format(Parent.Entries[index - 1].LastError * Parent.Entries[index - 1].Weight, Parent.Entries[index - 1].Reference.PreferredDecimals);
        }

        public CellStyle ITTC_GetStyle(TimeTable t, int index)
        {
            return (index == 0 ? t.HeaderStyle : t.NormalStyle);
        }
    }
}
