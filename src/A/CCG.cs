/*
 * Returns the length of a JLF array as nuint; a null array throws.
 */
using System;

namespace A
{
	internal sealed class CCG
	{
		internal static nuint I( JLF[] values )
		{
			return ( ( nuint )values.Length );
		}
	}
}
