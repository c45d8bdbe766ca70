/*
 * Converts an object to MDI with as, giving null when the type does not match.
 */
namespace A
{
	internal sealed class CIG
	{
		internal static MDI I( object value )
		{
			return ( value as MDI );
		}
	}
}
