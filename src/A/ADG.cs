/*
 * Returns the length of an ABI array as nuint; a null array throws.
 */
using System;

namespace A
{
	internal sealed class ADG
	{
		internal static nuint I( ABI[] values )
		{
			return ( ( nuint )values.Length );
		}
	}
}
