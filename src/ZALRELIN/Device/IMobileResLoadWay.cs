namespace ZALRELIN.Device
{
    /// <summary>
    /// A manager that tells the sources it can load its data from.
    /// </summary>
    public interface IMobileResLoadWay
    {
        MobileResLoadWays LoadWays { get; }
    }
}
