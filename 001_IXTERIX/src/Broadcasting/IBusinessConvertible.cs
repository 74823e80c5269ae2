/*
 * Implemented by objects that can produce a Business from themselves.
 */
namespace IXTERIX.Broadcasting
{
	public interface IBusinessConvertible
	{
		Business ToBusiness();
	}
}
