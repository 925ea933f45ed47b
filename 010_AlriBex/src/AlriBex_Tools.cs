/*
 * Shared enumerations for value types, compilation outcomes, model-initialisation results and
 * model load state; the file holds only these enum declarations.
 */
using SumoConstants;
using AlriBex.Properties;
using AlriBex.Support;


namespace AlriBex
{
    public enum CType_e
    {
        REAL,
        INT,
        BOOL,
        STRING,
        REALARRAY,
        /// <summary>
        /// NumOfTypes has value 5, the count of the members declared before it; Unknown comes after
        /// it so it is not counted.
        /// </summary>
        NumOfTypes,
        Unknown
    }

    enum CompilationResult
    {
        Succeed,
        Failed,
        Aborted
    }

    public enum InitModelReturnVal
    {
        OK,
        MODELLOADFAILED,
        VARIABLEFAILURE,
        MODELNOTFOUND,
        MODELTOOBIG,
        MODELCORRUPT
    }

    public enum ModelLoadedStatus
    {
        NotLoaded = 0,
        Loaded,
        Initialized
    }
}
