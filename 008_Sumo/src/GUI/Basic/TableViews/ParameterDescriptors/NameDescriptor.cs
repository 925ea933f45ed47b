/*
 * Supplies the parameter table's identifier column, which shows either the translated name or the
 * symbol according to the global VariableIdentifier setting and puts the other one in the tooltip.
 * It also offers two copy actions: the plain symbol, and a generated in-code name built through
 * HumanToAsciiConversion from the parameter's cloned-from unit, its owner unit, or the working
 * model's name.
 */
using Sumo.GUI.Basic.TableViews.Interfaces;
using AlriBex.Support;
using System.Windows.Forms;
using static Sumo.Support.DataManipulation.Constants;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.TableViews.ParameterDescriptors
{
    internal class NameDescriptor : DescriptorBase<TableViewParameter>
    {
        public static readonly NameDescriptor Instance = new NameDescriptor();

        private NameDescriptor() : base()
        {
            ColumnWidth = 150;
        }

        public override string Title
        {
            get
            {
                // Any setting other than Name falls back to the symbol header, consistent with
                // GetStringValue and GetToolTip.
                switch (SumoSettings.GUISettings.VariableIdentifier)
                {
                    case SumoSettings.VarIdentifier_e.Name:
                        return "@TR_TABLEVIEW_HEADER_NAME";
                    default:
                        return "@TR_TABLEVIEW_HEADER_SYMBOL";
                }
            }
        }


        public override string GetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv)
        {
            switch (SumoSettings.GUISettings.VariableIdentifier)
            {
                case SumoSettings.VarIdentifier_e.Name:
                    return LanguageSupport.Instance().TranslateEntryWithDefault(parameter.Name, parameter.Name);
                default:
                    return parameter.Symbol;
            }
        }

        public override string GetToolTip(TableViewParameter parameter)
        {
            switch (SumoSettings.GUISettings.VariableIdentifier)
            {
                case SumoSettings.VarIdentifier_e.Name:
                    return parameter.Symbol;
                default:
                    return LanguageSupport.Instance().TranslateEntryWithDefault(parameter.Name, parameter.Name);
            }
        }

        /// <summary>
        /// The first copy action always copies the raw symbol, whatever the identifier setting.
        /// </summary>
        public override string CopyTitle()
        {
            return LanguageSupport.Instance().Translate("@TR_INPUTSETUP_MENUITEM_COPYSYMBOL");
        }

        public override string GetCopyContent(TableViewParameter parameter, IFormatter format, IUnitConverter conv)
        {
 	        return  parameter.Symbol;
        }

        public override string Copy2Title()
        {
            return LanguageSupport.Instance().Translate("@TR_INPUTSETUP_MENUITEM_COPYINCODE");
        }


        /// <summary>
        /// Picks the base for the in-code name in this order: the unit the parameter was cloned
        /// from, with the model name prefixed to the symbol; a plant-level name when the collection
        /// has no owner unit; otherwise the owner unit itself.
        /// </summary>
        public override string GetCopy2Content(TableViewParameter parameter, IFormatter format, 
            IUnitConverter conv)
        {
            if (parameter.Tag.ClonedFrom != null)
            {
                return HumanToAsciiConversion.SumoName(parameter.Tag.ClonedFrom.ProcUnit, GSE.WorkingTable.GlobalModel.Name + "__" + parameter.Symbol, true);
            }
            else if (parameter.Tag.Collection.OwnerUnit == null)
            {
                // With model M and symbol k the text is Sumo__Plant__param__M__k, which is then
                // passed to Translate with an underscore.
                return HumanToAsciiConversion.Translate("Sumo__Plant__param__" + GSE.WorkingTable.GlobalModel.Name +
                                        "__" + parameter.Symbol, "_");
            }
            else
            {
                return HumanToAsciiConversion.SumoName(parameter.Tag.Collection.OwnerUnit, parameter.Symbol, true);
            }
        }

        public override int AutoSizeColumnMinWidth
        {
            get { return 100; }
        }

        public override bool Extendable(TableViewParameter parameter)
        {
            return false;
        }
    }
}
