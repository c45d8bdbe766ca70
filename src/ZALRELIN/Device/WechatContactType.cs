namespace ZALRELIN.Device
{
    /// <summary>
    /// Kind of a WeChat contact, from the type column of the contact table.
    /// </summary>
    public enum WechatContactType
    {
        Unknown = 0,
        Friend = 1,
        ChatRoom = 2,
        OfficialAccount = 3,
    }
}
