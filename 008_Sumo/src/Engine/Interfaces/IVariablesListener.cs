/*
 * Receives a listened variable's values, as numbers or strings at a time, plus state values,
 * drawing permission and clearing requests.
 */
namespace Sumo.Engine.Interfaces
{
	/// <summary>
	/// Summary description for IVariablesListener.
	/// </summary>
	internal interface IVariablesListener
	{
		void LoadSystemStateValue(ListenedVariable lv,double value);
		void SetVariable(ListenedVariable lv,double time,double value);
		void SetVariable(ListenedVariable lv,double time,string value);
		void DrawAllowedNow(bool final);
		void Empty(bool dropData);
		bool GetAlways();
	}
}
