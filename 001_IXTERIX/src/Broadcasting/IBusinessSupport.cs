/*
 * Lets a plugin add plain business resolvers to a shared registry list.
 */
using System.Collections.Generic;

namespace IXTERIX.Broadcasting
{
	public interface IBusinessSupport
	{
		void RegisterRequest(List<IBusinessResolver> registry);

	}
}
