/*
 * Converts an object to QMF with as, giving null when the type does not match.
 */
namespace A
{
	internal sealed class AFG
	{
		internal static QMF I( object value )
		{
			return ( value as QMF );
		}
	}
}
