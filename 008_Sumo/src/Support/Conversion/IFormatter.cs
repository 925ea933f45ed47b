/*
 * Formats doubles using a settable Decimals count; Clone returns another IFormatter.
 */
namespace Sumo.Support.Conversion
{
    interface IFormatter
    {
        int Decimals { get; set; }

        string Format(double value);

        IFormatter Clone();
    }
}
