/*
 * Casts an object straight to LKF; an object of another type throws InvalidCastException.
 */
namespace A
{
	internal sealed class CBG
	{
		internal static LKF I( object value )
		{
			return ( ( LKF )value );
		}
	}
}
