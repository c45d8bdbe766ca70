namespace ZALRELIN.Device
{
    /// <summary>
    /// A device that a backup can be restored onto.
    /// </summary>
    public interface IMobileRestoreMode
    {
        IMobileRestoreManager RestoreManager { get; }
    }
}
