namespace Sumo.Engine.Interfaces
{
	/// <summary>
	/// Summary description for IVariablesListenersContainer.
	/// </summary>
	internal interface IVariablesListenersContainer
	{
		bool IsRegistered { get; }

		/// <summary>
		/// The simStart flag reports whether registration happens at simulation start.
		/// </summary>
		void RegisterListeners(bool simStart);
		void UnregisterListeners();
	}
}
