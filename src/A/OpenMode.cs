/*
 * Open modes for INativeMediaLibrary.OpenFile, from Read (0) through Create (3).
 */
namespace A {
    internal enum OpenMode : int {
        Read = 0,
        Write = 1,
        ReadWrite = 2,
        Create = 3
    }
}
