/*
 * Test progress states; WaitForColdStart has value zero and is the default.
 */
namespace Sumo.Plugins.Testing
{
    enum TestState
    {
        WaitForColdStart, WaitForSteady, WaitForSimulationOver,
        WaitForReadableTSV, None, Error
    }
}
