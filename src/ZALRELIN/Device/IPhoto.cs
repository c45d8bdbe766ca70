using System;
using System.Drawing;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A photo or video of the device photo library.
    /// </summary>
    public interface IPhoto : IObjectIdKeyDataItem, IThumbnailMedia
    {
        string Title { get; }

        string FileName { get; }

        long Size { get; }

        MediaType MediaType { get; }

        DateTime AddedTime { get; }

        DateTime ModifiedTime { get; }

        Size Resolution { get; }

        /// <summary>
        /// PositiveInfinity when the photo has no location.
        /// </summary>
        double Latitude { get; }

        double Longitude { get; }

        /// <summary>
        /// Marks the photo deleted; the device copy goes with the next save.
        /// </summary>
        void Delete();
    }
}
