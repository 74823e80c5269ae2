/*
 * Lets a plugin add its resolvers without UI to a shared registry list.
 */
using System.Collections.Generic;

namespace IXTERIX.Broadcasting
{
	public interface IBusinessServerSupport
	{
		void RegisterRequest(List<IBusinessResolverWithoutUi> registry);
	}
}
