using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Viber message attachment.
    /// </summary>
    public interface IViberAttachment : IAttachment2
    {
    }
}
