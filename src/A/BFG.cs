/*
 * Converts an object to RMF with as, giving null when the type does not match.
 */
namespace A
{
	internal sealed class BFG
	{
		internal static RMF I( object value )
		{
			return ( value as RMF );
		}
	}
}
