/*
 * Filters variables by their full name. SymbolFilterType lists one prototype of each of the four
 * operators: Contains, Starts with, Ends with and Is. CreateFilter asks the chosen prototype for a
 * new operator that holds the typed value. SymbolFilter then applies that operator to each
 * variable's FullName in Execute, and keeps or drops the variable according to the include flag.
 * Each ToString builds the text shown for the filter, for example "Require that Symbol contains
 * 'x'".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sumo.Plugins.VariableFilter
{
    class SymbolFilterType : FilterType
    {
        public SymbolFilterType()
        {
            Target = "Symbol";
            Operators.Add(new SymbolContainsOperator());
            Operators.Add(new SymbolStartsOperator());
            Operators.Add(new SymbolEndsOperator());
            Operators.Add(new SymbolIsOperator());
        }

        public override IFilter CreateFilter(OperatorType type, string value, bool include)
        {
            // type must be a SymbolOperator, because `as` yields null for any other type and the
            // call then throws; the prototype itself is left unchanged, so the operator list can
            // be reused for every new filter.
            return new SymbolFilter((type as SymbolOperator).Create(value), include);
        }
    }

    abstract class SymbolOperator : OperatorType
    {
        /// <summary>
        /// Set only through Create on a new instance; the prototypes in the operator list keep the
        /// default.
        /// </summary>
        protected string _param = "";
        public abstract SymbolOperator Create(string param);
        public abstract bool Check(string symbol);

    }

    class SymbolFilter : IFilter
    {
        private SymbolOperator _op;
        private bool _include;

        public SymbolFilter(SymbolOperator op, bool include)
        {
            _op = op;
            _include = include;
        }

        public Dictionary<string, Sumo.Engine.Variable> Execute(Dictionary<string, Sumo.Engine.Variable> variables)
        {
            // Builds a new dictionary with the same keys and leaves the input untouched; an empty
            // input gives an empty result.
            Dictionary<string, Sumo.Engine.Variable> newvars = new Dictionary<string, Engine.Variable>();
            // A variable is kept when Check equals _include: with "Contains 'x'" and the name
            // "ax", Check is true, so with include true, !true ^ true is true and the variable is
            // kept; with include false, false ^ false is false and it is dropped.
            foreach (KeyValuePair<string, Sumo.Engine.Variable> kv in variables)
                if (!_op.Check(kv.Value.FullName) ^ _include)
                    newvars.Add(kv.Key, kv.Value);
            return newvars;
        }

        public override string ToString()
        {
            return (_include ? "Require that" : "Remove where") + " Symbol " + _op.ToString();
        }
    }

    class SymbolContainsOperator : SymbolOperator
    {
        public SymbolContainsOperator()
        {
            OperatorName = "Contains";
            
        }

        public override SymbolOperator Create(string param)
        {
            // Setting the protected _param through the initializer works because the new instance
            // is of this same class.
            return new SymbolContainsOperator() { _param = param };
        }

        public override bool Check(string symbol)
        {
            // string.Contains compares ordinally, so the match is case-sensitive.
            return symbol.Contains(_param);
        }
        public override string ToString()
        {
            return "contains '" + _param + "'";
        }
    }

    class SymbolEndsOperator : SymbolOperator
    {
        public SymbolEndsOperator()
        {
            OperatorName = "Ends with";
        }

        public override SymbolOperator Create(string param)
        {
            return new SymbolEndsOperator() { _param = param };
        }

        public override bool Check(string symbol)
        {
            // EndsWith(string) and StartsWith(string) compare using the current culture by
            // default, unlike Contains and ==.
            return symbol.EndsWith(_param);
        }
        public override string ToString()
        {
            return "ends with '" + _param + "'";
        }
    }

    class SymbolStartsOperator : SymbolOperator
    {
        public SymbolStartsOperator()
        {
            OperatorName = "Starts with";
        }

        public override SymbolOperator Create(string param)
        {
            return new SymbolStartsOperator() { _param = param };
        }

        public override bool Check(string symbol)
        {
            return symbol.StartsWith(_param);
        }
        public override string ToString()
        {
            return "starts with '" + _param + "'";
        }
    }

    class SymbolIsOperator : SymbolOperator
    {
        public SymbolIsOperator()
        {
            OperatorName = "Is";
            
        }

        public override SymbolOperator Create(string param)
        {
            return new SymbolIsOperator() { _param = param };
        }

        public override bool Check(string symbol)
        {
            // An exact ordinal comparison of the whole name.
            return symbol == _param;
        }
        public override string ToString()
        {
            return "is with '" + _param + "'";
        }
    }
}
