namespace ZALRELIN.Device
{
    /// <summary>
    /// Encoding settings a manager gives for the files it takes (built by the conversion layer for
    /// the device's screen, the target media type and platform); the device layer only passes
    /// them on.
    /// </summary>
    public interface IEncodeParams
    {
    }
}
