/*
 * Contract that returns the unit text for a given Variable.
 */
using Sumo.Support.DataManipulation;

namespace Sumo.Engine.Interfaces
{
	internal interface IUnitProvider
	{
		string GetUnit(Variable variable);
	}
}
