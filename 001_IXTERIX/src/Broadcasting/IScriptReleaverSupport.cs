/*
 * Lets a plugin add script releavers to a shared registry list.
 */
using System.Collections.Generic;

namespace IXTERIX.Broadcasting
{
	public interface IScriptReleaverSupport
	{
		void RegisterRequest(List<IScriptReleaver> registry);
	}
}
