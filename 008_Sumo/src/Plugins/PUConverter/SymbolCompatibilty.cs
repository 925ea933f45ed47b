using System;
using System.Collections.Generic;

using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using AlriBex.Support;

using ProcessCodeReader;



namespace Sumo.Plugins.PUConverter
{
    /// <summary>
    /// This class encapsulates a translation from one symbol to another during model upgrading.
    /// For example: "FROM-SYMBOL S_I TO-SYMBOL S_Inert"
    /// A rule can be specified as well: "Add" offsets the old value by the given value, any other rule scales it,
    /// and "NotifyUser" turns the value into a message for the user.
    /// </summary>
    class SymbolCompatibilty
    {
        /// <summary>
        /// Match key against names from old files; case handling is up to each caller.
        /// </summary>
        public string FromSymbol { get; set; }
        public string ToSymbol { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Polynomial coefficients, lowest power first: [a, b] gives a + b*x. Empty means the value
        /// is kept as it is.
        /// </summary>
        public List<double> Factor { get; set; }
        public string Rule { get; set; }

        /// <summary>
        /// Construct from ProcessCodeReader-file
        /// </summary>
        /// <param name="sc"></param>
        public SymbolCompatibilty(SumoCode sc)
        {
            FromSymbol = sc.GetProperty("Symbol");
            ToSymbol = DConv.ToSafeString(sc.GetProperty("New symbol"), "");
            Rule = DConv.ToSafeString(sc.GetProperty("Rule"), "");
            string val = DConv.ToSafeString(sc.GetProperty("Value"), "");

            Factor = new List<double>();
            
            // With NotifyUser, Value holds a message key or text, not a number, and no factors are
            // set.
            if (Rule.Contains("NotifyUser"))
            {
                //User notification
                Message = val;
            }
            else if (!String.IsNullOrEmpty(val))
            {
                double value = SumoConverter.ToDouble(val);

                //Add/subtract
                if(Rule.Contains("Add"))
                {
                    // "Add" gives [value, 1], so the result is x + value; with value 3, 5 becomes
                    // 8.
                    Factor.Add(value);
                    Factor.Add(1);
                }
                else
                {
                    // Any other rule gives [0, value], so the result is value*x; with value 2, 5
                    // becomes 10.
                    Factor.Add(0);
                    Factor.Add(value);
                }                
            }
        }

        /// <summary>
        /// Special case for symbol convert/add/subtract/... of an old double
        /// </summary>
        /// <param name="oldValue"></param>
        /// <returns></returns>
        public double GetNewValue(double oldValue)
        {
            if(Double.IsNaN(oldValue))
            {
                return Double.NaN;
            }
            if(Factor.Count == 0) // dummy
            {
                return oldValue;
            }

            // Adds up Factor[i] * oldValue^i. With [0, 2] and 5: 0*1 + 2*5 = 10.
            double result = 0;
            double multiplier = oldValue;
            double pow = 1;
            for(int i = 0; i < Factor.Count; i ++)
            {
                result += pow * Factor[i];
                pow *= multiplier;
            }
            return result;
        }

        public SymbolCompatibilty(string fromSymbol, string toSymbol, string rule, string value)
        {
            FromSymbol = fromSymbol;
            ToSymbol = toSymbol;
            Rule = rule;
            
            Factor = new List<double>();

            if (Rule.Contains("NotifyUser"))
            {
                //User notification
                Message = value;
            }
            else if (!String.IsNullOrEmpty(value))
            {
                // This overload builds an "Add" rule as [val, 1], so the result is x + val.
                double val = SumoConverter.ToDouble(value);

                //Add/subtract
                if(Rule.Contains("Add"))
                {
                    Factor.Add(val);
                    Factor.Add(1);
                }
                else
                {
                    Factor.Add(0);
                    Factor.Add(val);
                }                
            }
        }




    }
}
