using System.Collections.Generic;
using ProcessCodeLexer;
using ProcessCodeReader;
using Utl;

namespace ProcessCodeTranslator
{
    /// <summary>
    /// Expands process code against a model without translating a plant: the code lines of a
    /// unit, a model, the plant-wide file or the system code, with their expandables
    /// ("MODEL.SV", "MODEL.PAR.Name"), sum and mul rules and attributes resolved.
    /// </summary>
    public interface ITranslateProcessCode
    {
        void SetPreprocessor(IPreProcess preProcessor);

        bool RemoveSourceCode(string fileName);

        void AddModelWithCheck(string modelId, string modelName);

        IList<SumoCode> GetModelCode(string modelName, string sheetName);

        IList<SumoCode> GetSystemCode(string sheetName);

        IList<SumoCode> GetSystemCodeExpanded(string sheetName, string modelId, string modelName, IList<SumoCode> attributes, GroupedList<SumoCode> handlings);

        IList<SumoCode> ExpandProcessUnit(string unitComponent, string modelId, string modelName, string sheetName, IList<SumoCode> attributes, GroupedList<SumoCode> handlings);

        /// <summary>
        /// The unit's expanded code lines, as group "Code".
        /// </summary>
        GroupedList<SumoCode> ExpandProcessUnitCode(string unitComponent, string modelId, string modelName, IList<SumoCode> attributes, GroupedList<SumoCode> handlings = null);

        /// <summary>
        /// The unit's expanded parameter lines, as group "Parameters".
        /// </summary>
        GroupedList<SumoCode> ExpandProcessUnitParameters(string unitName, string unitComponent, string modelId, string modelName, IList<SumoCode> attributes, GroupedList<SumoCode> handlings);

        /// <summary>
        /// The expanded lines of a sheet of the plant-wide code file; none when there is no file.
        /// </summary>
        IList<SumoCode> ExpandPlantwide(string fileName, string modelId, string modelName, string sheetName, IList<SumoCode> attributes, GroupedList<SumoCode> handlings);

        /// <summary>
        /// Expands one line: Expanded with the lines it gives, None when it names no
        /// expandable, NotFound when its expandable gives no line.
        /// </summary>
        ExpansionStatus ExpandSymbol(SumoCode codeLine, string modelId, string modelName, Rule rule, ref IList<SumoCode> expansion);

        /// <summary>
        /// The lines one line expands to whose Symbol is one of symbols (all when it is empty).
        /// </summary>
        IList<SumoCode> ExpandProperties(SumoCode codeLine, string modelId, string modelName, Rule rule, HashSet<string> symbols);
    }
}
