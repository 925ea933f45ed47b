/*
 * A named block that groups sections and links back to its owning model.
 */
using System.Collections.Generic;

namespace SumoXMLDebugger
{
    internal class SumoBlock
    {
        public string Name;
        public List<SumoSection> Sections = new List<SumoSection>();
        public SumoXML SumoXML;
    }
}
