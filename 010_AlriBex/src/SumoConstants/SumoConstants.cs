/*
 * String constants: log category tags for the file, core and compiler areas, plus the timestamp
 * formats and category names used by logging.
 */
namespace SumoConstants
{
    public static class FileHandling
    {
        public const string LogCategory = "FILE";
    }
    public static class Core
    {
        public const string LogCategory = "SUMOCORE";
    }
    public static class Logging
    {
        public const string CloseDateFormat = "yyyyMMdd_HHmmssfff";
        /// <summary>
        /// SumoLogger.Log formats every line's timestamp with this pattern, with millisecond
        /// precision.
        /// </summary>
        public const string LogTimeStampFormat = "yyyy-MM-dd HH:mm:ss.fff";
        public const string SetupCategory = "SETUP";
        public const string ExceptionCategory = "EXCEPTION";
    }

    public static class SlCompiler
    {
        public const string LogCategory = "SLCOMPILER";
    }
}
