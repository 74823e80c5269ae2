/*
 * Host side given to resolvers, converting a variable prompt with extra arguments.
 */
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting
{
	public interface IBusinessResolverHost
	{
		bool ConvertVariablePrompt(VariablePrompt varp, params object[] args);
	}
}
