/*
 * Sets a value from text, a native unit and a current unit, and returns a ParameterSetResult.
 */
using System;

namespace Sumo.Support.DataManipulation
{
    interface IValue
    { 
        ParameterSetResult Set(string value, String nativeUnit, String currentUnit);
    }
}
