/*
 * Outcomes of name checking; Valid has value zero and is the default.
 */
namespace Sumo.Logic.Plants
{
    enum AllowedNameResult
    {
        Valid, SameAsPrev, StartsWithSpecial, InvalidCharacter, NoNameGiven, ProcUnitName, PipeName, ConnectorName, ModelName, Keyword
    }
}
