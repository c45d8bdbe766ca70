/*
 * Converts an object to PJL with as, giving null when the type does not match.
 */
namespace A
{
	internal sealed class AEG
	{
		internal static PJL I( object value )
		{
			return ( value as PJL );
		}
	}
}
