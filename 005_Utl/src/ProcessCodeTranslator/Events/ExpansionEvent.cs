/*
 * Event payloads for the expansion, namespacing and model-code stages. ExpansionEvent and
 * NamespacingEvent carry a sheet name, the process unit being expanded and the SumoCode rows
 * produced. FullExpansionEvent omits the sheet name, and the remaining three add nothing to
 * SumoEvent.
 */
using System.Collections.Generic;
using ProcessCodeReader;
using SumoModelTranslator;

namespace ProcessCodeTranslator.Events
{
    public class ExpansionEvent : SumoEvent
    {
        public string SheetName { get; set; }

        public ProcessUnit Expandable { get; set; }

        public IEnumerable<SumoCode> Expansion { get; set; }
    }

    public class FullExpansionEvent : SumoEvent
    {
        public ProcessUnit Expandable { get; set; }

        public IEnumerable<SumoCode> Expansion { get; set; }
    }

    public class ModelCodeCreateEvent : SumoEvent
    {
    }

    public class AliasingEvent : SumoEvent
    {
    }

    public class XmlEvent : SumoEvent
    {
    }

    public class NamespacingEvent : SumoEvent
    {
        public string SheetName { get; set; }

        public ProcessUnit Expandable { get; set; }

        public IEnumerable<SumoCode> Expansion { get; set; }
    }
}
