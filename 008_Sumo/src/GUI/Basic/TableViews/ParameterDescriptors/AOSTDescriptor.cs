/*
 * Supplies the checkbox column of the parameter table that toggles a parameter's AOST flag. Edits
 * are rejected while the engine runs or when the parameter is an array, and ColorScheme shows
 * those same two cases as disabled, so the look matches what SetStringValue accepts. Highlighted
 * marks parameters whose value differs from the default, and the error state is read from the
 * underlying Parameter.
 */
using System;
using System.Text;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;
using AlriBex.Support;

namespace Sumo.GUI.Basic.TableViews.ParameterDescriptors
{
    internal class AOSTDescriptor : DescriptorBase<TableViewParameter>
    {
        public static readonly AOSTDescriptor Instance = new AOSTDescriptor();
        private static StringBuilder _sb = new StringBuilder();

        private AOSTDescriptor()
            : base()
        {
            ColumnWidth = 20;
        }


        public override string Title
        {
            get { return "@TR_TABLEVIEW_HEADER_AOST"; }
        }

        public override bool Editable
        {
            get { return true; }
        }

        public override bool Formatable
        {
            get { return false; }
        }

        public override bool CustomSort
        {
            get { return false; }
        }

        public override ColumnType ColumnType
        {
            get { return ColumnType.CheckBox; }
        }

        public override string GetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv)
        {
            return parameter.AOST.ToString();
        }

        public override SetEvent SetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv, string value)
        {
            //disable on arrays as it is confusing: i.e. if 7 values are selected and we click
            //it, does the AOST concern the selected fields, all fields ... ???
            if (GSE.Engine.IsRunning)
                return SetEvent.Failed;

            if (parameter.Tag.Rule.IsArray())
                return SetEvent.Failed;

            // Only a real change counts: setting the state it already has returns Failed, so the
            // caller sees no change.
            bool dres = SumoConverter.ToBool(value);
            if (dres != parameter.AOST)
            {
                parameter.AOST = dres;
                return SetEvent.Succeed;
            }
            return SetEvent.Failed;
        }

        /// <summary>
        /// For arrays, any element unequal to Default highlights the row; NaN never compares equal,
        /// so elements {1, NaN} against a default of 1 also highlight it.
        /// </summary>
        public override bool Highlighted(TableViewParameter parameter)
        {
            if (parameter.IsArray)
            {
                foreach (Double d in parameter.ArrayValues)
                {
                    if (d != parameter.Default)
                    {
                        return true;
                    }
                }
                return false;
            }

            // Written as the negation of ==, so a NaN Value or Default also counts as highlighted.
            return !(parameter.Default == parameter.Value);
        }

        public override bool Errorous(TableViewParameter parameter)
        {
            return parameter.Tag.Errorous;
        }

        public override bool Extendable(TableViewParameter parameter)
        {
            return false;
        }

        /// <summary>
        /// Uses the same two checks, in the same order, as SetStringValue.
        /// </summary>
        public override STVColorScheme ColorScheme(TableViewParameter parameter)
        {
            if (GSE.Engine.IsRunning)
                return STVColorScheme.Disabled;

            if (parameter.Tag.Rule.IsArray())
                return STVColorScheme.Disabled;

            return STVColorScheme.Normal;
        }

        public override string GetToolTip(TableViewParameter parameter)
        {
            return LanguageSupport.Instance().Translate("@TR_TABLEVIEW_TOOLTIP_AOST");
        }


    }
}
