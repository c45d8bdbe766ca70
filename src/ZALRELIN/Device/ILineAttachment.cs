using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Line message attachment.
    /// </summary>
    public interface ILineAttachment : IAttachment
    {
    }
}
