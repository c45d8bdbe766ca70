using ZALRELIN.Device;

namespace Syromex.Multimedia.MediaInfo
{
    /// <summary>
    /// A media info server: reads what a media file holds and a picture of it.
    /// </summary>
    public interface IRemoteMediaInfo
    {
        /// <summary>The information of the file; null when it is no media file the server reads.</summary>
        IMediaFileInfo GetMediaInfo(string fileName, IFileProvider provider, FILE_TYPE fileType, DEC_MODEL model);

        /// <summary>
        /// A picture of the file fitted into <paramref name="width"/> × <paramref name="height"/>
        /// (aspect ratio kept); <paramref name="time"/> is set to the second of the media it
        /// shows. Null when the file gives none.
        /// </summary>
        IMarshalBitmapData GetThumbnail(string fileName, IFileProvider provider, int width, int height, DEC_MODEL model, ref double time);
    }
}
