/*
 * Two fixed integer signatures, one named for MP3 and one for MP4.
 */
namespace A {
    internal enum MediaFileSignature : int {
        Mp3 = 1297101600,
        Mp4 = 1297101856
    }
}
