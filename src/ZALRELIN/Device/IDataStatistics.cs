namespace ZALRELIN.Device
{
    /// <summary>
    /// How many items of each kind the phone holds and the space they take.
    /// </summary>
    public interface IDataStatistics
    {
    }
}
