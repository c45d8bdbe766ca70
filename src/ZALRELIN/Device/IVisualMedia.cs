namespace ZALRELIN.Device
{
    /// <summary>
    /// A media item that has a picture (video or photo).
    /// </summary>
    public interface IVisualMedia
    {
    }
}
