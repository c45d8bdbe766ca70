namespace ZALRELIN.Device
{
    /// <summary>
    /// The blocked numbers of the device.
    /// </summary>
    public interface IBlockedCallList
    {
    }
}
