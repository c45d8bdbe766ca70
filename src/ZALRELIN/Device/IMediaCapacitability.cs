namespace ZALRELIN.Device
{
    /// <summary>
    /// A media manager that tells what it can do with its items.
    /// </summary>
    public interface IMediaCapacitability
    {
        MediaCapacitability Capacitabilities { get; }
    }
}
