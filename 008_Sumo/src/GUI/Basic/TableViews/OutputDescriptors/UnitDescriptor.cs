/*
 * Supplies the unit column of an output table and lets the user switch a row's display unit. The
 * single shared instance reads and writes OutputRow.CurrentUnit, which the value columns of the
 * same row then use when converting from the in-code unit. Combo box entries are translated unit
 * names, so SetStringValue maps the chosen text back to a raw unit by translating each candidate
 * again and comparing.
 */
using System;
using System.Collections.Generic;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.TableViews.Interfaces;
using static Sumo.Support.DataManipulation.Constants;

namespace Sumo.GUI.Basic.TableViews.OutputDescriptors
{
    internal class UnitDescriptor : DescriptorBase<OutputRow>
    {
        public static readonly UnitDescriptor Instance = new UnitDescriptor();

        private UnitDescriptor() : base()
        {
            ColumnWidth = 80;
            ShowComboBox = true;
        }


        public bool ShowComboBox { get; set; }
     
        public override string Title
        {
            get
            {
                return "@TR_TABLEVIEW_HEADER_UNIT";
            }
        }

        /// <summary>
        /// Follows ShowComboBox, so turning that flag off makes the column plain text.
        /// </summary>
        public override ColumnType ColumnType
        {
            get
            {
                if (ShowComboBox)
                {
                    return ColumnType.ComboBox;
                }
                else
                {
                    return ColumnType.Text;
                }
            }
        }

        public override bool Editable
        {
            get
            {
                return false;
            }
        }

        public override string GetStringValue(OutputRow parameter, IFormatter format, IUnitConverter conv)
        {
            // The marker !!SystemDefault!! is replaced by the converter's current unit for the
            // row's in-code unit before display.
            String myunitRaw = parameter.CurrentUnit == "!!SystemDefault!!" ? conv.GetCurrentUnitForInCodeUnit(parameter.InCodeUnit) : parameter.CurrentUnit;
            // The cleaned unit name serves as its own translation key and falls back to itself
            // when no translation exists.
            String myunit = UnitConversion.RemoveUnknown(myunitRaw);
            return LanguageSupport.Instance().TranslateEntryWithDefault(myunit, myunit);
        }

        public override List<string> GetComboBox(OutputRow parameter, IUnitConverter conv)
        {
            List<String> returner = new List<string>();
            

            foreach (String unitRaw in conv.GetAvailableConversions(parameter.InCodeUnit))
            {
                returner.Add(LanguageSupport.Instance().TranslateEntryWithDefault(unitRaw, unitRaw));
            }

            // The system default entry is offered only when more than one unit is available; with
            // a single conversion the list holds just that one translated unit.
            if (returner.Count > 1)
            {
                returner.Insert(0, LanguageSupport.Instance().Translate("@TR_UNITCONVERSION_SYSTEMDEFAULT"));
            }
            return returner;
        }

        public override SetEvent SetStringValue(OutputRow parameter, IFormatter format, IUnitConverter conv, String value)
        {
            // Picking system default stores the "!!SystemDefault!!" marker.
            if (value == LanguageSupport.Instance().Translate("@TR_UNITCONVERSION_SYSTEMDEFAULT"))
            {
                parameter.CurrentUnit = "!!SystemDefault!!";
            }
            else
            {
                // Matching is by translated text, so when two units translate alike the first one
                // wins; if nothing matches, CurrentUnit stays unchanged.
                List<String> axes = conv.GetAvailableConversions(parameter.InCodeUnit);
                for (int i = 0; i < axes.Count; i++)
                {

                    if (LanguageSupport.Instance().TranslateEntryWithDefault(axes[i], axes[i]) == value)
                    {
                        parameter.CurrentUnit = axes[i];
                        break;
                    }
                }
            }
            // UnitChanged is returned even when no unit matched.
            return SetEvent.UnitChanged;
        }
    }
}
