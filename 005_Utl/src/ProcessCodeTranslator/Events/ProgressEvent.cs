/*
 * Progress events report a count reached out of TotalCount; the three subclasses add no members
 * and differ only by type.
 */
using Utl;
namespace ProcessCodeTranslator.Events
{
    public class ProgressEvent : SumoEvent
    {
        public int TotalCount { get; set; }

        public int Progress { get; set; }
    }

    public class ModelCodeProgressEvent : ProgressEvent
    {
    }

    public class AliasingProgressEvent : ProgressEvent
    {
    }

    public class XmlProgressEvent : ProgressEvent
    {
    }
}
