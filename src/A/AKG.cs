/*
 * Casts an object straight to KMN; an object of another type throws InvalidCastException.
 */
namespace A
{
	internal sealed class AKG
	{
		internal static KMN I( object value )
		{
			return ( ( KMN )value );
		}
	}
}
