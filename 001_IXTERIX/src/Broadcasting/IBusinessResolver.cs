/*
 * Resolves variable prompts and conditions for a Business. Release supplies the host, and
 * conditions report through an out parameter.
 */
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting
{
	public interface IBusinessResolver
	{
		void Release(IBusinessResolverHost businessResolverHost);

		bool ConvertVariable(Business business, VariablePrompt varp);
		bool ApplyCondition(Business business, Condition condition, out bool result);
	}
}
