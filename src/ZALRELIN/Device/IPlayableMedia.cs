namespace ZALRELIN.Device
{
    /// <summary>
    /// A media file that can be played.
    /// </summary>
    public interface IPlayableMedia
    {
        /// <summary>
        /// The play time.
        /// </summary>
        double Duration { get; }
    }
}
