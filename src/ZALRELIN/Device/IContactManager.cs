namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the address book of the device.
    /// </summary>
    public interface IContactManager
    {
        IContactAccountList Accounts { get; }

        IContactList Contacts { get; }

        IContactGroupList Groups { get; }

        IContactPropertyLabelList Labels { get; }
    }
}
