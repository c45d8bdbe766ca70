using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Chat attachment with inline data and a play time.
    /// </summary>
    public interface IAttachment2 : IAttachment
    {
        IAttachmentData Data { get; }
        TimeSpan Duration { get; }
    }
}
