/*
 * Transfer stages numbered in order; Completed, Cancelled and Failed (6–8) are the final three.
 */
namespace A {
    internal enum TransferState : int {
        None = 0,
        Queued = 1,
        Starting = 2,
        Converting = 3,
        Uploading = 4,
        Registering = 5,
        Completed = 6,
        Cancelled = 7,
        Failed = 8
    }
}
