/*
 * Collects and exposes identity, OS, carrier, locale, battery, screen and media-support details of
 * one connected iOS device. A cheap one-shot pass (LoadBaseInfo) fills a few basics from the
 * underlying AMDevice the first time ProductType or MiniTunesVersion is read. The full pass (Load
 * → LoadWork) opens a lockdown session, reads the base, battery, international and iTunes domains,
 * and writes typed properties plus raw values into the inherited dict. Region and country-code
 * lookups are derived on demand and cached. They fall back to IMSI and locale, and to values
 * copied from another device through Assign.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.Protocols;
using System.Globalization;
using System.Diagnostics;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Many public properties are thin views over the inherited dict, keyed by the names seeded in
    /// InitDict and filled by LoadWork. Others are private fields set only by LoadWork, or live
    /// reads from the underlying AMDevice info.
    /// </summary>
    internal class IOSDeviceInfo : DeviceInfo, IIOSDeviceInfo, IIOSDeviceBaseInfo, IMobileAssignable
    {
        #region 成员变量定义
        /// <summary>
        /// Owning device, used to open sessions, check arrival and reach BaseDevice for live
        /// values.
        /// </summary>
        private IOSDevice device;
        
        /// <summary>
        /// Backing store for DeviceEnclosureColor; stays at its default Color until LoadWork parses
        /// a value.
        /// </summary>
        private Color enclosureColor;

        /// <summary>
        /// Set once LoadBaseInfo() has run, so the quick load happens at most once per instance.
        /// </summary>
        private bool baseLoaded;
        #region iTunesInfo
        /// <summary>
        /// The iTunes capability flags below are written only from the com.apple.mobile.iTunes
        /// domain in LoadWork and default to false.
        /// </summary>
        private bool supportsAirTraffic;

        private bool homeVideosSupported;

        private bool itunesUSupported;

        private bool tvShowRentalsSupported;

        private bool podcastsSupported;

        private bool voiceMemosSupported;

        private bool customerRingtones;

        private bool ringtones;
        #endregion

        /// <summary>
        /// Parsed from TimeZoneOffsetFromUTC as seconds, so 28800 becomes 8 hours.
        /// </summary>
        private TimeSpan timeZoneOffset;

        private string customName;

        private string buildVersion;

        private string simpleModel;

        /// <summary>
        /// Cache for TwoLetterRegionName; it is kept only while it holds a non-empty result.
        /// </summary>
        private string twoLetterRegionName;

        /// <summary>
        /// Cache for CountryCode, following the same rule as twoLetterRegionName.
        /// </summary>
        private string countryCode;

        /// <summary>
        /// CFBundleIdentifier of the first carrier bundle; it feeds both Carrier and the first
        /// region lookup.
        /// </summary>
        private string carrierBundleId;
        #endregion

        #region 构造函数
        /// <summary>
        /// The friendly name from the base info is the initial custom name, until a device name is
        /// read from the device.
        /// </summary>
        public IOSDeviceInfo(IOSDevice device, DeviceBaseInfo baseInfo)
            :base (baseInfo)
        {
            this.device = device;
            // The platform is fixed to Apple here, but LoadBaseInfo(IDeviceBaseInfo) may replace
            // it with any value other than None.
            this.OSPlatform = MobilePlatformID.Apple;
            this.customName = baseInfo.FriendlyName;
        }

        /// <summary>
        /// Seeds dict with empty strings so these keys exist before any load; later loads overwrite
        /// them by key.
        /// </summary>
        protected override void InitDict()
        {
            dict.Add("Manufacturer", string.Empty);
            dict.Add("Model", string.Empty);

            dict.Add("Alias", string.Empty);
            dict.Add("OSVersion", string.Empty);
            dict.Add("DeviceClass", string.Empty);
            dict.Add("ProductType", string.Empty);
            dict.Add("ModelNumber", string.Empty);
            dict.Add("BuildVersion", string.Empty);
            dict.Add("HardwareModel", string.Empty);
            dict.Add("FirmwareVersion", string.Empty);
            dict.Add("CPUArchitecture", string.Empty);
            dict.Add("BaseBand", string.Empty);
            dict.Add("BootLoader", string.Empty);
            dict.Add("Carrier", string.Empty);
            dict.Add("PhoneNumber", string.Empty);
            dict.Add("UniqueDeviceID", string.Empty);
            dict.Add("SerialNumber", string.Empty);
            dict.Add("WiFiAddress", string.Empty);
            dict.Add("BluetoothAddress", string.Empty);
            dict.Add("IMEI", string.Empty);
            dict.Add("IMSI", string.Empty);
            dict.Add("IntegratedCircuitCardIdentity", string.Empty);
            dict.Add("MLBSerialNumber", string.Empty);
            dict.Add("ScreenSize", string.Empty);
        }
        #endregion

        #region IIOSDeviceInfo
        /// <summary>
        /// 加载拔出连接设备时就可以获取到的基本信息
        /// </summary>
        public void LoadBaseInfo()
        {
            // Quick load from the AMDevice info, which needs no lockdown session from this class;
            // it runs only when the device has arrived.
            AMDevice baseDevice = this.device.BaseDevice;
            if (!baseLoaded && baseDevice != null && baseDevice.IsArrived)
            {
                // The flag is set before loading because the nested GetScreenSize call reads
                // Product, then ProductType, then this method again; setting it first stops that
                // recursion. A failed LoadInfo is therefore not retried.
                baseLoaded = true;
                AMDeviceInfo basInfo = baseDevice.Info;
                if (basInfo.LoadInfo())
                {
                    this.ProductType = basInfo.ProductType;

                    this.DeviceClassName = basInfo.DeviceClass;
                    this.customName = basInfo.DeviceName;

                    this.SerialNumber = basInfo.SerialNumber;
                    // The version is kept both as text and as a Version object, for display and
                    // for numeric comparison.
                    this.OSVersion = basInfo.ProductVersion.ToString();
                    this.OSVersionCode = basInfo.ProductVersion;

                    // The size is guessed from ProductType, which was just set above. A zero width
                    // or height means no guess, and then the current ScreenSize is kept.
                    Size screenSize = this.GetScreenSize();
                    if(screenSize.Width != 0 && screenSize.Height != 0)
                        this.ScreenSize = screenSize;

                    this.Model = basInfo.Model;
                }
            }
        }

        /// <summary>
        /// Merges an external base info, copying only fields that carry a value, so empty input
        /// never clears what is already known.
        /// </summary>
        public override void LoadBaseInfo(IDeviceBaseInfo baseInfo)
        {
            if (!string.IsNullOrEmpty(baseInfo.Manufacturer))
            {
                this.Manufacturer = baseInfo.Manufacturer;
            }

            if (!string.IsNullOrEmpty(baseInfo.Model))
            {
                this.Model = baseInfo.Model;
            }

            if (baseInfo.OSPlatform != MobilePlatformID.None)
            {
                this.OSPlatform = baseInfo.OSPlatform;
            }

            // The PSN serves both as serial number and as unique device ID.
            if (!string.IsNullOrEmpty(baseInfo.PSN))
            {
                this.SerialNumber = baseInfo.PSN;
                this.UniqueDeviceID = baseInfo.PSN;
            }
        }

        /// <summary>
        /// IMSI of another device given to Assign; used as a fallback by TwoLetterRegionName and
        /// CountryCode.
        /// </summary>
        internal string sourceDeviceIMSI;

        /// <summary>
        /// Region of another device given to Assign; used by TwoLetterRegionName after both IMSI
        /// lookups fail.
        /// </summary>
        internal string sourceDeviceTwoLetterRegionName;

        /// <summary>
        /// 复制设备参数
        /// </summary>
        /// <param name="source"></param>
        public void Assign(Object source)
        {
            // Both fallbacks are cleared first, so a source lacking an interface leaves the
            // matching field empty rather than stale.
            sourceDeviceIMSI = string.Empty;
            sourceDeviceTwoLetterRegionName = string.Empty;

            var iosInfoSource = source as IIOSDeviceInfo;
            if (iosInfoSource != null)
                sourceDeviceTwoLetterRegionName = iosInfoSource.TwoLetterRegionName;

            var deviceInfoSource = source as IDeviceInfo;
            if (deviceInfoSource != null)
                sourceDeviceIMSI = deviceInfoSource.IMSI;

        }

        /// <summary>
        /// Estimates the screen resolution in pixels from the product family and generation;
        /// Size.Empty means unknown.
        /// </summary>
        public Size GetScreenSize()
        {
            // This is tested before the plain "iPod" prefix, which would also match it.
            if(Product.StartsWith("iPod_Shuffle"))
                return Size.Empty;

            if (Product.StartsWith("iPod"))
                return new Size(240, 320);

            // Stays Size.Empty for any family that no case below matches, including an empty
            // Product.
            Size size = Size.Empty;
            // The size is chosen from the product family and the hardware generation number in
            // ProductType, e.g. 5 for "iPhone5,2".
            string productType = this.ProductType;
            int Major = 0;
            int comma = productType.IndexOf(',');
            // The generation is the text between the family prefix and the comma; for "iPad3,1"
            // that is "3" (indices 4 to 5), giving Major 3. With no comma, or no digits in
            // between, Major stays 0.
            if (comma > Product.Length)
                int.TryParse(productType.Substring(Product.Length, comma - Product.Length), out Major);
            Size size_320_480 = new Size(320, 480);
            Size size_640_960 = new Size(640, 960);
            Size size_640_1136 = new Size(640, 1136);
            Size size_768_1024 = new Size(768, 1024);
            Size size_1536_2048 = new Size(1536, 2048);

            switch (this.Product)
            {
                case "iPhone":
                case "iPod":
                    // For example, "iPhone5,2" gives Major 5, so 640x1136; "iPhone1,2" gives
                    // 320x480; Major 3, 4 or 0 falls to 640x960.
                    switch (Major)
                    {
                        case 1:
                        case 2:
                            size = size_320_480;
                            break;
                        case 5:
                        case 6:
                            size = size_640_1136;
                            break;
                        default:
                            size = size_640_960;
                            break;
                    }
                    break;
                case "iPad":
                    // Generations 3 and 4 map to 1536x2048; every other iPad generation, 0
                    // included, maps to 768x1024.
                    if (Major >= 3 && Major <= 4)
                    {
                        size = size_1536_2048;
                    }
                    else
                    {
                        size = size_768_1024;
                    }
                    break;
            }

            return size;
        }
        #endregion

        #region 加载信息
        /// <summary>
        /// Starts the full load in the background and returns the running task; callback and
        /// userState go to the task.
        /// </summary>
        public override IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            AsyncTask task = this.GetLoadTask(callback, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Returns an unstarted task so a caller can start or chain it; Load is the path that
        /// starts it at once.
        /// </summary>
        internal AsyncTask GetLoadTask(SyncCompletedHandler callback, object userState)
        {
            return new AsyncTask(LoadWork, null, callback, userState);
        }

        /// <summary>
        /// Body of the load task; it returns true only when SyncState ends as Synced. Each early
        /// exit returns false without raising OnChanged or OnLoaded.
        /// </summary>
        private bool LoadWork(AsyncTask task, object userState)
        {
            // A device that has not arrived gives false without touching SyncState.
            if (!this.device.DeviceArrived) return false;

            try
            {
                Loger.WriteLine("Begin Load DeviceInfo", LogLevel.Debug);
                this.SyncState = SyncState.Loading;

                NSDictionary dicBase;
                object enclosureColor;
                NSDictionary dicBattery;
                NSDictionary dicInter;
                NSDictionary dicItunes;
                LockdownErrorCode lec;
                AppleSocket appSocket;
                // All the domain reads share one session, which is disposed before any parsing;
                // parsing then works only on the local copies.
                using (Session session = this.device.NewSession)
                {
                    // An empty domain returns the default lockdown values, such as ProductType,
                    // DeviceName and ProductVersion.
                    dicBase = session.GetDictValue(string.Empty);
                    enclosureColor = session.GetValue(string.Empty, "DeviceEnclosureColor");
                    dicBattery = session.GetDictValue("com.apple.mobile.battery");
                    dicInter = session.GetDictValue("com.apple.international");
                    dicItunes = session.GetDictValue("com.apple.mobile.iTunes");
                    // If the com.apple.afc2 service starts successfully, the device counts as
                    // jailbroken, and HasRoot follows the same result.
                    lec = session.StartService("com.apple.afc2", false, out appSocket);
                    this.Jailbreaked = lec == LockdownErrorCode.Success;
                    this.HasRoot = this.Jailbreaked;
                }

                if (dicBase != null)
                    this.ProductType = dicBase.TryGetValue("ProductType", string.Empty);

                // A missing base dictionary or empty ProductType aborts the load, because model,
                // screen size and Product all depend on it.
                if (dicBase == null || string.IsNullOrEmpty(this.ProductType))
                {
                    Loger.WriteLine("LoadDeviceInfo Error", LogLevel.Error);
                    this.SyncState = SyncState.Error;
                    task.ErrorText = "LoadBaseInfo Error";
                    return false;
                }

                // An empty iTunes domain is also treated as a failed load, and the ErrorText tells
                // the two cases apart.
                if (dicItunes == null || dicItunes.Count == 0)
                {
                    Loger.WriteLine("LoadDeviceInfo Error", LogLevel.Error);
                    this.SyncState = SyncState.Error;
                    task.ErrorText = "LoadItunesInfo Error";
                    return false;
                }

                #region Part base
                string deviceName = dicBase.TryGetValue("DeviceName", string.Empty);
                this.customName = deviceName;
                this.SerialNumber = dicBase.TryGetValue("SerialNumber", string.Empty);
                this.PhoneNumber = dicBase.TryGetValue("PhoneNumber", string.Empty);
                this.WiFiAddress = dicBase.TryGetValue("WiFiAddress", string.Empty);
                this.IMEI = dicBase.TryGetValue("InternationalMobileEquipmentIdentity", string.Empty);
                this.MEID = dicBase.TryGetValue("MobileEquipmentIdentifier", string.Empty);
                this.IMSI = dicBase.TryGetValue("InternationalMobileSubscriberIdentity", string.Empty);
                // Bootloader and FirmwareVersion both read the FirmwareVersion key.
                this.Bootloader = dicBase.TryGetValue("FirmwareVersion", string.Empty);
                this.Baseband = dicBase.TryGetValue("BasebandVersion", string.Empty);
                this.FirmwareVersion = dicBase.TryGetValue("FirmwareVersion", string.Empty);
                this.DeviceColor = dicBase.TryGetValue("DeviceColor", string.Empty);
                this.UniqueDeviceID = dicBase.TryGetValue("UniqueDeviceID", string.Empty);
                this.DeviceClassName = dicBase.TryGetValue("DeviceClass", string.Empty);
                this.DeviceClassName = dicBase.TryGetValue("DeviceClass", string.Empty);
                this.buildVersion = dicBase.TryGetValue("BuildVersion", string.Empty);
                this.PasswordProtected = dicBase.TryGetValue("PasswordProtected", false);
                // The fallback is true when the key is absent, but the TelephonyCapability getter
                // defaults to false when dict has no entry.
                this.TelephonyCapability = dicBase.TryGetValue("TelephonyCapability", true);
                this.TimeZone = dicBase.TryGetValue("TimeZone", string.Empty);
                this.timeZoneOffset = TimeSpan.FromSeconds(dicBase.TryGetValue("TimeZoneOffsetFromUTC", 0));

                object key;
                // ProductVersion is kept as text even if it cannot be parsed; a parse failure
                // leaves OSVersionCode at its prior value.
                if (dicBase.TryGetValue("ProductVersion", out key))
                {
                    string strVersion = key.ToString();
                    this.OSVersion = strVersion;
                    try
                    {
                        this.OSVersionCode = new Version(strVersion);
                    }
                    catch { }
                }

                // The converter returns the full model name and fills pmodel with a short form,
                // which replaces SimpleModel only when non-empty.
                string pmodel = string.Empty;
                if (!string.IsNullOrEmpty(ProductType))
                    this.Model = ProductTypeModelConverter.ModelFromProductType(this.ProductType, ref pmodel);
                if (!string.IsNullOrEmpty(pmodel))
                    this.SimpleModel = pmodel;

                // These copies put the raw lockdown values into dict under the same keys, only for
                // keys present in dicBase, so seeded empty strings remain for absent ones.
                this.SmartCopyPair(dicBase, dict, "Rotation");
                this.SmartCopyPair(dicBase, dict, "ProductType");
                this.SmartCopyPair(dicBase, dict, "UniqueDeviceID");
                this.SmartCopyPair(dicBase, dict, "ModelNumber");
                this.SmartCopyPair(dicBase, dict, "BuildVersion");
                this.SmartCopyPair(dicBase, dict, "HardwareModel");
                this.SmartCopyPair(dicBase, dict, "DeviceColor");
                this.SmartCopyPair(dicBase, dict, "RegionInfo");
                this.SmartCopyPair(dicBase, dict, "CPUArchitecture");
                this.SmartCopyPair(dicBase, dict, "WiFiAddress");
                this.SmartCopyPair(dicBase, dict, "BluetoothAddress");
                this.SmartCopyPair(dicBase, dict, "FirmwareVersion");
                this.SmartCopyPair(dicBase, dict, "ActivationState");
                this.SmartCopyPair(dicBase, dict, "ActivationStateAcknowledged");
                this.SmartCopyPair(dicBase, dict, "IntegratedCircuitCardIdentity");
                this.SmartCopyPair(dicBase, dict, "MLBSerialNumber");
                this.SmartCopyPair(dicBase, dict, "MobileSubscriberCountryCode");
                this.SmartCopyPair(dicBase, dict, "MobileSubscriberNetworkCode");
                this.SmartCopyPair(dicBase, dict, "PhoneNumber");
                this.SmartCopyPair(dicBase, dict, "PasswordProtected");
                this.SmartCopyPair(dicBase, dict, "ProductionSOC");
                this.SmartCopyPair(dicBase, dict, "ProtocolVersion");
                this.SmartCopyPair(dicBase, dict, "SIMStatus");
                this.SmartCopyPair(dicBase, dict, "TimeIntervalSince1970");
                this.SmartCopyPair(dicBase, dict, "TimeZone");
                this.SmartCopyPair(dicBase, dict, "TimeZoneOffsetFromUTC");
                this.SmartCopyPair(dicBase, dict, "UniqueChipID");
                this.SmartCopyPair(dicBase, dict, "Uses24HourClock");
                this.SmartCopyPair(dicBase, dict, "iTunesHasConnected");

                // The enclosure color arrives as an HTML color string; an empty value or "unknown"
                // is skipped, and a parse failure is logged, leaving the color unchanged.
                if (enclosureColor != null)
                {
                    string strEnclosureColor = enclosureColor as string;
                    if (!string.IsNullOrEmpty(strEnclosureColor)
                        && !string.Equals(strEnclosureColor, "unknown"))
                    {
                        try
                        {
                            this.DeviceEnclosureColor = ColorTranslator.FromHtml(strEnclosureColor);
                        }
                        catch (Exception ex)
                        {
                            Loger.Write("Parse Device EnclosureColor error:", ex);
                        }
                    }
                }

                // The carrier array may be missing from the domain-wide dump, so a second session
                // asks for that key directly.
                NSArray carrierArr = dicBase.TryGetValue("CarrierBundleInfoArray", (object)null) as NSArray;
                if (carrierArr == null)
                {
                    using (Session session = this.device.NewSession)
                    {
                        NSPropertyList valuesNode = session.GetValues(string.Empty, "CarrierBundleInfoArray");
                        if (valuesNode != null)
                            carrierArr = valuesNode.ContentArray;
                    }
                }

                // Only the first carrier bundle is used; its identifier is turned into a display
                // name through TelephoneUtils.
                if (carrierArr != null && carrierArr.Count > 0)
                {
                    NSDictionary carrierDic = carrierArr[0] as NSDictionary;
                    if (carrierDic != null)
                    {
                        this.carrierBundleId = carrierDic.TryGetValue("CFBundleIdentifier", string.Empty);
                        if (!string.IsNullOrEmpty(carrierBundleId))
                            this.Carrier = TelephoneUtils.GetCarrierName(carrierBundleId);
                    }
                }

                if (dicInter != null)
                {
                    this.Language = dicInter.TryGetValue("Language", string.Empty);
                    // Locale is stored in full, and region is a working copy that is split below.
                    string region = this.Locale = dicInter.TryGetValue("Locale", string.Empty);
                    if (!string.IsNullOrEmpty(region))
                    {
                        string speciFier = string.Empty;

                        try
                        {
                            // A locale such as "zh_CN", "en-US" or "zh-Hans_CN" is split at the
                            // last '-' or '_'. The part after it is the region, and it is passed to
                            // RegionInfo to get the native country name. If the separator is at
                            // index 0 or is missing, no region is taken.
                            int index = region.LastIndexOfAny(new char[] { '-', '_' });
                            // For "en_US", index is 2, so speciFier is "US" and region becomes
                            // "en". For "zh-Hans_CN", the last '_' gives "CN".
                            if (index > 0)
                            {
                                speciFier = region.Substring(index + 1, region.Length - index - 1);
                                region = region.Substring(0, index);
                            }
                        }
                        catch (Exception)
                        {

                        }

                        // RegionInfo throws on an unknown code such as "419"; the error is logged
                        // and Country stays unchanged.
                        if (!string.IsNullOrEmpty(speciFier))
                        {
                            try
                            {
                                RegionInfo regionInfo = new RegionInfo(speciFier);
                                if (regionInfo != null)
                                    this.Country = regionInfo.NativeName;
                                else
                                    this.Country = speciFier;
                            }
                            catch (Exception ex)
                            {
                                Loger.WriteLine("Parse RegionInfo Error: ", ex);
                            }
                        }
                    }

                    this.SmartCopyPair(dicInter, dict, "Keyboard");
                }

                if (dicBattery != null)
                {
                    // The capacity is shown as a percentage string, for example 85 becomes "85%".
                    if (dicBattery.TryGetValue("BatteryCurrentCapacity", out key))
                        this.BatteryLevel = key.ToString() + "%";
                    // Charging picks Charging or Discharging; FullyCharged, read next, can only
                    // raise that to Full.
                    if (dicBattery.TryGetValue("BatteryIsCharging", out key))
                        this.BatteryStatus = (bool)key == true ? BatteryStatus.Charging : BatteryStatus.Discharging;
                    if (dicBattery.TryGetValue("FullyCharged", out key))
                        this.BatteryStatus = (bool)key == true ? BatteryStatus.Full : this.BatteryStatus;
                }
                #endregion

                #region Part iTunes
                if (dicItunes != null)
                {
                    this.supportsAirTraffic = dicItunes.TryGetValue("SupportsAirTraffic", false);
                    this.homeVideosSupported = dicItunes.TryGetValue("HomeVideosSupported", false);
                    this.itunesUSupported = dicItunes.TryGetValue("iTunesUSupported", false);
                    this.tvShowRentalsSupported = dicItunes.TryGetValue("TVShowRentalsSupported", false);
                    this.podcastsSupported = dicItunes.TryGetValue("PodcastsSupported", false);
                    this.customerRingtones = dicItunes.TryGetValue("CustomerRingtones", false);
                    this.ringtones = dicItunes.TryGetValue("Ringtones", false);
                    this.voiceMemosSupported = dicItunes.TryGetValue("VoiceMemosSupported", false);
                    this.MiniTunesVersion = dicItunes.TryGetValue("MinITunesVersion", string.Empty);

                    // Width and height reported by the iTunes domain replace the estimated size;
                    // absent keys keep the current dimension.
                    Size screenSize = this.ScreenSize;
                    screenSize.Width = dicItunes.TryGetValue("ScreenWidth", screenSize.Width);
                    screenSize.Height = dicItunes.TryGetValue("ScreenHeight", screenSize.Height);
                    this.ScreenSize = screenSize;
                }
                #endregion

                // SyncVersion is bumped on success and on exception, but not on the early
                // validation returns above.
                this.SyncVersion++;
                this.SyncState = SyncState.Synced;
                Loger.WriteLine("End Load DeviceInfo", LogLevel.Debug);
            }
            catch (Exception ex)
            {
                Loger.Write("LoadDeviceInfo Error", ex);
                this.SyncVersion++;
                this.SyncState = SyncState.Error;
                // The exception is rethrown after logging, so OnChanged and OnLoaded are not
                // raised on this path.
                throw;
            }

            // Listeners are notified only after a load that reaches this point, with the Synced
            // result passed to OnLoaded.
            bool ret = this.SyncState == SyncState.Synced;
            this.OnChanged(EventArgs.Empty);
            this.OnLoaded(task.GetCompletedEventArgs(ret));
            return ret;
        }

        /// <summary>
        /// Copies a present key under the same name.
        /// </summary>
        private void SmartCopyPair(NSDictionary source, Dictionary<string, object> target, string key)
        {
            SmartCopyPair(source, target, key, key);
        }

        /// <summary>
        /// Copies a value from source to target under a possibly different key; an absent key
        /// leaves target untouched, and an existing entry is overwritten.
        /// </summary>
        private void SmartCopyPair(NSDictionary source, Dictionary<string, object> target, string srcKey, string targetKey)
        {
            object value;
            if (source.TryGetValue(srcKey, out value))
            {
                target[targetKey] = value;
            }
        }

        /// <summary>
        /// Writes the value only when it is non-empty, so an existing entry is not blanked.
        /// </summary>
        private void SmartSetValue(Dictionary<string, object> dic, string key, string value)
        {
            if (!string.IsNullOrEmpty(value))
                dic[key] = value;
        }
        #endregion

        #region 属性
        /// <summary>
        /// Name shown for the device; the getter falls back to the base name while customName is
        /// empty.
        /// </summary>
        public override String CustomName
        {
            get
            {
                if (string.IsNullOrEmpty(this.customName))
                    return base.CustomName;
                return customName;
            }
            set
            {
                // Empty or unchanged names are ignored, so no session is opened for them.
                if (!string.IsNullOrEmpty(value) && value != this.customName)
                {
                    this.customName = value;
                    base.CustomName = value;
                    // The new name is written to the device as DeviceName through a fresh session,
                    // and listeners are told only after that write.
                    using (Session session = this.device.BaseDevice.NewSession)
                    {
                        session.SetValue(string.Empty, "DeviceName", value);
                        this.OnChanged(new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Builds the media categories from a fixed starting set, then clears flags the device
        /// reports as unsupported and adds custom ringtones and voice memos when supported.
        /// </summary>
        public MediaCategoryType SupportedMediaCategories
        {
            get
            {
                MediaCategoryType mcs = MediaCategoryType.Music | MediaCategoryType.Software | MediaCategoryType.Podcast | MediaCategoryType.Application | MediaCategoryType.Video | MediaCategoryType.iTunesU | MediaCategoryType.Book; // 8067
                if (!this.HomeVideosSupported)
                {
                    mcs = mcs & (~MediaCategoryType.HomeVideo);
                }
                if (!this.iTunesUSupported)
                {
                    mcs = mcs & (~MediaCategoryType.iTunesU);
                }
                if (!this.TVShowRentalsSupported)
                {
                    mcs = mcs & (~MediaCategoryType.TVShowRental);
                }
                if (!this.PodcastsSupported)
                {
                    mcs = mcs & (~MediaCategoryType.Podcast);
                }
                if (this.customerRingtones)
                {
                    mcs = mcs | MediaCategoryType.Custom;
                }
                if (this.voiceMemosSupported)
                {
                    mcs = mcs | MediaCategoryType.Voice;
                }
                return mcs;
            }
        }

        public string UDID
        {
            get
            {
                return this.UniqueDeviceID;
            }
        }

        public String BuildVersion
        {
            get
            {
                return buildVersion;
            }
        }

        public string DeviceName
        {
            get { return this.CustomName; }
        }

        public string SimpleModel
        {
            get { return simpleModel; }
            set { simpleModel = value; }
        }

        /// <summary>
        /// Maps the device class text without regard to case; any other text gives Unknown.
        /// </summary>
        public IOSDeviceClassType DeviceClassType
        {
            get
            {
                switch (this.DeviceClassName.ToLower())
                {
                    case "iphone":
                        return IOSDeviceClassType.iPhone;
                    case "ipad":
                        return IOSDeviceClassType.iPad;
                    case "ipod":
                        return IOSDeviceClassType.iPod;
                    case "itv":
                        return IOSDeviceClassType.iTV;
                    case "iwatch":
                        return IOSDeviceClassType.iWatch;
                    default:
                        return IOSDeviceClassType.Unknown;
                }
            }
        }

        /// <summary>
        /// Stored in dict under DeviceClass, the key that LoadWork also fills.
        /// </summary>
        public string DeviceClassName
        {
            get { return this.GetDictString("DeviceClass", string.Empty); }
            set { this.dict["DeviceClass"] = value; }
        }

        /// <summary>
        /// Reading this triggers the one-time LoadBaseInfo, so the product type is available before
        /// the full load has run.
        /// </summary>
        public string ProductType
        {
            get
            {
                this.LoadBaseInfo();
                return this.GetDictString("ProductType", string.Empty);
            }
            set { this.dict["ProductType"] = value; }
        }

        /// <summary>
        /// The family prefix of ProductType, up to its first digit; for "iPhone5,2" that is
        /// "iPhone".
        /// </summary>
        public string Product
        {
            get
            {
                string productStr = string.Empty;
                string productTypeStr = this.ProductType;
                // The last character is never tested, and a string with no earlier digit gives an
                // empty Product, which GetScreenSize treats as unknown.
                for (int i = 0; i < productTypeStr.Length - 1; i++)
                {
                    if (char.IsNumber(productTypeStr[i]))
                    {
                        productStr = productTypeStr.Substring(0, i);
                        break;
                    }
                }

                return productStr;
            }
        }

        public string UniqueDeviceID
        {
            get { return this.GetDictString("UniqueDeviceID", string.Empty); }
            set { this.dict["UniqueDeviceID"] = value; }
        }

        public string DeviceColor
        {
            get { return this.GetDictString("DeviceColor", string.Empty); }
            set { this.dict["DeviceColor"] = value; }
        }

        /// <summary>
        /// Only LoadWork sets this, after a successful HTML color parse.
        /// </summary>
        public Color DeviceEnclosureColor
        {
            get { return enclosureColor; }
            private set { enclosureColor = value; }
        }

        /// <summary>
        /// Read live from the AMDevice info at each access, not from loaded data.
        /// </summary>
        public bool FindMyiPhone
        {
            get { return this.device.BaseDevice.Info.FindMyiPhone; }
        }

        public bool SupportsAirTraffic
        {
            get { return supportsAirTraffic; }
        }

        public bool HomeVideosSupported
        {
            get { return this.homeVideosSupported; }
        }

        public bool iTunesUSupported
        {
            get { return this.itunesUSupported; }
        }

        public bool TVShowRentalsSupported
        {
            get { return this.tvShowRentalsSupported; }
        }

        public bool VoiceMemosSupported
        {
            get { return this.voiceMemosSupported; }
        }

        public bool PodcastsSupported
        {
            get { return this.podcastsSupported; }
        }

        public bool CustomerRingtones
        {
            get { return this.customerRingtones; }
        }

        public bool Ringtones
        {
            get { return this.ringtones; }
        }

        /// <summary>
        /// Kept in dict and set by LoadWork from the afc2 service check.
        /// </summary>
        public bool Jailbreaked
        {
            get { return GetDictBool("Jailbreaked", false); }
            set { dict["Jailbreaked"] = value; }
        }

        /// <summary>
        /// Each read takes the live value from the AMDevice info and refreshes the dict copy, so
        /// dict reflects the last read.
        /// </summary>
        public bool PasswordProtected
        {
            get
            {
                bool passwordProtected = this.device.BaseDevice.Info.PasswordProtected;
                this.dict["PasswordProtected"] = passwordProtected;
                return passwordProtected;
            }
            set { this.dict["PasswordProtected"] = value; }
        }

        public bool TelephonyCapability
        {
            get { return this.GetDictBool("TelephonyCapability", false); }
            set { this.dict["TelephonyCapability"] = value; }
        }

        /// <summary>
        /// Like ProductType, reading this triggers the one-time LoadBaseInfo before reading
        /// MinITunesVersion from dict.
        /// </summary>
        public string MiniTunesVersion
        {
            get
            {
                this.LoadBaseInfo();
                return this.GetDictString("MinITunesVersion", string.Empty);
            }
            set { this.dict["MinITunesVersion"] = value; }
        }

        public string ModelNumber
        {
            get { return this.GetDictString("ModelNumber", string.Empty); }
        }

        public TimeSpan TimeZoneOffset
        {
            get { return timeZoneOffset; }
        }

        /// <summary>
        /// Two-letter region, tried in order: cache, carrier bundle, this device's IMSI, the
        /// assigned source IMSI, the source's region, then Locale.
        /// </summary>
        public String TwoLetterRegionName
        {
            get
            {
                // A cached non-empty value wins; each failed lookup below overwrites the cache
                // with its empty result, so caching only sticks on success.
                String result = this.twoLetterRegionName;
                if(!string.IsNullOrEmpty(result))
                {
                    return result;
                }

                //优先使用Carrier
                if (!string.IsNullOrEmpty(this.carrierBundleId))
                    result = this.twoLetterRegionName = TelephoneUtils.GetCountryByCarrier(this.carrierBundleId);
                if (!string.IsNullOrEmpty(result)) return result;

                //3.然后使用IMSI
                result = this.twoLetterRegionName = TelephoneUtils.GetCountryByIMSI(this.IMSI);
                if (!string.IsNullOrEmpty(result))
                    return result;

                //4.尝试使用全局设备信息
                result = this.twoLetterRegionName = TelephoneUtils.GetCountryByIMSI(this.sourceDeviceIMSI);
                if (!string.IsNullOrEmpty(result))
                    return result;

                // The source's region is returned without being cached, so later reads repeat the
                // lookups above.
                result = this.sourceDeviceTwoLetterRegionName;
                if(!string.IsNullOrEmpty(result))
                    return result;

                // Last resort; its result is cached and returned even if empty.
                result = this.twoLetterRegionName = TelephoneUtils.GetCountryByLocale(this.Locale);
                return result;
            }
        }

        /// <summary>
        /// Country code, tried in order: cache, this device's IMSI, the assigned source IMSI, then
        /// the derived TwoLetterRegionName.
        /// </summary>
        public string CountryCode
        {
            get
            {
                String result = this.countryCode;
                if (!string.IsNullOrEmpty(result)) return result;

                result = this.countryCode = TelephoneUtils.GetCountryCodeByIMSI(this.IMSI);
                if (!string.IsNullOrEmpty(result))
                    return result;

                result = this.countryCode = TelephoneUtils.GetCountryCodeByIMSI(this.sourceDeviceIMSI);
                if (!string.IsNullOrEmpty(result))
                    return result;

                // Goes through TwoLetterRegionName, so this can also fill the region cache as a
                // side effect.
                result = this.countryCode = TelephoneUtils.GetCountryCodeByLocale(this.TwoLetterRegionName);
                return result;
            }
        }

        /// <summary>
        /// Read live from the AMDevice info at each access.
        /// </summary>
        public bool BackupWillEncrypt
        {
            get
            {
                return this.device.BaseDevice.Info.BackupWillEncrypt;
            }
        }



        /// <summary>
        /// Direct access to the underlying AMDevice of the owning device.
        /// </summary>
        public Protocols.AMDevice BaseDevice
        {
            get 
            {
                return this.device.BaseDevice;
            }
        }

        #endregion
    }
}
