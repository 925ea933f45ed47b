using System;

namespace ProcessCodeTranslator
{
    [Flags]
    public enum SerializeOptions
    {
        None = 0,
        /// <summary>
        /// Inputs of ports no pipe connects are declared without a note in the log.
        /// </summary>
        IgnoreUnConnectedPorts = 1,
        IgnoreUnChangedParameters = 2,
        /// <summary>
        /// Each variable also carries the symbol of the process code.
        /// </summary>
        WriteSymbols = 4,
        WriteAttributes = 8,
        WriteControlVariables = 16,
        WriteLegacyPure = 32
    }
}
