/*
 * Returns an IPicture array's length as nuint; a null array throws.
 */
namespace A
{
    using System;
    using Syromex.Multimedia.MetaTags;

    internal sealed class SYV
    {
        internal static nuint I(IPicture[] items)
        {
            return (nuint) items.Length;
        }
    }
}
