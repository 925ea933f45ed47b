/*
 * MaxIT is an alias for Cubic (2), so Last takes value 3.
 */
namespace Sumo.Logic.Plants
{
	enum InterpolationType { None, Linear, Cubic, MaxIT = Cubic, Last };
}
