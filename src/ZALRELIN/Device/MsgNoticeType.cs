namespace ZALRELIN.Device
{
    /// <summary>
    /// Whether a chat message was written by a person or is a notice the app itself put in the
    /// conversation (a member joined, the subject changed).
    /// </summary>
    public enum MsgNoticeType
    {
        None = 0,
        System = 1,
    }
}
