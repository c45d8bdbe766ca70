namespace Syromex.Multimedia
{
    /// <summary>
    /// How the media info server decodes a file; AUTOMATIC lets it choose.
    /// </summary>
    public enum DEC_MODEL
    {
        AUTOMATIC = 0,
    }
}
