namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Non-generic lookup, so callers can search any property list by Id without knowing its
    /// element type.
    /// </summary>
    public interface IContactPropertyCollection
    {
        IIntIdKeyDataItem Find(int id);
    }
}
