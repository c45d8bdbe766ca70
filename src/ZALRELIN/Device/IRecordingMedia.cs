using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A voice memo.
    /// </summary>
    public interface IRecordingMedia
    {
        object Id { get; }

        int FolderId { get; }

        string Title { get; }

        /// <summary>
        /// The path of the recording on the device.
        /// </summary>
        string Path { get; }

        string FileName { get; }

        DateTime AddedTime { get; }

        double Duration { get; }

        DataItemState ItemState { get; }
    }
}
