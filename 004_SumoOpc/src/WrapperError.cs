namespace SumoOpc
{




    /// <summary>
    /// A simple implementation of IError
    /// </summary>
    internal sealed class WrapperError : IError
    {
        private readonly string msg;

        /// <summary>
        /// Every message built in OpcUaWrapper is non-empty, so each instance reports an error.
        /// </summary>
        public WrapperError(string message) => msg = message;

        public string Error() => msg;
    }
}
