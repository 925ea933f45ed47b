using Sumo.GUI.Main;
using Sumo.Support.DataManipulation.BinaryLogic;

namespace Sumo.Logic.SystemCodes
{
	/// <summary>
	/// Conditional predicate evalutes the condition of model option table <b>ModelOptionTable</b> 
	/// with given <b>ModelOptionParameter</b>
	/// </summary>
	class ModelOptionCondition : ILogicMethod
	{
		ModelOptionTable _table;
		ModelOptionParameter _param;

		public ModelOptionCondition(ModelOptionTable table, ModelOptionParameter param)
		{
			_table = table;
			_param = param;
		} //constructor

		/// <summary>
		/// Performs evaluation procedure
		/// </summary>
		/// <param name="parameter">not used</param>
		public bool GetValue(object parameter = null)
		{
			// True only while the table's selected option is this exact parameter instance; the
			// comparison is by reference.
			return _table.Selected == _param;
		} //GetValue
	} //ModelOptionCondition

	/// <summary>
	/// True when the current plant's global model is pH-aware. A missing plant or model, or any
	/// exception, gives false.
	/// </summary>
	class ModelOptionConditionPh : ILogicMethod
	{
		public ModelOptionConditionPh()
		{
		} //constructor

		/// <summary>
		/// Performs evaluation procedure
		/// </summary>
		/// <param name="parameter">not used</param>
		public bool GetValue(object parameter = null)
		{
			try {
				if (MainForm.CurrentProject.Plant == null || MainForm.CurrentProject.Plant.GlobalModel == null) {
					return false;
				}
				return MainForm.CurrentProject.Plant.GlobalModel.pHModel;
			} catch (System.Exception) {
				return false;
			}
		} //GetValue
	} //ModelOptionConditionPh
} //Sumo.Logic.SystemCodes
