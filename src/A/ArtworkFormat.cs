/*
 * Artwork encodings with fixed codes 2, 3, 5 and 7, which are not contiguous.
 */
namespace A {
    internal enum ArtworkFormat : int {
        Jpeg = 2,
        Png = 3,
        Rgb565 = 5,
        Uyvy = 7
    }
}
