namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// The kind of a multi-value of a recovered person: the property id ABMultiValue keeps in its
    /// property column.
    /// </summary>
    public enum DRContactPropertyType
    {
        Phone = 3,
        Email = 4,
        Address = 5,
        Dates = 12,
        IMAddress = 13,
        Website = 22,
        Related = 23,
        SocialProfile = 46,
    }
}
