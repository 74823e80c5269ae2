/*
 * Lets a plugin add its outputs to a shared registry list.
 */
using System.Collections.Generic;

namespace IXTERIX.Broadcasting
{
	public interface IOutputSupport
	{
		void RegisterRequest(List<IOutput> registry);
	}
}
