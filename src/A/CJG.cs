/*
 * Casts an object to string[]. Null passes through, and any other type throws
 * InvalidCastException.
 */
namespace A
{
	internal sealed class CJG
	{
		internal static string[] I( object value )
		{
			return ( ( string[] )value );
		}
	}
}
