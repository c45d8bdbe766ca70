/*
 * Native status codes: Success is 0 and every failure is negative, so a result below 0 marks an
 * error.
 */
namespace A {
    internal enum NativeError : int {
        Failure = -1,
        Success = 0,
        InvalidArgument = -2,
        NotConnected = -19,
        Timeout = -20,
        ReadFailed = -31,
        WriteFailed = -32,
        NotFound = -35,
        AccessDenied = -36,
        Busy = -37
    }
}
