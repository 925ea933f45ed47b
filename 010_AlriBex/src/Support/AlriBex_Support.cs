using System;

namespace AlriBex.Support
{
    public enum ProcessCodeSource
    {
        Install,
        AddOn,
        Custom
    }

    /// <summary>
    /// Values are powers of two so levels can be combined into a mask; AUTO is -1 and so has every
    /// bit set.
    /// </summary>
    [Flags]
    public enum LogLevel
    {
        AUTO = -1,
        TRACE = 1,	// TRACE log level is used by LogTrace (only in DEBUG compilation mode)
        DEBUG = 2,  // DEBUG log level is used by LogDebug
        INFO = 4,	// INFO log level is used by LogInfo
        ERROR = 8,	// ERROR log level is used by LogError
        FATAL = 16,	// FATAL log level is used by LogFatal
    }
}
