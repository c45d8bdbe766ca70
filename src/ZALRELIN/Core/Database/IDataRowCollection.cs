using ZALRELIN.Device;

namespace ZALRELIN.Core.Database
{
    /// <summary>
    /// The collections a contact's rows refer to, shared by the properties of the contacts.
    /// </summary>
    public interface IDataRowCollection
    {
        /// <summary>
        /// The groups a group property looks its group up in.
        /// </summary>
        IContactGroupList ContactGroups { get; }
    }
}
