/*
 * Ten variable categories; System is 0 and so the default, and Undefined comes last.
 */
namespace Sumo.Engine
{
	internal enum VariableType
	{
		System,
		Constant,
		Unit,
		UnitModel,
		Connector,
		ConnectorModel,
		Model,
		PlantWide,
		Debug,
		Undefined
	}
}
