/*
 * Lets a plugin add its UI-capable business resolvers to a shared registry list.
 */
using System.Collections.Generic;

namespace IXTERIX.Broadcasting
{
	public interface IBusinessClientSupport
	{
		void RegisterRequest(List<IBusinessResolverWithUi> registry);
	}
}
