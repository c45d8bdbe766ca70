/*
 * Format code passed to the native library's OpenWithFormat and Initialize calls.
 */
namespace A {
    internal enum DatabaseFormat : int {
        Legacy = 1,
        Sqlite = 1000
    }
}
