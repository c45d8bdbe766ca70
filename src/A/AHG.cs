/*
 * Converts an object to SCI with as, giving null when the type does not match.
 */
namespace A
{
	internal sealed class AHG
	{
		internal static SCI I( object value )
		{
			return ( value as SCI );
		}
	}
}
