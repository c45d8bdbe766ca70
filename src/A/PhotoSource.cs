/*
 * Marks a photo's source as Camera (0) or Synced (1).
 */
namespace A {
    internal enum PhotoSource : int {
        Camera = 0,
        Synced = 1
    }
}
