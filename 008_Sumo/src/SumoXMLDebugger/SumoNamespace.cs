/*
 * Node of the namespace tree built from '__'-separated variable names, holding child namespaces
 * and the variables directly under it.
 */
using System.Collections.Generic;

namespace SumoXMLDebugger
{
    class SumoNamespace
    {
        public string Name;
        public string FullName;
        public List<SumoNamespace> Children = new List<SumoNamespace>();
        public List<SumoVariable> Variables = new List<SumoVariable>();
        public SumoNamespace Parent;

        public override string ToString()
        {
            return Name;
        }
    }
}
