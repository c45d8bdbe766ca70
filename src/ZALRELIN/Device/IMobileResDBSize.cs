namespace ZALRELIN.Device
{
    /// <summary>
    /// A manager that knows the size of its device database.
    /// </summary>
    public interface IMobileResDBSize
    {
        long DBSize { get; }
    }
}
