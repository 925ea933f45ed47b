namespace Sumo
{
    /// <summary>
    /// Enum of all categories that are loggable within the application.
    /// </summary>
    /// <remarks>
    /// <item>GUI_OPERATION = Every log that is created by an user's action that can create a file change.</item>
    /// <item>PLANT_OPERATION= Logs plant operation duration. Could be obsolate.</item>
    /// <item>CORE=Logs core comunication. Probably only a part monitoring core is affected by this.</item>
    /// <item>SETUP=Logs data transfers from Calsatia SUMO to Calsatia SomeoneElseSUMO (application, simulation or plugin).</item>
    /// <item>PROJECT=Logs are created by operation related by files.</item>
    /// <item>ENGINE=Logs not connected with the plant.csrc? Probably to support financial portion of the tool.</item>
    /// <item>EXCEPTION=Logs capturing unhandled exceptions.</item>
    /// <item>PLUGIN=Uncorrectly capitalized SetUp, which is ok in this case since the plugins belongs to setups.</item>
    /// <item>TEST=Logs created specifically for testing.</item>
    /// <item>SLCOMPILER=SL compiler generated logs outpu</item>
    /// <item>SAVE=Logs writen off related to a save operation.</item>
    /// </remarks>
    internal static class LogCategory
    {
        /// <summary> Every log that is created by an user's action that can create a file change.
        /// </summary>
        public const string GUI_OPERATION = "GUI_OPERATION";

        /// <summary> Logs plant operation duration.
        /// </summary>
        /// <remarks> Could be obsolate.
        /// </remarks>
        public const string PLANT_OPERATION = "PLANT_OPERATION";

        /// <summary> Logs core communication.
        /// </summary>
        /// <remarks> Probably only a part monitoring core is affected by this.
        /// </remarks>
        public const string CORE_COMMUNICATION = "CORE_COMMUNICATION";

        /// <summary> Logs data transfers from Calsatia SUMO to Calsatia SomeoneElseSUMO (application, simulation or plugin).
        /// </summary>
        public const string SETUP = "SETUP";

        /// <summary> Logs data operation related to project files (.mizu).
        /// </summary>
        public const string PROJECT = "PROJECT";

        /// <summary> Logs not connected with the plant;csrc? Probably to support finantial portion of the tool.
        /// </summary>
        public const string ENGINE = "ENGINE";

        /// <summary> Unhandled exception logs.
        /// </summary>
        public const string EXCEPTION = "EXCEPTION";

        /// <summary> Incorrectly capitalized SetUp, which is ok in this case since the plugins belongs to setups.
        /// </summary>
        public const string PLUGIN = "PLUGIN";


        /// <summary> Logs specifically for the testing purposes.
        /// </summary>
        public const string TEST = "TEST";

        /// <summary> SL compiler generated logs output.
        /// </summary>
        public const string SLCOMPILER = "SLCOMPILER";

        /// <summary> Logs writen off related to a save operation.
        /// </summary>
        public const string SAVE = "SAVE";
    }
}
