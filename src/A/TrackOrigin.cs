/*
 * Tells whether a track belongs to the Device (0) or the Library (1).
 */
namespace A {
    public enum TrackOrigin : int {
        Device = 0,
        Library = 1
    }
}
