namespace ZALRELIN.Device
{
    /// <summary>
    /// The videos of one video folder.
    /// </summary>
    public interface IVideoList
    {
    }
}
