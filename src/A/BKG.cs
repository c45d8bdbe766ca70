/*
 * Returns the length of a TYF array as nuint; a null array throws.
 */
using System;

namespace A
{
	internal sealed class BKG
	{
		internal static nuint I( TYF[] values )
		{
			return ( ( nuint )values.Length );
		}
	}
}
