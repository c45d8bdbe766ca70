namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Contract for a contact property: an entry of a contact's list, found there by its Id.
    /// </summary>
    public interface IContactProperty
    {
        int Id { get; }
    }
}
