/*
 * Converts an object to MXF with as, giving null when the type does not match.
 */
namespace A
{
	internal sealed class BGG
	{
		internal static MXF I( object value )
		{
			return ( value as MXF );
		}
	}
}
