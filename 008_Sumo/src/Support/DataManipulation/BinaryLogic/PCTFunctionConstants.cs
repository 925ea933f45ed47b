namespace Sumo.Support.DataManipulation.BinaryLogic
{
    /// <summary>
    /// Always returns true
    /// </summary>
    internal class LogicTrue : ILogicMethod
    {
        public bool GetValue(object parameter)
        {
            return true;
        }
    }

    /// <summary>
    /// Returns true if all its children are true
    /// Returns false otherwise
    /// </summary>
    internal class LogicAnd : ILogicMethod
    {
        public System.Collections.Generic.List<ILogicMethod> Arguments { get; private set; }

        public LogicAnd()
        {
            this.Arguments = new System.Collections.Generic.List<ILogicMethod>();
        }

        /// <summary>
        /// An empty Arguments list gives true; evaluation stops at the first child that returns
        /// false.
        /// </summary>
        public bool GetValue(object parameter = null)
        {
            foreach (var method in this.Arguments)
            {
                if (!method.GetValue(parameter)) return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Returns true if one of its children is true
    /// Returns false otherwise
    /// </summary>
    internal class LogicOr : ILogicMethod
    {
        public System.Collections.Generic.List<ILogicMethod> Arguments { get; private set; }

        public LogicOr()
        {
            this.Arguments = new System.Collections.Generic.List<ILogicMethod>();
        }

        /// <summary>
        /// An empty Arguments list gives false; evaluation stops at the first child that returns
        /// true.
        /// </summary>
        public bool GetValue(object parameter = null)
        {
            foreach (var method in this.Arguments)
            {
                if (method.GetValue(parameter)) return true;
            }
            return false;
        }
    }

}
