/*
 * Tells the native field setters whether an id belongs to a track or a playlist.
 */
namespace A {
    internal enum StringFieldOwner : int {
        Track = 1,
        Playlist = 6
    }
}
