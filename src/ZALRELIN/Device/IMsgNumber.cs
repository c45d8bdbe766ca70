using ZALRELIN.Device.Base;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A number of a thread or a call, with the contact it belongs to (id, name, picture).
    /// </summary>
    public interface IMsgNumber
    {
        string Number { get; }

        int ContactId { get; set; }

        string ContactName { get; set; }

        BaseThumbnailImage HeadImage { get; set; }
    }
}
