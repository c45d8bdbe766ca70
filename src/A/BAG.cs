/*
 * Converts an object to IDisposable with as, giving null when the type does not match.
 */
using System;

namespace A
{
	internal sealed class BAG
	{
		internal static IDisposable I( object value )
		{
			return ( value as IDisposable );
		}
	}
}
