/*
 * Registry of general-equation schemes keyed by RegName. The static constructor registers the nine
 * built-in schemes, and GetScheme returns null for a name with no entry.
 */
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    static class SchemeStore
    {
        /// <summary>
        /// Filled once by the static constructor before first use; the same scheme instances are
        /// returned to every caller.
        /// </summary>
        private static CaselessDictionary<IEqScheme> _schemes = new CaselessDictionary<IEqScheme>();

        static SchemeStore()
        {
            RegisterScheme(new SRTScheme());
            RegisterScheme(new HRTScheme());
            RegisterScheme(new SumScheme());
            RegisterScheme(new RatioScheme());
            RegisterScheme(new FlowDependenceScheme());
            RegisterScheme(new MapScheme());
            RegisterScheme(new ControllerSetupScheme());
            RegisterScheme(new CalcScheme());
            RegisterScheme(new AdvRatioScheme());
        }

        public static IEqScheme GetScheme(string name)
        {
            if (_schemes.ContainsKey(name))
                return _schemes[name];
            else
                return null;
        }

        public static void RegisterScheme(IEqScheme scheme)
        {
            _schemes[scheme.RegName]=scheme;
        }
    }
}
