namespace ZALRELIN.Device
{
    /// <summary>
    /// An item that may have been read back from deleted records.
    /// </summary>
    public interface IRecoveryDataItem
    {
    }
}
