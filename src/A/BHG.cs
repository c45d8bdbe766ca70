/*
 * Returns the length of a PSF array as nuint; a null array throws.
 */
using System;

namespace A
{
	internal sealed class BHG
	{
		internal static nuint I( PSF[] values )
		{
			return ( ( nuint )values.Length );
		}
	}
}
