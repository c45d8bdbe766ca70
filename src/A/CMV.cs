/*
 * Keeps the properties of one connected phone and fills them from the device's stores. Most values
 * live in the base dictionary under keys from DAV.I: NS seeds every key with an empty value, and
 * the typed properties read and write through that dictionary. I(handler, state) wraps
 * QueryDeviceProperties in a YMN. That routine reads several raw property sets from a store,
 * checks them, copies and derives fields, then raises LU and completes the result. QH does a
 * one-time lighter read through a gateway, and VC and ZC call it lazily. EC works out a country
 * through a chain of fallbacks and caches the answer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using ZALRELIN.Device;

namespace A
{
	/// <summary>
	/// Data model for device
	/// </summary>
	internal class CMV:GSP, QRN, DJV
	{
		/// <summary>
		/// Every device read in this class starts from this object's ZW member, either as a gateway
		/// or as a disposable store.
		/// </summary>
		private OJV iPhoneDevice;
		private Color deviceColor;
		/// <summary>
		/// Guards QH so the gateway read runs at most once for this instance.
		/// </summary>
		private bool propertiesQueried = false;
		/// <summary>
		/// These capability flags stay false until a sync reads the commcenter set, so before that
		/// SupportedCategories drops the categories that depend on them.
		/// </summary>
		private bool wifiSupported;
		private bool phoneSupported;
		private bool emailSupported;
		private bool mapsSupported;
		private bool weatherSupported;
		private TimeSpan timeDifference;
		private string deviceName;
		private string hardwareModel;
		/// <summary>
		/// Memo for EC. An empty value means no country has been resolved yet, so the fallback
		/// chain runs again.
		/// </summary>
		private string cachedCountry;
		/// <summary>
		/// Taken from the first carrier bundle during a sync. It feeds both Carrier and EC's first
		/// fallback.
		/// </summary>
		private string carrierCode;
		/// <summary>
		/// simImsi and simCountry are set only by CQ and serve as later fallbacks in EC.
		/// </summary>
		internal string simImsi;
		internal string simCountry;
		
		/// <summary>
		/// The type is forced to Phone here. The name starts as deviceInfo.XY until a sync or QH
		/// replaces it.
		/// </summary>
		public CMV(OJV iPhoneDevice, WOB deviceInfo) : base(deviceInfo)
		{
			this.iPhoneDevice = iPhoneDevice;
			base.PH = HOB.Phone;
			
			deviceName = deviceInfo.XY;
		}

		/// <summary>
		/// Seeds the base dictionary with an empty value per key, so TU lookups find an entry
		/// before any sync. Dictionary.Add throws if a key already exists, so the keys must be
		/// distinct and must not be written before this runs.
		/// </summary>
		protected override void NS()
		{
			base.I.Add(DAV.I(149122), string.Empty);
			base.I.Add(DAV.I(149147), string.Empty);
			base.I.Add(DAV.I(149158), string.Empty);
			base.I.Add(DAV.I(149169), string.Empty);
			base.I.Add(DAV.I(149188), string.Empty);
			base.I.Add(DAV.I(149211), string.Empty);
			base.I.Add(DAV.I(149234), string.Empty);
			base.I.Add(DAV.I(149257), string.Empty);
			base.I.Add(DAV.I(149282), string.Empty);
			base.I.Add(DAV.I(149309), string.Empty);
			base.I.Add(DAV.I(149340), string.Empty);
			base.I.Add(DAV.I(149371), string.Empty);
			base.I.Add(DAV.I(149388), string.Empty);
			base.I.Add(DAV.I(121613), string.Empty);
			base.I.Add(DAV.I(149409), string.Empty);
			base.I.Add(DAV.I(149432), string.Empty);
			base.I.Add(DAV.I(149461), string.Empty);
			base.I.Add(DAV.I(149486), string.Empty);
			base.I.Add(DAV.I(149509), string.Empty);
			base.I.Add(DAV.I(149542), string.Empty);
			base.I.Add(DAV.I(149551), string.Empty);
			base.I.Add(DAV.I(149560), string.Empty);
			base.I.Add(DAV.I(149619), string.Empty);
			base.I.Add(DAV.I(149650), string.Empty);
		}

		/// <summary>Query for more properties</summary>
		public void QH()
		{
			JVL gateWay = iPhoneDevice.ZW;
			if (!propertiesQueried)
			{
				if (gateWay != null && gateWay.Z)
				{
					// The flag is set before the read succeeds, so a failed devInfo.I() is not
					// retried. It also stops recursion: JU below reads OC, OC reads VC, and VC
					// calls QH, which now returns at once.
					propertiesQueried = true;
					AVL devInfo = gateWay.I;
					if (devInfo.I())
					{
						this.VC = devInfo.Z;
						this.QC = devInfo.DL;
						this.deviceName = devInfo.BL;
						this.SerialNumber = devInfo.WL;
						base.OSVersion = devInfo.I.ToString();
						base.VH = devInfo.I;
						// JU returns Size.Empty for an unmatched class. The nonzero check keeps
						// the current ScreenSize in that case.
						Size s = this.JU();
						if (s.Width != 0 && s.Height != 0)
						{
							base.ScreenSize = s;
						}
						
						base.Model = devInfo.OL;
					}
				}
			}
		}

        /// <summary>
        /// Merges a TOB, overwriting only fields it actually carries. For example, an empty RY
        /// keeps the current Manufacturer. A serial number sets both SerialNumber and PC, so
        /// DeviceId follows it.
        /// </summary>
        public override void QH(TOB deviceInfo)
        {
            if (!string.IsNullOrEmpty(deviceInfo.RY))
            {
                base.Manufacturer = deviceInfo.RY;
            }
            if (!string.IsNullOrEmpty(deviceInfo.MY))
            {
                base.Model = deviceInfo.MY;
            }
            if (deviceInfo.PH != HOB.Unknown)
            {
                base.PH = deviceInfo.PH;
            }
            if (!string.IsNullOrEmpty(deviceInfo.PY))
            {
                this.SerialNumber = deviceInfo.PY;
                this.PC = deviceInfo.PY;
            }
        }

		/// <summary>
		/// Clears both SIM fields first, so a source that yields nothing leaves them empty rather
		/// than stale. A country already cached in EC still wins over these values.
		/// </summary>
		public void CQ(object source)
		{
			simImsi = string.Empty;
			simCountry = string.Empty;
			DJV deviceInfo = OFV.I(source);
			if (deviceInfo != null)
			{
				simCountry = deviceInfo.EC;
			}
			OXP simInfo = PFV.I(source);
			if (simInfo != null)
			{
				simImsi = simInfo.IMSI;
			}
		}

		/// <summary>
		/// Picks a screen size from the class prefix of VC (the letters before its first digit) and
		/// the number after that prefix (5 in "Abc5,2"). Major 5 or 6 in the first class gives 640x1136.
		/// Major 3 or 4 in the 149705 class gives 1536x2048. A class that matches nothing gives
		/// Size.Empty, which callers treat as unknown.
		/// </summary>
		public System.Drawing.Size JU()
		{
            // These two class prefixes are settled before any version parsing. The first gives no
            // size, and the second gives 240x320 whatever the version.
            if (this.OC.StartsWith(DAV.I(149671)))
			{
				return System.Drawing.Size.Empty;
			}
            else if (this.OC.StartsWith(DAV.I(149696)))
			{
				return new System.Drawing.Size(240, 320);
			}
			
			System.Drawing.Size mediumScreen = System.Drawing.Size.Empty;
			
			string productType = VC;
			int majorVersion = 0;
			int comma = productType.IndexOf(',');
			// The major number is read only when the comma comes after the prefix. For "Abc5,2",
			// OC is "Abc" (length 3) and the comma is at 4, so Substring(3, 1) gives "5". With no
			// comma, IndexOf returns -1 and majorVersion stays 0, which falls to the default
			// branches.
			if (comma > OC.Length)
				int.TryParse(productType.Substring(OC.Length, comma - OC.Length), out majorVersion);
			
			Size SCREEN_3G_3Gs_Size = new Size(320, 480);
			Size SCREEN_4_4S_Size = new Size(640, 960);
			Size SCREEN_5_Size = new Size(640, 1136);
			Size SCREEN_IPAD_OTHER = new Size(768, 1024);
			Size SCREEN_IPAD_RETINA = new Size(1536, 2048);
			
			string deviceClass = OC;
			if (deviceClass != null)
			{
				if (YTV.I(deviceClass, DAV.I(7939)) || YTV.I(deviceClass, DAV.I(149696)))
				{
					// Majors 1 and 2 give 320x480. Any other unlisted major, including an unparsed
					// 0, gives 640x960.
					switch (majorVersion)
					{
						case 1:
						case 2:
							mediumScreen = SCREEN_3G_3Gs_Size;
							break;
						case 5:
						case 6:
							mediumScreen = SCREEN_5_Size;
							break;
						default:
							mediumScreen = SCREEN_4_4S_Size;
							break;
					}
				}
				else if (YTV.I(deviceClass, DAV.I(149705)))
				{
					// Any major other than 3 or 4 gives 768x1024.
					switch (majorVersion)
					{
						case 3:
						case 4:
							mediumScreen = SCREEN_IPAD_RETINA;
							break;
						default:
							mediumScreen = SCREEN_IPAD_OTHER;
							break;
					}
				}
			}
			
			return mediumScreen;
		}

		/// <summary>
		/// Builds the sync result through JU, calls PL on it and returns the same object to the
		/// caller.
		/// </summary>
		public override XJN I(ZALRELIN.Device.SyncCompletedHandler handler, object state)
		{
			YMN asyncResult = JU(handler, state);
			asyncResult.PL();
			return asyncResult;
		}

		internal YMN JU(ZALRELIN.Device.SyncCompletedHandler handler, object state)
		{
			// QueryDeviceProperties becomes the OMN callback. The caller's handler and state are
			// passed through unchanged.
			return new YMN(new OMN(QueryDeviceProperties), null, handler, state);
		}
		
        /// <summary>
        /// Returns true only when SyncState ends as SuccessfullySynced. The two early false returns
        /// skip LU and the completion call, and the first of them also leaves SyncState untouched.
        /// </summary>
        private bool QueryDeviceProperties(YMN asyncResult, object state)
        {
            XBL activationInfo = default(XBL);
            if (!iPhoneDevice.ZW)
            {
                return false;
            }
            POL mobileStore = null;
            FRX deviceProps;
            object colorValue;
            FRX bdadInfo;
            FRX internationalInfo;
            FRX commcenter;
            bool isSuccessful;
            bool alreadyActivated;
            string sn;
            object o;
            string deviceVersion, productRegion, colorText;
            ERX carrierBundles;
            CRX bundleValue;
            FRX carrierBundle;
            string locale, localeValue, region;
            int separator;
            System.Globalization.RegionInfo regionInfo;
            Size size;
            
            try
            {
                JKN.I(DAV.I(149714), MKN.Verbose);
                base.SyncState = EIN.Syncing;
                
                // Every read from this store happens inside this block. The finally disposes the
                // store even if a read throws, and the outer catch then marks the sync failed.
                mobileStore = iPhoneDevice.ZW;
                try
                {
                    deviceProps = mobileStore.Z(string.Empty);
                    colorValue = mobileStore.Z(string.Empty, DAV.I(149757));
                    bdadInfo = mobileStore.Z(DAV.I(149798));
                    internationalInfo = mobileStore.Z(DAV.I(149847));
                    commcenter = mobileStore.Z(DAV.I(149894));
                    // One activation check sets both AC and HasRoot.
                    alreadyActivated = mobileStore.Z(DAV.I(4526), false, ref activationInfo) == MBL.Activated;
                    AC = alreadyActivated;
                    base.HasRoot = alreadyActivated;
                }
                finally
                {
                    if (mobileStore != null)
                    {
                        mobileStore.Dispose();
                    }
                }
                if (deviceProps != null)
                {
                    // Reading VC in the next condition calls QH. On first use, that can replace
                    // the value stored here with the gateway's value.
                    VC = deviceProps.OL(DAV.I(149211), string.Empty);
                }
                
                // A sync is rejected when the main set is missing, has no VC value, or the
                // commcenter set is null or empty. The rejection sets FailSync and returns without
                // raising LU or completing the result.
                if (deviceProps == null || String.IsNullOrEmpty(VC) || commcenter == null || commcenter.Count == 0)
                {
                    JKN.Z(DAV.I(149941), MKN.Critical);
                    base.SyncState = EIN.FailSync;
                    return false;
                }
                
                sn = deviceProps.OL(DAV.I(149982), string.Empty);
                this.deviceName = sn;
                
                SerialNumber = deviceProps.OL(DAV.I(149461), string.Empty);
                base.PhoneNumber = deviceProps.OL(DAV.I(149409), string.Empty);
                base.WiFiAddress = deviceProps.OL(DAV.I(149486), string.Empty);
                base.IMEI = deviceProps.OL(DAV.I(150003), string.Empty);
                base.IMSI = deviceProps.OL(DAV.I(150076), string.Empty);
                base.Bootloader = deviceProps.OL(DAV.I(149309), string.Empty);
                base.Baseband = deviceProps.OL(DAV.I(150151), string.Empty);
                base.FirmwareVersion = deviceProps.OL(DAV.I(149309), string.Empty);
                
                this.SC = deviceProps.OL(DAV.I(150182), string.Empty);
                this.PC = deviceProps.OL(DAV.I(149432), string.Empty);
                
                this.QC = deviceProps.OL(DAV.I(149188), string.Empty);
                this.QC = deviceProps.OL(DAV.I(149188), string.Empty);
                
                hardwareModel = deviceProps.OL(DAV.I(149257), string.Empty);
                
                this.TC = deviceProps.QL(DAV.I(150205), false);
                this.HC = deviceProps.QL(DAV.I(150240), true);
                
                base.TimeZone = deviceProps.OL(DAV.I(150279), string.Empty);
                // A missing key yields 0, so YC becomes TimeSpan.Zero.
                timeDifference = TimeSpan.FromSeconds(deviceProps.BL(DAV.I(150296), 0));
                
                if (deviceProps.TryGetValue(DAV.I(150339), out o))
                {
                    deviceVersion = o.ToString();
                    base.OSVersion = deviceVersion;
                    try
                    {
                        // System.Version needs two to four numeric parts, so a one-part string
                        // such as "7" throws. The catch leaves VH unchanged while OSVersion
                        // already holds the raw string.
                        base.VH = new System.Version(deviceVersion);
                    }
                    catch (System.Exception)
                    {
                    }
                }
                
                productRegion = string.Empty;
                if (!string.IsNullOrEmpty(VC))
                {
                    // IQL.I may also return a region through productRegion. That region is kept in
                    // AU only when it is non-empty, and the locale step below overwrites AU
                    // whenever internationalInfo is present.
                    base.Model = IQL.I((GJN)asyncResult, VC, ref productRegion);
                }
                
                if (!string.IsNullOrEmpty(productRegion))
                {
                    this.AU = productRegion;
                }
                
                // CopyProperty copies only keys present in deviceProps. Absent keys keep their
                // previous dictionary values, which are the empty seeds from NS until a sync
                // supplies them.
                CopyProperty(deviceProps, base.I, DAV.I(150368));
                CopyProperty(deviceProps, base.I, DAV.I(149211));
                CopyProperty(deviceProps, base.I, DAV.I(149432));
                CopyProperty(deviceProps, base.I, DAV.I(149234));
                CopyProperty(deviceProps, base.I, DAV.I(149257));
                CopyProperty(deviceProps, base.I, DAV.I(149282));
                CopyProperty(deviceProps, base.I, DAV.I(150182));
                CopyProperty(deviceProps, base.I, DAV.I(150385));
                CopyProperty(deviceProps, base.I, DAV.I(149340));
                CopyProperty(deviceProps, base.I, DAV.I(149486));
                CopyProperty(deviceProps, base.I, DAV.I(149509));
                CopyProperty(deviceProps, base.I, DAV.I(149309));
                CopyProperty(deviceProps, base.I, DAV.I(150406));
                CopyProperty(deviceProps, base.I, DAV.I(150437));
                CopyProperty(deviceProps, base.I, DAV.I(149560));
                CopyProperty(deviceProps, base.I, DAV.I(149619));
                CopyProperty(deviceProps, base.I, DAV.I(150492));
                CopyProperty(deviceProps, base.I, DAV.I(150547));
                CopyProperty(deviceProps, base.I, DAV.I(149409));
                CopyProperty(deviceProps, base.I, DAV.I(150205));
                CopyProperty(deviceProps, base.I, DAV.I(150602));
                CopyProperty(deviceProps, base.I, DAV.I(150629));
                CopyProperty(deviceProps, base.I, DAV.I(150660));
                CopyProperty(deviceProps, base.I, DAV.I(150679));
                CopyProperty(deviceProps, base.I, DAV.I(150279));
                CopyProperty(deviceProps, base.I, DAV.I(150296));
                CopyProperty(deviceProps, base.I, DAV.I(150722));
                CopyProperty(deviceProps, base.I, DAV.I(150747));
                CopyProperty(deviceProps, base.I, DAV.I(150778));
                
                if (colorValue != null)
                {
                    // FromHtml accepts forms such as "#ff0000", which gives red. A parse failure
                    // is logged and XC keeps its earlier color.
                    colorText = LKV.I(colorValue);
                    if (!string.IsNullOrEmpty(colorText) && !string.Equals(colorText, DAV.I(150815)))
                    {
                        try
                        {
                            XC = System.Drawing.ColorTranslator.FromHtml(colorText);
                        }
                        catch (System.Exception colorError)
                        {
                            JKN.Z(DAV.I(150830), colorError);
                        }
                    }
                }
                
                // When the main set has no carrier bundles, a second store is opened and disposed
                // just for them. Only the first bundle is used.
                carrierBundles = AAV.I(deviceProps.DL(DAV.I(150899), OAV.I));
                if (carrierBundles == null)
                {
                    using (POL bundleStore = iPhoneDevice.ZW)
                    {
                        bundleValue = bundleStore.Z(string.Empty, DAV.I(150899));
                        if (bundleValue != null)
                        {
                            carrierBundles = bundleValue.I;
                        }
                    }
                }
                if (carrierBundles != null && carrierBundles.Count > 0)
                {
                    carrierBundle = IAV.I(carrierBundles[0]);
                    if (carrierBundle != null)
                    {
                        carrierCode = carrierBundle.OL(DAV.I(271), string.Empty);
                        if (!string.IsNullOrEmpty(carrierCode))
                        {
                            base.Carrier = QIV.Z(carrierCode);
                        }
                    }
                }
                
                if (internationalInfo != null)
                {
                    base.Language = internationalInfo.OL(DAV.I(150944), string.Empty);
                    localeValue = internationalInfo.OL(DAV.I(150961), string.Empty);
                    // AU is overwritten even with an empty locale.
                    base.AU = localeValue;
                    locale = localeValue;
                    if (!string.IsNullOrEmpty(locale))
                    {
                        region = string.Empty;
                        try
                        {
                            // Splits the locale at the last '-' or '_'. For example, "en_GB"
                            // gives the language part "en" and the region "GB". A separator at
                            // index 0 means no split, so the region stays empty.
                            separator = locale.LastIndexOfAny(new char[] { '-', '_' });
                            if (separator > 0)
                            {
                                region = locale.Substring(separator + 1, locale.Length - separator - 1);
                                locale = locale.Substring(0, separator);
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                        if (!string.IsNullOrEmpty(region))
                        {
                            try
                            {
                                // The constructor throws ArgumentException for an unknown region
                                // name. The catch logs it and leaves Country as it was, while a
                                // code such as "GB" yields its native name.
                                regionInfo = new System.Globalization.RegionInfo(region);
                                if (regionInfo != null)
                                {
                                    base.Country = regionInfo.NativeName;
                                }
                                else
                                {
                                    base.Country = region;
                                }
                            }
                            catch (System.Exception regionError)
                            {
                                JKN.I(DAV.I(150974), regionError);
                            }
                        }
                    }
                    CopyProperty(internationalInfo, base.I, DAV.I(151023));
                }
                
                if (bdadInfo != null)
                {
                    // BatteryLevel is parsed by BTV.I with a second argument from DAV.I.
                    if (bdadInfo.TryGetValue(DAV.I(151040), out o))
                    {
                        base.BatteryLevel = BTV.I(o.ToString(), DAV.I(151085));
                    }
                    
                    if (bdadInfo.TryGetValue(DAV.I(151088), out o))
                    {
                        // The first flag chooses Charging or Discharging. The next flag replaces
                        // that with Full only when true. A value that is not a bool makes the cast
                        // throw, and the outer catch turns that into a failed sync.
                        base.BatteryStatus = ((bool)o) ? MXP.Charging : MXP.Discharging;
                    }
                    
                    if (bdadInfo.TryGetValue(DAV.I(151123), out o))
                    {
                        base.BatteryStatus = ((bool)o) ? MXP.Full : base.BatteryStatus;
                    }
                }
                
                if (commcenter != null)
                {
                    wifiSupported = commcenter.QL(DAV.I(151148), false);
                    phoneSupported = commcenter.QL(DAV.I(151185), false);
                    emailSupported = commcenter.QL(DAV.I(151224), false);
                    mapsSupported = commcenter.QL(DAV.I(151257), false);
                    weatherSupported = commcenter.QL(DAV.I(151302), false);
                    this.ZC = commcenter.OL(DAV.I(151337), string.Empty);
                    
                    // Each dimension falls back to the current ScreenSize, which may have come
                    // from JU through QH. A missing key therefore keeps that dimension.
                    size = base.ScreenSize;
                    size.Width = commcenter.BL(DAV.I(151370), size.Width);
                    size.Height = commcenter.BL(DAV.I(151393), size.Height);
                    base.ScreenSize = size;
                }
                
                // SyncVersion is bumped on success and on a caught exception, but not on the early
                // returns.
                base.SyncVersion = base.SyncVersion + 1;
                base.SyncState = EIN.SuccessfullySynced;
                JKN.I(DAV.I(151418), MKN.Verbose);
            }
            catch (Exception sde)
            {
                JKN.Z(DAV.I(149941), sde);
                base.SyncVersion = base.SyncVersion + 1;
                base.SyncState = EIN.FailSync;
            }
            isSuccessful = base.SyncState == EIN.SuccessfullySynced;
            // LU is raised before the result completes, so change listeners see the new values
            // before the completion handler runs.
            LU(EventArgs.Empty);
            DU(((KMN)asyncResult).YV(isSuccessful));
            return isSuccessful;
        }
		
		private void CopyProperty(FRX deviceProps, Dictionary<string, object> allProps, string propName)
		{
			CopyProperty(deviceProps, allProps, propName, propName);
		}
		
		/// <summary>
		/// The target key may differ from the source key. The indexer overwrites an existing entry
		/// instead of throwing as Add would.
		/// </summary>
		private void CopyProperty(FRX deviceProps, Dictionary<string, object> allProps, string propRealName, string propName)
		{
			object propVal;
			if (deviceProps.TryGetValue(propRealName, out propVal))
			{
				allProps[propName] = propVal;
			}
		}

		/// <summary>
		/// Falls back to the base name while no device name is known.
		/// </summary>
		public override string CustomName
		{
			get
			{
				if (string.IsNullOrEmpty(deviceName))
				{
					return base.CustomName;
				}
				return deviceName;
			}
			set
			{
				// A change is applied only for a non-empty value that passes WZV.I against the
				// current name. It is then written locally, to the base and to a fresh store, and
				// LU is raised.
				if (!string.IsNullOrEmpty(value) && WZV.I(value, deviceName))
				{
					deviceName = value;
					base.CustomName = value;
					using (POL mobileStore = iPhoneDevice.ZW.I)
					{
						mobileStore.Z(string.Empty, DAV.I(149982), value);
						LU(EventArgs.Empty);
					}
				}
			}
		}

		public ZALRELIN.Device.MediaCategoryType SupportedCategories
		{
			get
			{
				// Starts from all eight categories and removes one per unsupported capability.
				// Before any sync every flag is false, so only Contacts, Messages, Photos and
				// Music remain.
				ZALRELIN.Device.MediaCategoryType categories =
					ZALRELIN.Device.MediaCategoryType.Contacts |
					ZALRELIN.Device.MediaCategoryType.Messages |
					ZALRELIN.Device.MediaCategoryType.Calendar |
					ZALRELIN.Device.MediaCategoryType.Notes |
					ZALRELIN.Device.MediaCategoryType.Photos |
					ZALRELIN.Device.MediaCategoryType.Bookmarks |
					ZALRELIN.Device.MediaCategoryType.Music |
					ZALRELIN.Device.MediaCategoryType.CallLogs;
				if (!RC)
				{
					categories &= ~ZALRELIN.Device.MediaCategoryType.CallLogs;
				}
				if (!MC)
				{
					categories &= ~ZALRELIN.Device.MediaCategoryType.Notes;
				}
				if (!JC)
				{
					categories &= ~ZALRELIN.Device.MediaCategoryType.Bookmarks;
				}
				if (!WeatherSupported)
				{
					categories &= ~ZALRELIN.Device.MediaCategoryType.Calendar;
				}
				return categories;
			}
		}

		public string DeviceId
		{
			get
			{
				return PC;
			}
		}

		public string UF
		{
			get
			{
				return hardwareModel;
			}
		}

		public string LC
		{
			get
			{
				return CustomName;
			}
		}
		
		public string AU { get; set; }

		public UMV WC
		{
			get
			{
				// The lowercased value is tested against five values in order, and the first match
				// wins. No match gives UMV.I.
				string continent = QC.ToLower();
				if (continent != null)
				{
					if (YTV.I(continent, DAV.I(151457)))
					{
						return UMV.Z;
					}
					if (YTV.I(continent, DAV.I(151470)))
					{
						return UMV.LL;
					}
					if (YTV.I(continent, DAV.I(151479)))
					{
						return UMV.DL;
					}
					if (YTV.I(continent, DAV.I(151488)))
					{
						return UMV.WL;
					}
					if (YTV.I(continent, DAV.I(151495)))
					{
						return UMV.QL;
					}
				}
				return UMV.I;
			}
		}
		
		/// <summary>
		/// QC, PC and SC read through TU with an empty default and write straight into the base
		/// dictionary.
		/// </summary>
		public string QC
		{
			get
			{
				return base.TU(DAV.I(149188), string.Empty);
			}
			set
			{
				base.I[DAV.I(149188)] = value;
			}
		}
		
        public string VC
        {
            get
            {
                // The first read of VC triggers QH's gateway read.
                QH();
                return base.TU(DAV.I(149211), string.Empty);
            }
            set
            {
                base.I[DAV.I(149211)] = value;
            }
        }

        /// <summary>
        /// Returns the letters before the first digit. The loop never checks the last character, so
        /// "Abc5,2" gives "Abc", while both "Abc" and "Abc5" give an empty string.
        /// </summary>
        public string OC
		{
			get
			{
				string retVal = string.Empty;
				string f = VC;
				for (int i = 0; i < f.Length - 1; i++)
				{
					char c = f[i];
					if (char.IsNumber(c))
					{
						retVal = f.Substring(0, (i) - (0));
						break;
					}
				}
				return retVal;
			}
		}
		
		public string PC
		{
			get
			{
				return base.TU(DAV.I(149432), string.Empty);
			}
			set
			{
				base.I[DAV.I(149432)] = value;
			}
		}
		
		public string SC
		{
			get
			{
				return base.TU(DAV.I(150182), string.Empty);
			}
			set
			{
				base.I[DAV.I(150182)] = value;
			}
		}
		
		public System.Drawing.Color XC
		{
			get
			{
				return deviceColor;
			}
			
			private set
			{
				deviceColor = value;
			}
			
		}

        /// <summary>
        /// Read live from the device on every access and not cached.
        /// </summary>
        public bool NC
        {
            get
            {
                return iPhoneDevice.ZW.I.Z;
            }
        }

		public bool IC
		{
			get
			{
				return wifiSupported;
			}
		}
		
		public bool RC
		{
			get
			{
				return phoneSupported;
			}
		}
		
		public bool MC
		{
			get
			{
				return emailSupported;
			}
		}
		
		public bool JC
		{
			get
			{
				return mapsSupported;
			}
		}
		
		public bool WeatherSupported
		{
			get
			{
				return weatherSupported;
			}
		}
		
		public bool AC
		{
            get{ return base.HU(DAV.I(151508), false); }
            set
            {
                base.I[DAV.I(151508)] = value;
            }
		}

		/// <summary>
		/// Every get reads the live activation state and writes it into the dictionary. A value set
		/// here lasts only until the next get.
		/// </summary>
		public bool TC
		{
			get
			{
				bool activationState = iPhoneDevice.ZW.I.QL;
				base.I[DAV.I(150205)] = activationState;
				return activationState;
			}
			
			set
			{
				base.I[DAV.I(150205)] = value;
			}
			
		}
		
		public bool HC
		{
			get
			{
                return base.HU(DAV.I(150240), false);
			}
			
			set
			{
                base.I[DAV.I(150240)] = value;
			}
			
		}

		public string ZC
		{
			get
			{
				// Like VC, the first read triggers QH.
				QH();
				return base.TU(DAV.I(151337), string.Empty);
			}
			
			set
			{
                base.I[DAV.I(151337)] = value;
			}
			
		}

		public string GC
		{
			get
			{
				return base.TU(DAV.I(149234), string.Empty);
			}
		}
		
		public TimeSpan YC
		{
			get
			{
				return timeDifference;
			}
		}
		
		/// <summary>
		/// Tries each source in order: the cache, carrierCode, the synced IMSI, simImsi, simCountry
		/// and the locale in AU. Each QIV result is stored in the cache, even when empty, so an
		/// empty result is retried next time. simCountry is returned without being cached.
		/// </summary>
		public string EC
		{
			get
			{
				string c = cachedCountry;
				if (!string.IsNullOrEmpty(c))
				{
					return c;
				}
				
				if (!string.IsNullOrEmpty(carrierCode))
				{
					c = cachedCountry = QIV.I(carrierCode);
				}
				if (!string.IsNullOrEmpty(c))
				{
					return c;
				}
				
				c = cachedCountry = QIV.DL(base.IMSI);
				if (!string.IsNullOrEmpty(c))
				{
					return c;
				}
				
				c = cachedCountry = QIV.DL(simImsi);
				if (!string.IsNullOrEmpty(c))
				{
					return c;
				}
				
				c = this.simCountry;
				if (!string.IsNullOrEmpty(c))
				{
					return c;
				}
				
				c = cachedCountry = QIV.LL(base.AU);
				return c;
			}
		}
		
		/// <summary>
		/// Read live from the device on every access, like NC.
		/// </summary>
		public bool FC
		{
			get
			{
				return iPhoneDevice.ZW.I.WL;
			}
		}
	}
}
