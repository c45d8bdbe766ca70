/*
 * Sync stages numbered in order, from Idle (0) to Closed (5).
 */
namespace A {
    internal enum SyncStage : int {
        Idle = 0,
        Connecting = 1,
        Handshaking = 2,
        Transferring = 3,
        Finishing = 4,
        Closed = 5
    }
}
