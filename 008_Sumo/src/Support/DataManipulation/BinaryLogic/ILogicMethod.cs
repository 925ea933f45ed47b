/*
 * Boolean evaluation with an optional parameter that defaults to null.
 */
namespace Sumo.Support.DataManipulation.BinaryLogic
{
    interface ILogicMethod
    {
        bool GetValue(object parameter = null);
    }
}
