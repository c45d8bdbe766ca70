namespace ZALRELIN.Device
{
    /// <summary>
    /// Whether a voicemail was listened to or deleted.
    /// </summary>
    public enum VoicemailState
    {
        Unread = 0,
        Read = 1,
        Deleted = 2,
    }
}
