/*
 * Converts an object to AZH with as, giving null when the type does not match.
 */
namespace A
{
	internal sealed class BCG
	{
		internal static AZH I( object value )
		{
			return ( value as AZH );
		}
	}
}
