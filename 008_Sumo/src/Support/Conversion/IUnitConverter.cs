/*
 * Converts values between a native unit and other units. It lists the available conversions and
 * unit systems, holds a settable current unit system with a change Event, and tests whether a
 * conversion is possible.
 */
using AlriBex.Support;
using System.Collections.Generic;

namespace Sumo.Support.Conversion
{
    interface IUnitConverter
    {
        List<string> GetAvailableConversions(string nativeUnit);

        double ToInCode(double value, string sourceUnit, string nativeUnit);

        double FromInCode(double value, string targetUnit, string nativeUnit);

        List<string> UnitSystems { get; }

        string CurrentUnitSystem { get; set; }

        Event CurrentUnitSystemChanged { get; }

        string GetCurrentUnitForInCodeUnit(string nativeunit);

        bool CanConvert(string nativeunit, string tounit);
    }
}
