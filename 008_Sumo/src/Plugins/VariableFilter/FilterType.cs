/*
 * Describes a kind of filter: a target label, the operators offered for it, and a factory that
 * builds an IFilter from a chosen operator, value text and include flag.
 */
using System.Collections.Generic;

namespace Sumo.Plugins.VariableFilter
{
    abstract class FilterType
    {
        public string Target { get; protected set; }
        public List<OperatorType> Operators { get; private set; } 
        public FilterType()
        {
            Operators = new List<OperatorType>();
        }

        public abstract IFilter CreateFilter(OperatorType type, string value, bool include);

    }

    class OperatorType
    {
        public string OperatorName { get; protected set; }
        public bool NeedValue { get; protected set; }

        public OperatorType()
        {
            // Every operator needs a value unless a subclass sets this to false.
            NeedValue = true;
        }
    }
}
