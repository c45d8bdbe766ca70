/*
 * Converts an object to TXF with as, giving null when the type does not match.
 */
namespace A
{
	internal sealed class AJG
	{
		internal static TXF I( object value )
		{
			return ( value as TXF );
		}
	}
}
