/*
 * Allocates a Picture array with the requested number of elements.
 */
namespace A
{
    using Syromex.Multimedia.MetaTags;

    internal sealed class PYV
    {
        internal static Picture[] I(int length)
        {
            return new Picture[length];
        }
    }
}
