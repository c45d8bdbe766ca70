namespace ZALRELIN.Device
{
    /// <summary>
    /// A contact of the third contact model.
    /// </summary>
    public interface ICountact3
    {
    }
}
