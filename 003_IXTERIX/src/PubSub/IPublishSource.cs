/*
 * Contract for getting a value of the type parameter by string key.
 */
namespace IXTERIX.PubSub
{
	public interface IPublishSource<Type>
	{
		Type GetValue(string key);
	}
}
