/*
 * Casts an object straight to TYF; an object of another type throws InvalidCastException.
 */
namespace A
{
	internal sealed class CKG
	{
		internal static TYF I( object value )
		{
			return ( ( TYF )value );
		}
	}
}
