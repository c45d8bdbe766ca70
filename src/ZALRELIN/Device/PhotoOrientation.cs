namespace ZALRELIN.Device
{
    /// <summary>
    /// Clockwise rotation that shows a photo upright.
    /// </summary>
    public enum PhotoOrientation
    {
        None = 0,
        Rotate90 = 90,
        Rotate180 = 180,
        Rotate270 = 270
    }
}
