using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZALRELIN.Device
{
    /// <summary>
    /// What is known about a connected phone. The values live in a dictionary under the keys a
    /// subclass prepares in InitDict, so a value never read from the device reads as its default;
    /// a subclass fills them when it loads and raises Changed and Loaded.
    /// </summary>
    public abstract class DeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// The values by key.
        /// </summary>
        protected readonly Dictionary<string, object> dict = new Dictionary<string, object>();

        private string customName;
        private MobilePlatformID osPlatform;
        private Version osVersionCode = new Version(0, 0);
        private BatteryStatus batteryStatus;
        private DeviceDriverInstallState driverInstallState;
        private bool hasRoot;
        private SyncState syncState;
        private int syncVersion;

        /// <summary>
        /// Raised after values changed, for example after a load or a rename.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Raised after a load finished.
        /// </summary>
        public event SyncCompletedHandler Loaded;

        /// <summary>
        /// Prepares the dictionary and takes what the bus reported: its friendly name is the
        /// custom name until the device reports its own.
        /// </summary>
        protected DeviceInfo(DeviceBaseInfo baseInfo)
        {
            InitDict();
            if (baseInfo != null)
            {
                customName = baseInfo.FriendlyName;
                LoadBaseInfo(baseInfo);
            }
        }

        /// <summary>
        /// Puts the keys of the values into the dictionary with their empty values.
        /// </summary>
        protected abstract void InitDict();

        /// <summary>
        /// Reads the values from the device.
        /// </summary>
        public abstract IAsyncTask Load(SyncCompletedHandler completed, object userState);

        /// <summary>
        /// Takes the values the bus reported; empty ones keep what is known.
        /// </summary>
        public virtual void LoadBaseInfo(IDeviceBaseInfo baseInfo)
        {
            if (!string.IsNullOrEmpty(baseInfo.Manufacturer))
            {
                Manufacturer = baseInfo.Manufacturer;
            }
            if (!string.IsNullOrEmpty(baseInfo.Model))
            {
                Model = baseInfo.Model;
            }
            if (baseInfo.OSPlatform != MobilePlatformID.None)
            {
                OSPlatform = baseInfo.OSPlatform;
            }
            if (!string.IsNullOrEmpty(baseInfo.PSN))
            {
                SerialNumber = baseInfo.PSN;
            }
        }

        /// <summary>
        /// The name the user gave the phone.
        /// </summary>
        public virtual string CustomName
        {
            get { return customName; }
            set { customName = value; }
        }

        /// <summary>
        /// The name to show: the custom name, else the model.
        /// </summary>
        public string DisplayName
        {
            get { return string.IsNullOrEmpty(CustomName) ? Model : CustomName; }
        }

        public string Manufacturer
        {
            get { return GetDictString("Manufacturer", string.Empty); }
            set { dict["Manufacturer"] = value; }
        }

        public string Model
        {
            get { return GetDictString("Model", string.Empty); }
            set { dict["Model"] = value; }
        }

        public MobilePlatformID OSPlatform
        {
            get { return osPlatform; }
            set { osPlatform = value; }
        }

        /// <summary>
        /// The system version as the device reports it, e.g. "16.4.1".
        /// </summary>
        public string OSVersion
        {
            get { return GetDictString("OSVersion", string.Empty); }
            set { dict["OSVersion"] = value; }
        }

        /// <summary>
        /// The system version as a number; 0.0 until it is known.
        /// </summary>
        public Version OSVersionCode
        {
            get { return osVersionCode; }
            set { osVersionCode = value ?? new Version(0, 0); }
        }

        public string SerialNumber
        {
            get { return GetDictString("SerialNumber", string.Empty); }
            set { dict["SerialNumber"] = value; }
        }

        public string FirmwareVersion
        {
            get { return GetDictString("FirmwareVersion", string.Empty); }
            set { dict["FirmwareVersion"] = value; }
        }

        public string Baseband
        {
            get { return GetDictString("BaseBand", string.Empty); }
            set { dict["BaseBand"] = value; }
        }

        public string Bootloader
        {
            get { return GetDictString("BootLoader", string.Empty); }
            set { dict["BootLoader"] = value; }
        }

        public string Carrier
        {
            get { return GetDictString("Carrier", string.Empty); }
            set { dict["Carrier"] = value; }
        }

        public string PhoneNumber
        {
            get { return GetDictString("PhoneNumber", string.Empty); }
            set { dict["PhoneNumber"] = value; }
        }

        public string WiFiAddress
        {
            get { return GetDictString("WiFiAddress", string.Empty); }
            set { dict["WiFiAddress"] = value; }
        }

        public string IMEI
        {
            get { return GetDictString("IMEI", string.Empty); }
            set { dict["IMEI"] = value; }
        }

        public string MEID
        {
            get { return GetDictString("MEID", string.Empty); }
            set { dict["MEID"] = value; }
        }

        public string IMSI
        {
            get { return GetDictString("IMSI", string.Empty); }
            set { dict["IMSI"] = value; }
        }

        public string Language
        {
            get { return GetDictString("Language", string.Empty); }
            set { dict["Language"] = value; }
        }

        /// <summary>
        /// The locale name, e.g. "en_US".
        /// </summary>
        public string Locale
        {
            get { return GetDictString("Locale", string.Empty); }
            set { dict["Locale"] = value; }
        }

        /// <summary>
        /// The country of the locale, by its native name.
        /// </summary>
        public string Country
        {
            get { return GetDictString("Country", string.Empty); }
            set { dict["Country"] = value; }
        }

        /// <summary>
        /// The time zone name, e.g. "Europe/Paris".
        /// </summary>
        public string TimeZone
        {
            get { return GetDictString("TimeZone", string.Empty); }
            set { dict["TimeZone"] = value; }
        }

        /// <summary>
        /// The charge, as the text shown, e.g. "87%".
        /// </summary>
        public string BatteryLevel
        {
            get { return GetDictString("BatteryLevel", string.Empty); }
            set { dict["BatteryLevel"] = value; }
        }

        public BatteryStatus BatteryStatus
        {
            get { return batteryStatus; }
            set { batteryStatus = value; }
        }

        /// <summary>
        /// The screen in pixels; empty until it is known.
        /// </summary>
        public Size ScreenSize
        {
            get
            {
                object value;
                if (dict.TryGetValue("ScreenSize", out value) && value is Size)
                {
                    return (Size)value;
                }
                return Size.Empty;
            }
            set { dict["ScreenSize"] = value; }
        }

        /// <summary>
        /// True when the phone grants access to its whole file system.
        /// </summary>
        public bool HasRoot
        {
            get { return hasRoot; }
            set { hasRoot = value; }
        }

        /// <summary>
        /// Which driver the phone is served by on this computer.
        /// </summary>
        public DeviceDriverInstallState DriverInstallState
        {
            get { return driverInstallState; }
            set { driverInstallState = value; }
        }

        public SyncState SyncState
        {
            get { return syncState; }
            set { syncState = value; }
        }

        /// <summary>
        /// Counts up with every load, so readers can tell their copy is stale.
        /// </summary>
        public int SyncVersion
        {
            get { return syncVersion; }
            set { syncVersion = value; }
        }

        /// <summary>
        /// The text under the key; the default when it is missing or no text.
        /// </summary>
        public string GetDictString(string key, string defaultValue)
        {
            object value;
            if (dict.TryGetValue(key, out value))
            {
                string text = value as string;
                if (text != null)
                {
                    return text;
                }
                if (value != null && !(value is Size))
                {
                    return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// The flag under the key; the default when it is missing or no flag.
        /// </summary>
        public bool GetDictBool(string key, bool defaultValue)
        {
            object value;
            if (dict.TryGetValue(key, out value) && value is bool)
            {
                return (bool)value;
            }
            return defaultValue;
        }

        protected virtual void OnChanged(EventArgs e)
        {
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnLoaded(SyncCompletedEventArgs e)
        {
            SyncCompletedHandler handler = Loaded;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
