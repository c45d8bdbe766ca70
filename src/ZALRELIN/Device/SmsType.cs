namespace ZALRELIN.Device
{
    /// <summary>
    /// Kind of a text message. The SMS databases of the iOS versions name the same kinds
    /// differently (SMS, normal; Madrid, iMessage; MMS, Mms), so those names share one value. Free
    /// is a plain message that is not an iMessage; a thread is Unknow when it mixes iMessages and
    /// plain messages, and All when it needs both an iMessage chat and an SMS group.
    /// </summary>
    public enum SmsType
    {
        Unknow = -1,

        SMS = 0,
        Free = SMS,
        normal = SMS,

        MMS = 1,
        Mms = MMS,

        Madrid = 2,
        iMessage = Madrid,

        Chat = 3,

        All = 4,
    }
}
