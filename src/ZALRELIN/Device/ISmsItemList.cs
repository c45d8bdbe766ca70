namespace ZALRELIN.Device
{
    /// <summary>
    /// The messages of a thread, or all messages of the device.
    /// </summary>
    public interface ISmsItemList
    {
        ISmsItem this[int index] { get; }

        /// <summary>The message with the id; null when there is none.</summary>
        ISmsItem Find(int id);

        /// <summary>Adds a new message of the kind to the thread.</summary>
        ISmsItem Add(SmsType smsType, string number, string body);
    }
}
