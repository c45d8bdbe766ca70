namespace ZALRELIN.Device
{
    /// <summary>
    /// Content kind of a chat message, as the chat stores classify it.
    /// </summary>
    public enum MsgType
    {
        Text = 0,
        Image = 1,
        Audio = 2,
        Video = 3,
        Location = 4,
        Contact = 5,
        File = 6,
        Sticker = 7,
        Call = 8,
    }
}
