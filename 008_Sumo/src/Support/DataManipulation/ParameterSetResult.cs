/*
 * Outcomes of setting a parameter; Ok has value zero and is the default.
 */
namespace Sumo.Support.DataManipulation
{
    enum ParameterSetResult {Ok, TooLow, TooHigh, WrongType}
}
