/*
 * Casts an object straight to LXH; an object of another type throws InvalidCastException.
 */
namespace A
{
	internal sealed class BJG
	{
		internal static LXH I( object value )
		{
			return ( ( LXH )value );
		}
	}
}
