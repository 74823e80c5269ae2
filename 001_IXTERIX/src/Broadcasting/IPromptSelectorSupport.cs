/*
 * Lets a plugin add prompt selectors to a shared registry list.
 */
using System.Collections.Generic;

namespace IXTERIX.Broadcasting
{
	public interface IPromptSelectorSupport
	{
		void RegisterRequest(List<IPromptSelector> registry);
	}
}
