/*
 * Contract for sending a keyed value together with a provider object, returning a bool.
 */
namespace IXTERIX.PubSub
{
	public interface IPublisher<Type>
	{
		bool Send(string key, Type value, object provider);
	}
}
