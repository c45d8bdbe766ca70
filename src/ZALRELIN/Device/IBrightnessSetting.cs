namespace ZALRELIN.Device
{
    /// <summary>
    /// The screen brightness of the phone.
    /// </summary>
    public interface IBrightnessSetting
    {
    }
}
