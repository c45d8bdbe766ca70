/*
 * Kind reported by IDisplayItem.Kind; None is 0, the default value of the enum.
 */
namespace A {
    public enum DisplayKind : int {
        None = 0,
        Device = 1,
        Library = 2,
        Playlist = 3,
        Item = 4
    }
}
