/*
 * Resolver variant without UI, enumerating variable parameters for given hints into keyed lists of
 * pairs.
 */
using System;
using System.Collections.Generic;

namespace IXTERIX.Broadcasting
{
	public interface IBusinessResolverWithoutUi : IBusinessResolver
	{
		Dictionary<string, List<KeyValuePair<string, string>>> EnumVariableParams(string[] hints, Func<string, string, string> converter);
	}
}
