/*
 * Casts an object straight to PSF; an object of another type throws InvalidCastException.
 */
namespace A
{
	internal sealed class CHG
	{
		internal static PSF I( object value )
		{
			return ( ( PSF )value );
		}
	}
}
