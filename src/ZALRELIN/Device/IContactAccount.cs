namespace ZALRELIN.Device
{
    /// <summary>
    /// An account the contacts and groups are kept in.
    /// </summary>
    public interface IContactAccount
    {
        string Name { get; }
    }
}
