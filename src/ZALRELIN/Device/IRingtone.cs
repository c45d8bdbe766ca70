namespace ZALRELIN.Device
{
    /// <summary>
    /// A ringtone file of the device and the sound role it is assigned to.
    /// </summary>
    public interface IRingtone
    {
        /// <summary>
        /// Device path of the ringtone file.
        /// </summary>
        string Path { get; }

        RingtoneType Type { get; }
    }
}
