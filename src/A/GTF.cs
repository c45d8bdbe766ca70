/*
 * Allocates a MetaTags Picture array of the given length; negative lengths throw
 * OverflowException.
 */
using System;
using Syromex.Multimedia.MetaTags;

namespace A
{
    internal sealed class GTF
    {
        internal static global::Syromex.Multimedia.MetaTags.Picture[] I(System.Int32 length)
        {
            return new Syromex.Multimedia.MetaTags.Picture[length];
        }
    }
}
