/*
 * Contract for receiving keyed values of the type parameter.
 */
namespace IXTERIX.PubSub
{
	public interface ISubscriber<Type>
	{
	   void Receive(string key, Type value);
	}
}
