/*
 * Returns the length of a BWF array as nuint; a null array throws.
 */
using System;

namespace A
{
	internal sealed class BIG
	{
		internal static nuint I( BWF[] values )
		{
			return ( ( nuint )values.Length );
		}
	}
}
