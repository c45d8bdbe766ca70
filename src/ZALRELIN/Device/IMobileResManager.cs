namespace ZALRELIN.Device
{
    /// <summary>
    /// A manager of one kind of the device's data.
    /// </summary>
    public interface IMobileResManager
    {
    }
}
