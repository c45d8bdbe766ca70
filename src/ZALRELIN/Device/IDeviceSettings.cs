namespace ZALRELIN.Device
{
    /// <summary>
    /// The device's settings.
    /// </summary>
    public interface IDeviceSettings
    {
        ISoundSetting SoundSetting { get; }
    }
}
