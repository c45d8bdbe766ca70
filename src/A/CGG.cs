/*
 * Converts an object to APF with as, giving null when the type does not match.
 */
namespace A
{
	internal sealed class CGG
	{
		internal static APF I( object value )
		{
			return ( value as APF );
		}
	}
}
