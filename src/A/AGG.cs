/*
 * Returns the length of a JXF array as nuint; a null array throws.
 */
using System;

namespace A
{
	internal sealed class AGG
	{
		internal static nuint I( JXF[] values )
		{
			return ( ( nuint )values.Length );
		}
	}
}
