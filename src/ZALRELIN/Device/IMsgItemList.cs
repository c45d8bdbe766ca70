namespace ZALRELIN.Device
{
    /// <summary>
    /// The messages of a thread.
    /// </summary>
    public interface IMsgItemList : IMobileList<IMsgItem>
    {
        /// <summary>
        /// Adds a new message to the given number.
        /// </summary>
        IMsgItem Add(string number, string body);
    }
}
