namespace Sumo.Engine
{
	/// <summary>
	/// The variable kinds a saved run refers to; S, the first, is a state variable.
	/// </summary>
	internal enum VariableTypes
	{
		S
	}
}
