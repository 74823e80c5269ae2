/*
 * Base host contract: convert a variable prompt and evaluate a condition for a Business.
 */
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting
{
	public interface IPlayManagerHost
	{
		bool ConvertVariable(Business business, VariablePrompt varp);

		bool ApplyCondition(Business business, Condition condition, out bool result);
	}
}
