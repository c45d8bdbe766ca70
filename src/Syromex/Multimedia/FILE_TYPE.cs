namespace Syromex.Multimedia
{
    /// <summary>
    /// The container format a media file is read as; AUTOMATIC tells it from the file's name and
    /// content.
    /// </summary>
    public enum FILE_TYPE
    {
        AUTOMATIC = 0,
    }
}
