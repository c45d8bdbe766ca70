/*
 * Contract for records holding an id, key, entity name and entity type.
 */
namespace ZALRELIN.Device.IOS.Protocols
{
    interface IEntityRecord
    {
        int Id { get; set; }
        string Key { get; set; }

        string EntityName { get; set; }
        RecordEntity.EntityType EntityType { get; set; }
    }
}
