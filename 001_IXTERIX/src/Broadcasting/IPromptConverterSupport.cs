/*
 * Lets a plugin add prompt converters to a shared registry list.
 */
using System.Collections.Generic;

namespace IXTERIX.Broadcasting
{
	public interface IPromptConverterSupport
	{
		void RegisterRequest(List<IPromptConverter> registry);
	}
}
