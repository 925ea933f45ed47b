/*
 * Supplies the identifying column of an output table, naming the variable behind each OutputRow.
 * One shared instance serves every table. The header key follows the global VariableIdentifier
 * setting, the cell text prefers the row's own FormattedName over the variable's, and the tooltip
 * shows the variable's symbol.
 */
using Sumo.Engine;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.TableViews.OutputDescriptors
{
    internal class SymbolDescriptor : DescriptorBase<OutputRow>
    {
        public static SymbolDescriptor Instance = new SymbolDescriptor();

        private SymbolDescriptor() : base()
        {

        }

        public override string Title
        {
            get
            {
                // Returns a translation key, not translated text; the Name setting picks the name
                // header, and any other setting picks the symbol header.
                switch (SumoSettings.GUISettings.VariableIdentifier)
                {
                    case SumoSettings.VarIdentifier_e.Name:
                        return "@TR_TABLEVIEW_HEADER_NAME";
                    default:
                        return "@TR_TABLEVIEW_HEADER_SYMBOL";
                }
            }
        }

        public override string GetStringValue(OutputRow parameter, IFormatter format, IUnitConverter conv)
        {
            // An empty FormattedName counts as absent; with neither a row name nor a variable the
            // cell shows N/A.
            if (!string.IsNullOrEmpty(parameter.FormattedName))
            {
                return parameter.FormattedName;
            }
            if (parameter.Variable != null)
            {
                return parameter.Variable.FormattedName;
            }
            return "N/A";
        }

        public override int AutoSizeColumnMinWidth
        {
            get { return 20; }
        }

        /// <summary>
        /// Rows without a variable get an empty tooltip.
        /// </summary>
        public override string GetToolTip(OutputRow parameter)
        {
            if (parameter.Variable == null)
                return string.Empty;

            return parameter.Variable.Symbol;
        }
    }
}
