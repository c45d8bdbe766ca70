/*
 * Allocates a zero-filled uint array of the given length; a negative length throws
 * OverflowException.
 */
namespace A
{
	internal sealed class CFG
	{
		internal static uint[] I( int length )
		{
			return ( new uint[ length ] );
		}
	}
}
