namespace Sumo.Engine.Interfaces
{
	/// <summary>
	/// Summary description for IVariableListenersCollection.
	/// </summary>
	internal interface IVariablesListenersCollection:IVariablesListenersContainer
	{
		/// <summary>
		/// Listeners are keyed by name; RemoveListener takes the same name.
		/// </summary>
		void AddListener(string name,IVariablesListener listener);
		void RemoveListener(string name);
		void Clear();
	}
}
