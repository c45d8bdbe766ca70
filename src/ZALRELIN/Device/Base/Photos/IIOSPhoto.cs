namespace ZALRELIN.Device.Base.Photos
{
    /// <summary>
    /// What a photo of an iOS device has beyond IPhoto: its format, live-photo clip, edits and
    /// bursts.
    /// </summary>
    public interface IIOSPhoto : IPhoto
    {
        bool IsHeifPhoto { get; }

        bool IsRawPhoto { get; }

        bool IsLivePhoto { get; }

        bool Favorited { get; }

        /// <summary>
        /// Edited on the device.
        /// </summary>
        bool IsAdjustment { get; }

        string LivePhotoName { get; }

        string LivePhotoPath { get; }

        bool CanDelete { get; }

        IOSPhotoStates PhotoState { get; }

        bool BurstCover { get; }

        string BurstId { get; }

        /// <summary>
        /// For a photo of a shared iCloud album: its file is on the device.
        /// </summary>
        bool IsCloudExist { get; set; }
    }
}
