/*
 * Holds EXIF tag numbers together with the TIFF field type codes 1 to 4.
 */
namespace A {
    internal enum ExifField : int {
        OrientationTag = 274,
        DateTimeTag = 306,
        DateTimeOriginalTag = 36867,
        AsciiType = 2,
        LongType = 4,
        ByteType = 1,
        ShortType = 3
    }
}
