namespace ZALRELIN.Device
{
    /// <summary>
    /// The settings of the phone, one object per kind.
    /// </summary>
    public interface IDeviceSettings
    {
        IWallpaperSetting WallpapaperSetting { get; }

        ISoundSetting SoundSetting { get; }

        IBrightnessSetting BrightnessSetting { get; }

        IDatetimeSetting DatetimeSetting { get; }
    }
}
