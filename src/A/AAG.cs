/*
 * Casts an object straight to OJF; an object of another type throws InvalidCastException.
 */
namespace A
{
	internal sealed class AAG
	{
		internal static OJF I( object value )
		{
			return ( ( OJF )value );
		}
	}
}
