namespace ZALRELIN.Device
{
    /// <summary>
    /// Send state of a text message. The SMS databases of the iOS versions name the same states
    /// differently (Receive, Received, received; Send, SendComplete, sent; SendFailed, Failed,
    /// sendFailed), so those names share one value.
    /// </summary>
    public enum SmsSendState
    {
        unknown = 0,

        Receive = 1,
        Received = Receive,
        received = Receive,

        Send = 2,
        SendComplete = Send,
        sent = Send,

        SendFailed = 3,
        Failed = SendFailed,
        sendFailed = SendFailed,

        Sending = 4,
        WaitForSend = 5,
        SendCancel = 6,
        Stop = 7,
        sendInterrupted = 8,
        queued = 9,
        delivered = 10,
    }
}
