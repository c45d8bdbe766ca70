/*
 * Gives an IOS device its wallpaper and sound settings. Each settings object is created on first
 * access and then reused. Brightness and date/time settings throw NotSupportedException.
 * MarkDirted forwards to whichever settings managers already exist, so ones never requested are
 * skipped.
 */
using System;

namespace ZALRELIN.Device.IOS
{
	internal class DeviceSettingManager : IDeviceSettings
	{
		private IOSDevice device;
		private WallpaperSettingManager wallpaperSettings;
		private SoundSettingManager soundSettings;

		public DeviceSettingManager(IOSDevice device)
		{
			this.device = device;
		}

		public void MarkDirted()
		{
			if(wallpaperSettings != null)
				wallpaperSettings.MarkDirted();
			if(soundSettings != null)
				soundSettings.MarkDirted();
		}

		#region Implement IDeviceSetting
		public IWallpaperSetting WallpapaperSetting
		{
			get
			{
				if(wallpaperSettings == null)
					wallpaperSettings = new WallpaperSettingManager(device);

				return wallpaperSettings;
			}
		}

		/// <summary>
		/// Explicit interface member that returns the same lazily built SoundSettingManager as the
		/// public property.
		/// </summary>
		ISoundSetting IDeviceSettings.SoundSetting
		{
			get { return SoundSetting; }
		}

		public SoundSettingManager SoundSetting
		{
			get
			{
				if(soundSettings== null)
					soundSettings = new SoundSettingManager(device);

				return soundSettings;
			}
		}

		public IBrightnessSetting BrightnessSetting
		{
			get { throw new NotSupportedException(); }
		}

		public IDatetimeSetting DatetimeSetting
		{
			get { throw new NotSupportedException(); }
		}
		#endregion
	}
}
