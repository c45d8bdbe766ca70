/*
 * Returns the length of a string array as nuint; a null array throws.
 */
using System;

namespace A
{
	internal sealed class CAG
	{
		internal static nuint I( string[] values )
		{
			return ( ( nuint )values.Length );
		}
	}
}
