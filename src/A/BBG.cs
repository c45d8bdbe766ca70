/*
 * Returns the length of an LKF array as nuint; a null array throws.
 */
using System;

namespace A
{
	internal sealed class BBG
	{
		internal static nuint I( LKF[] values )
		{
			return ( ( nuint )values.Length );
		}
	}
}
