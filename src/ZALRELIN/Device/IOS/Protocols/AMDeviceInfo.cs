using System;
using System.Drawing;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// What the device tells about itself over lockdown, read through its AMDevice: the identity
    /// values the device caches on arrival, and the settings and capabilities asked for on demand
    /// (each such read opens its own session).
    /// </summary>
    public class AMDeviceInfo
    {
        private readonly AMDevice device;

        internal AMDeviceInfo(AMDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// Loads the identity values; false while the device has not reported its UniqueDeviceID.
        /// </summary>
        public bool LoadInfo()
        {
            return device.LoadInfo();
        }

        public string UDID
        {
            get { return device.UDID; }
        }

        /// <summary>
        /// The device's UniqueDeviceID (the UDID once the info is loaded).
        /// </summary>
        public string UniqueId
        {
            get
            {
                device.LoadInfo();
                return device.UDID;
            }
        }

        public string ProductType
        {
            get { return device.ProductType; }
        }

        /// <summary>
        /// The iOS version (lockdown ProductVersion), 0.0 until loaded.
        /// </summary>
        public Version ProductVersion
        {
            get { return device.OSVersion; }
        }

        public string DeviceClass
        {
            get { return device.DeviceClass; }
        }

        public string DeviceName
        {
            get { return device.DeviceName; }
        }

        public string DisplayName
        {
            get { return device.DisplayName; }
        }

        public string SerialNumber
        {
            get { return device.SerialNumber; }
        }

        public string Model
        {
            get { return device.Model; }
        }

        public bool SupportAirTraffic
        {
            get { return device.SupportAirTraff; }
        }

        /// <summary>
        /// The file_relay service hands out device data only before iOS 8.3.
        /// </summary>
        public bool SupportFileRelay
        {
            get
            {
                Version version = device.OSVersion;
                return version.Major > 0 && version < new Version(8, 3);
            }
        }

        public bool HasAtcBackDoor
        {
            get { return device.HasAtcBackDoor; }
        }

        public bool FindMyiPhone
        {
            get { return device.FindMyiPhone; }
        }

        public bool BackupWillEncrypt
        {
            get { return device.BackupWillEncrypt; }
        }

        public bool PasswordProtected
        {
            get { return device.PasswordProtected; }
        }

        [Obsolete("判断不准确")]
        public bool HasSyncService(string module)
        {
            return device.HasSyncService(module);
        }

        /// <summary>
        /// Whether iTunes setup was completed on the device (com.apple.mobile.iTunes).
        /// </summary>
        public bool iTunesSetupComplete
        {
            get { return GetBool("com.apple.mobile.iTunes", "iTunesSetupComplete"); }
        }

        /// <summary>
        /// Whether the device has a cellular telephony part.
        /// </summary>
        public bool TelephonyCapability
        {
            get { return GetBool(string.Empty, "TelephonyCapability"); }
        }

        /// <summary>
        /// The SIM's phone number; null when the device has none.
        /// </summary>
        public string PhoneNumber
        {
            get { return GetValue(string.Empty, "PhoneNumber") as string; }
        }

        /// <summary>
        /// The screen in pixels as the device reports it (ScreenWidth and ScreenHeight of
        /// com.apple.mobile.iTunes); Size.Empty when it reports none.
        /// </summary>
        public Size ScreenSize
        {
            get
            {
                using (Session session = device.NewSession)
                {
                    if (session.Started)
                    {
                        NSDictionary dict = session.GetDictValue("com.apple.mobile.iTunes");
                        if (dict != null)
                        {
                            return new Size(dict.TryGetValue("ScreenWidth", 0), dict.TryGetValue("ScreenHeight", 0));
                        }
                    }
                }
                return Size.Empty;
            }
        }

        private bool GetBool(string domain, string key)
        {
            object value = GetValue(domain, key);
            return value is bool && (bool)value;
        }

        private object GetValue(string domain, string key)
        {
            using (Session session = device.NewSession)
            {
                if (session.Started)
                {
                    return session.GetValue(domain, key);
                }
            }
            return null;
        }
    }
}
