namespace ZALRELIN.Device
{
    /// <summary>
    /// How many items of one kind the phone holds and the space they take, in bytes.
    /// </summary>
    public interface IStatItem
    {
        int Count { get; }

        long Size { get; }
    }
}
