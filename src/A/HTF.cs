/*
 * Returns the length of an IPicture array as a native unsigned integer.
 */
using System;
using Syromex.Multimedia.MetaTags;

namespace A
{
    internal sealed class HTF
    {
        internal static nuint I(Syromex.Multimedia.MetaTags.IPicture[] array)
        {
            return (nuint)array.Length;
        }
    }
}
