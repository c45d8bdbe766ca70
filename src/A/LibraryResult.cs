/*
 * Native library result codes with Ok at 0. The listed order does not follow the values: NotFound
 * (203) comes after InvalidArgument (204).
 */
namespace A {
    internal enum LibraryResult : int {
        Ok = 0,
        InternalError = 2,
        PermissionDenied = 3,
        Aborted = 4,
        Busy = 5,
        Locked = 6,
        OutOfMemory = 7,
        Corrupt = 11,
        NotADatabase = 26,
        IoFailure = 34,
        InvalidArgument = 204,
        NotFound = 203,
        NotSupported = 201,
        AlreadyExists = 206
    }
}
