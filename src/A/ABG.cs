/*
 * Converts an object to NYH with as, giving null when the type does not match.
 */
namespace A
{
	internal sealed class ABG
	{
		internal static NYH I( object value )
		{
			return ( value as NYH );
		}
	}
}
