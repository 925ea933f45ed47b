/*
 * Enumerates plantwide expression kinds, of which Sum is the only one.
 */
namespace CALLEMEX.ProcessCodeTranslator
{
	public enum PlantwideExpressionType
	{
		/// <summary>
		/// As the first member, Sum has the underlying value zero.
		/// </summary>
		Sum,
	}
}
