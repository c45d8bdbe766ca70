/*
 * Keeps a device's identity, capabilities and status as typed properties, most of them stored in
 * the base class's string-keyed dictionary base.I, which KJ seeds and Synchronize fills.
 * Synchronize runs inside the ITK task built by NHB(handler, state) and returned by Z. It opens a
 * connection from owner.VC, reads several value sets, maps them onto properties and the
 * dictionary, and reports the outcome through MAB and LAB. GU() is a one-time fallback that copies
 * values from owner.VC's cached data, and the XEB and NFB getters call it. RFB and II derive
 * provider and number lazily from carrierCode, IMSI and the strings ND stores, caching them in
 * providerName and numberValue.
 */
using System;
using System.Collections.Generic;
namespace A
{
    using System.Drawing;

    class EYF : LTB, GYF, HHK
    {
        /// <summary>
        /// Source of every connection, cached data set and live flag this class reads; each use
        /// goes through owner.VC again.
        /// </summary>
        NYF owner;
        Color color;
        /// <summary>
        /// Guards GU so the cached data is copied at most once per instance; nothing clears it.
        /// </summary>
        bool dataLoaded;
        /// <summary>
        /// Capability flags filled from the last value set in Synchronize; each becomes false when
        /// its key is absent there.
        /// </summary>
        bool extraFeature;
        bool featureA;
        bool featureB;
        bool featureC;
        bool featureD;
        bool featureE;
        bool featureF;
        bool featureG;
        /// <summary>
        /// Read as whole seconds in Synchronize and zero when the key is missing.
        /// </summary>
        TimeSpan timeOffset;
        /// <summary>
        /// Local name that shadows base.CustomName while non-empty; the constructor, GU,
        /// Synchronize and the CustomName setter write it.
        /// </summary>
        string customName;
        string extraValue;
        string modelCode;
        /// <summary>
        /// Caches for RFB and II; an empty value makes the next read run the lookup chain again.
        /// </summary>
        string providerName;
        string numberValue;
        /// <summary>
        /// Code read from the first network entry in Synchronize; it is the first source RFB tries
        /// after its cache.
        /// </summary>
        string carrierCode;
        /// <summary>
        /// IMSI and provider strings supplied by ND; each ND call resets both, and they serve as
        /// late fallbacks in RFB and II.
        /// </summary>
        internal string aik;
        internal string ail;

        /// <summary>
        /// The cast to SUD selects the base constructor that takes SUD; KU starts as TUD.AB until
        /// GU(SUD) copies a kind other than TUD.I.
        /// </summary>
        public EYF(NYF owner, DNB info) : base((SUD) info)
        {
            this.owner = owner;
            KU = TUD.AB;
            customName = info.ZX;
        }

        /// <summary>
        /// Seeds base.I with empty strings for the keys the properties read, so PHB finds an entry
        /// before any sync. base.I is used as a Dictionary&lt;string, object&gt; elsewhere, and Add
        /// throws on a key already present, so this must run against a dictionary that lacks these
        /// keys. The property setters and CopyValue use the indexer, which overwrites.
        /// </summary>
        protected override void KJ()
        {
            base.I.Add(VZF.I(170485), string.Empty);
            base.I.Add(VZF.I(170510), string.Empty);
            base.I.Add(VZF.I(170521), string.Empty);
            base.I.Add(VZF.I(170532), string.Empty);
            base.I.Add(VZF.I(170551), string.Empty);
            base.I.Add(VZF.I(170574), string.Empty);
            base.I.Add(VZF.I(170597), string.Empty);
            base.I.Add(VZF.I(170620), string.Empty);
            base.I.Add(VZF.I(170645), string.Empty);
            base.I.Add(VZF.I(170672), string.Empty);
            base.I.Add(VZF.I(170703), string.Empty);
            base.I.Add(VZF.I(170734), string.Empty);
            base.I.Add(VZF.I(170751), string.Empty);
            base.I.Add(VZF.I(141847), string.Empty);
            base.I.Add(VZF.I(170772), string.Empty);
            base.I.Add(VZF.I(170795), string.Empty);
            base.I.Add(VZF.I(170824), string.Empty);
            base.I.Add(VZF.I(170849), string.Empty);
            base.I.Add(VZF.I(170872), string.Empty);
            base.I.Add(VZF.I(170905), string.Empty);
            base.I.Add(VZF.I(170914), string.Empty);
            base.I.Add(VZF.I(170923), string.Empty);
            base.I.Add(VZF.I(170982), string.Empty);
            base.I.Add(VZF.I(171013), string.Empty);
        }

        /// <summary>
        /// Copies identity values from owner.VC's cached data the first time that data exists and
        /// its Z flag is set. The values are applied only when its I() check passes, yet dataLoaded
        /// is set either way, so a failed check is not retried. Screen size from NHB is taken only
        /// when both dimensions are non-zero, so Size.Empty never overwrites a known size.
        /// </summary>
        public void GU() 
        {
            XYE data_file_650F = owner.VC;
            
            if (!dataLoaded)
            {
                if (data_file_650F != null)
                {
                    if (data_file_650F.Z)
                    {
                        // Set before any property is read: NHB reads YEB, which reads XEB, whose
                        // getter calls GU again, and this flag ends that recursion.
                        dataLoaded = true;
                        YYE info_file_650F = data_file_650F.I;
            
                        if (info_file_650F.I())
                        {
                            XEB = info_file_650F.Z;
                            WEB = info_file_650F.AB;
                            customName = info_file_650F.EB;
                            SerialNumber = info_file_650F.CB;
                            base.OSVersion = info_file_650F.I.ToString();
                            base.IU = info_file_650F.I;
                            Size size_650F = NHB();
                            
                            if (size_650F.Width != 0)
                            {
                                if (size_650F.Height != 0)
                                {
                                    base.ScreenSize = size_650F;
                                }
                            }
                            
                            base.Model = info_file_650F.GB;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges another description into this one field by field: empty strings and the TUD.I
        /// kind count as not given and leave the current value. The XX value becomes both
        /// SerialNumber and ZEB, so DeviceIdentifier follows it.
        /// </summary>
        public override void GU(SUD source)
        {
            if (!string.IsNullOrEmpty(source.CY))
            {
                base.Manufacturer = source.CY;
            }
            if (!string.IsNullOrEmpty(source.DY))
            {
                base.Model = source.DY;
            }
            if (source.KU != TUD.I)
            {
                base.KU = source.KU;
            }
            if (!string.IsNullOrEmpty(source.XX))
            {
                SerialNumber = source.XX;
                ZEB = source.XX;
            }
        }

        /// <summary>
        /// Takes provider and IMSI strings from an outside object for the fallbacks in RFB and II.
        /// Both fields are cleared first, so a lookup that returns null leaves its field empty
        /// instead of keeping an older value. RFB returns its cache first, so a new ND call affects
        /// RFB only while providerName is still empty.
        /// </summary>
        public void ND(object source)
        {
            this.aik = string.Empty;
            this.ail = string.Empty;
            
            GYF root = QJG.I(source);
            if (root != null)
            {
            	this.ail = root.RFB;
            }
            
            OWH device = RJG.I(source);
            if (device != null)
            {
                this.aik = device.IMSI;
            }
        }

        /// <summary>
        /// Screen size inferred from the model family (YEB) and the hardware generation. Size.Empty
        /// means unknown, and callers treat it as "do not set".
        /// </summary>
        public Size NHB()
        {
            if (YEB.StartsWith(VZF.I(171034)))
            {
                return Size.Empty;
            }
            else if (YEB.StartsWith(VZF.I(171059)))
            {
                return new Size(240, 320);
            }
            else
            {
                Size screen = Size.Empty;
                // The major is the hardware generation in the identity string XEB, e.g. 5 for
                // "Ab5,2".
                string productType = XEB;
                int major = 0;
                // When there is no comma, or it does not come after the family prefix, major stays
                // 0 and each table below falls to its default case; a failed TryParse also leaves
                // 0.
                int comma = productType.IndexOf(',');
                if (comma > YEB.Length)
                    int.TryParse(productType.Substring(YEB.Length, comma - YEB.Length), out major);
                
                // Portrait sizes, width by height, used by the two tables below.
                Size sq_commsmall = new Size(320, 480);
                Size hg_commport = new Size(640, 960);
                Size db_commport500 = new Size(640, 1136);
                Size port_comm = new Size(768, 1024);
                Size port_comm2048 = new Size(1536, 2048);
                
                string model = YEB;
                if (model != null)
                {
                    // Example: for this family, generation 1 or 2 gives 320x480, 5 or 6 gives
                    // 640x1136, and any other major gives 640x960.
                    if (model == VZF.I(10678) || model == VZF.I(171059))
                    {
                        switch (major)
                        {
                            case 1:
                            case 2:
                                screen = sq_commsmall;
                                break;
        
                            case 5:
                            case 6:
                                screen = db_commport500;
                                break;
        
                            default:
                                screen = hg_commport;
                                break;
                        }
                    }
                    else if (model == VZF.I(171068))
                    {
                        // For this family, generation 3 or 4 gives 1536x2048, and any other major,
                        // including 0 from a failed parse, gives 768x1024.
                        switch (major)
                        {
                            case 3:
                            case 4:
                                screen = port_comm2048;
                                break;
        
                            default:
                                screen = port_comm;
                                break;
                        }
                    }
                }
                
                // A family matching neither table leaves screen as Size.Empty, which GU skips.
                return screen;
            }
        }

	    /// <summary>
	    /// Builds the sync task around Synchronize and calls IB on it before returning it; the
	    /// boolean from IB is not passed to the caller.
	    /// </summary>
	    public override AGK Z(ZALRELIN.Device.SyncCompletedHandler handler, object state)
	    {
            ITK conn_device = NHB(handler, state);
            bool device_connect = conn_device.IB();
            return conn_device;
	    }
	    
	    /// <summary>
	    /// The task's work delegate is Synchronize, and handler and state are passed through
	    /// unchanged.
	    /// </summary>
	    internal ITK NHB(ZALRELIN.Device.SyncCompletedHandler handler, object state)
	    {
            return new ITK(Synchronize, null, handler, state);
	    }
	    
	    /// <summary>
	    /// Reads the device over a connection from owner.VC and updates this object, returning true
	    /// only when SyncState ends as ZGK.AB. If owner.VC tests false, it returns at once without
	    /// changing SyncState or raising events. Otherwise every path raises MAB and passes the
	    /// result to LAB through task.VF. SyncVersion rises on success and on an exception, but not
	    /// when required values are missing.
	    /// </summary>
	    private bool Synchronize(ITK task, object state)
	    {
	        HCF status = default(HCF);

	        if (!owner.VC)
	        {
	            return false;
	        }
	        
	        try
	        {
	            VPK.I(VZF.I(171077), UPK.AB);
	            // ZGK.Z marks the sync as running until one of the end states below is set.
	            SyncState = ZGK.Z;
	            
	            TQK info_connection;
	            object hardware_info;
	            TQK activation_info;
	            TQK location_info;
	            TQK colour_information;
	            bool jail_broken;
	            
	            // Every read except the network fallback further down happens inside this one
	            // connection, which is disposed before the values are mapped.
	            using (SBF connection_information = owner.VC)
	            {
	                info_connection = connection_information.Z(string.Empty);
                    hardware_info = connection_information.Z(string.Empty, VZF.I(171120));
	                activation_info = connection_information.Z(VZF.I(171161));
	                location_info = connection_information.Z(VZF.I(171210));
	                colour_information = connection_information.Z(VZF.I(169498));
	                // The root flag is true only when the read returns PCF.I; any other status
	                // counts as false.
	                KFB = jail_broken = connection_information.Z(VZF.I(4919), false, ref status) == PCF.I;
	                base.HasRoot = jail_broken;
                }

	            if (info_connection != null)
	            {
	                // Reading XEB back runs GU first, which may fill it from owner.VC's cached
	                // data if GU has not done so yet.
	                XEB = info_connection.GB(VZF.I(170574), string.Empty);
	            }
	            
	            // A sync needs the main value set, a non-empty XEB and a non-empty last value set.
	            // Without them it ends as ZGK.CB, raises its events here and returns early,
	            // skipping the SyncVersion step.
	            if (info_connection == null || string.IsNullOrEmpty(XEB) || colour_information == null || colour_information.Count == 0)
	            {
	                VPK.Z(VZF.I(171257), UPK.OB);
	                SyncState = ZGK.CB;
	                MAB(EventArgs.Empty);
	                LAB(task.VF(false));
	                return false;
	            }
	            else
	            {
	                customName = info_connection.GB(VZF.I(171298), string.Empty);
	                SerialNumber = info_connection.GB(VZF.I(170824), string.Empty);
	                base.PhoneNumber = info_connection.GB(VZF.I(170772), string.Empty);
	                base.WiFiAddress = info_connection.GB(VZF.I(170849), string.Empty);
	                base.IMEI = info_connection.GB(VZF.I(171319), string.Empty);
	                base.IMSI = info_connection.GB(VZF.I(171392), string.Empty);
	                base.Bootloader = info_connection.GB(VZF.I(170672), string.Empty);
	                base.Baseband = info_connection.GB(VZF.I(171467), string.Empty);
	                base.FirmwareVersion = info_connection.GB(VZF.I(170672), string.Empty);
	                AFB = info_connection.GB(VZF.I(171498), string.Empty);
	                ZEB = info_connection.GB(VZF.I(170795), string.Empty);
	                WEB = info_connection.GB(VZF.I(170551), string.Empty);
	                WEB = info_connection.GB(VZF.I(170551), string.Empty);
	                extraValue = info_connection.GB(VZF.I(170620), string.Empty);
	                LFB = info_connection.DB(VZF.I(171521), false);
	                MFB = info_connection.DB(VZF.I(171556), true);
	                base.TimeZone = info_connection.GB(VZF.I(171595), string.Empty);
	                // Example: a stored value of 3600 gives a one-hour offset; EB falls back to 0
	                // when the key is absent.
	                timeOffset = TimeSpan.FromSeconds(info_connection.EB(VZF.I(171612), 0));
                    
                    object version_numbers;
                    
                    // OSVersion keeps the raw text even when it will not parse as a Version.
                    if (info_connection.TryGetValue(VZF.I(171655), out version_numbers))
	                {
	                    string version_string = version_numbers.ToString();
                        base.OSVersion = version_string;
                        
                        // System.Version needs at least major and minor, so text such as "7"
                        // throws and IU keeps its earlier value, while "7.1.2" parses.
                        try
	                    {
	                        base.IU = new Version(version_string);
	                    }
	                    catch
	                    {
	                    }
	                }
	
	                string model = string.Empty;
	                
	                if (!string.IsNullOrEmpty(XEB))
	                {
	                    // PBF.I returns the display model and may fill model through the ref
	                    // argument; that value goes to this class's OHB, the model code.
	                    base.Model = PBF.I((KGK) task, XEB, ref model);
	                }
	                
	                if (!string.IsNullOrEmpty(model))
	                {
	                    OHB = model;
	                }
	                
	                // Copies raw values into base.I under the same key; keys missing from the
	                // source keep their seeded or earlier values.
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(171684));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(170574));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(170795));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(170597));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(170620));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(170645));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(171498));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(171701));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(170703));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(170849));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(170872));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(170672));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(171722));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(171753));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(170923));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(170982));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(171808));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(171863));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(170772));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(171521));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(171918));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(171945));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(171976));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(171995));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(171595));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(171612));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(172038));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(172063));
	                CopyValue(info_connection, (Dictionary<string, object>) base.I, VZF.I(172094));
	
	                if (hardware_info != null)
	                {
	                    // EEG.I turns the hardware value into a colour string; empty text or one
	                    // particular value leaves BFB as it was.
	                    string hex_colour = EEG.I(hardware_info);
	                    if (!string.IsNullOrEmpty(hex_colour))
	                    {
	                        if (!string.Equals(hex_colour, VZF.I(172131)))
	                        {
	                            try
	                            {
	                                // FromHtml accepts forms such as "#FF0000" (red 255, green 0,
	                                // blue 0) or a known colour name; text it rejects is logged
	                                // and BFB is unchanged.
	                                BFB = ColorTranslator.FromHtml(hex_colour);
	                            }
	                            catch (Exception temp_var_6D5A)
	                            {
	                                VPK.Z(VZF.I(172146), temp_var_6D5A);
	                            }
	                        }
	                    }
	                }
	                
	                // Network entries come from the main value set first; only when that gives
	                // null is a second connection opened to read them directly.
	                RQK location_information_cat = KAG.I(info_connection.AB(VZF.I(172215), WZF.I));
                    
	                if (location_information_cat == null)
	                {
                        using(SBF file_item = owner.VC)
                        {
	                        VQK data_connection_info = file_item.Z(string.Empty, VZF.I(172215));
	                        
                            if (data_connection_info != null)
                            {
                                location_information_cat = data_connection_info.I;
	                        }
                        }
                    }

	                // Only the first entry is used; its code sets carrierCode, which RFB later
	                // tries before any other source.
	                if (location_information_cat != null)
	                {
	                    if (location_information_cat.Count > 0)
	                    {
	                        TQK network_info = JAG.I(location_information_cat[0]);
	                        
                            if (network_info != null)
	                        {
	                            carrierCode = network_info.GB(VZF.I(600), string.Empty);
	                            if (!string.IsNullOrEmpty(carrierCode))
	                            {
	                                base.Carrier = GVF.Z(carrierCode);
	                            }
	                        }
	                    }
	                }
	
	                if (location_info != null)
	                {
	                    base.Language = location_info.GB(VZF.I(172260), string.Empty);
	                    
	                    string country = location_info.GB(VZF.I(172277), string.Empty);
	                    // base.OHB is the base class member, not this class's OHB that holds the
	                    // model code; RFB's last fallback reads it.
	                    base.OHB = country;
	                    
	                    string country_code = country;
	                    
	                    if (!string.IsNullOrEmpty(country_code))
	                    {
	                        string region = string.Empty;
	                        
	                        try
	                        {
	                            // Splits a locale such as "en_US" or "en-US" at the last '-' or
	                            // '_' into language "en" and region "US". A separator at index 0
	                            // is ignored, so nothing is split off.
	                            int seperator = country_code.LastIndexOfAny(new char[] { '-', '_' });
	                            if (seperator > 0)
	                            {
	                                region = country_code.Substring(seperator + 1, country_code.Length - seperator - 1);
	                                country_code = country_code.Substring(0, seperator);
	                            }
	                        }
	                        catch (Exception)
	                        {
	                        }
	                        
	                        // RegionInfo throws ArgumentException for a name it does not
	                        // recognise; that is logged and Country stays as it was.
	                        if (!string.IsNullOrEmpty(region))
	                        {
	                            try
	                            {
	                                System.Globalization.RegionInfo regionInfo = new System.Globalization.RegionInfo(region);
	                                if (regionInfo != null)
	                                {
	                                    base.Country = regionInfo.NativeName;
	                                }
	                                else
	                                {
	                                    base.Country = region;
	                                }
	                            }
	                            catch (Exception temp_var_8AEE)
	                            {
	                                VPK.I(VZF.I(172290), temp_var_8AEE);
	                            }
	                        }
	                    }

	                    // Copies one more raw value from this set into base.I.
	                    CopyValue(location_info, (Dictionary<string, object>) base.I, VZF.I(172339));
	                }

	                if (activation_info != null)
	                {
                        object level;

                        if (activation_info.TryGetValue(VZF.I(172356), out level))
	                    {
	                        base.BatteryLevel = ZAG.I(level.ToString(), VZF.I(172401));
	                    }

                        object battery_plugged_in;                    
                        
	                    // The plugged-in value must be a boxed bool; any other type throws, and
	                    // the outer catch ends the sync as failed.
	                    if (activation_info.TryGetValue(VZF.I(172404), out battery_plugged_in))
	                    {
	                        base.BatteryStatus = (bool) battery_plugged_in ? VWH.Z : VWH.BB;
	                    }

                        object battery_charged;
                        
	                    // Checked after the plugged-in value so a charged device reports VWH.CB.
	                    // Example: plugged true and charged true gives VWH.CB, while plugged true
	                    // and charged false keeps VWH.Z.
	                    if (activation_info.TryGetValue(VZF.I(172439), out battery_charged))
	                    {
	                        base.BatteryStatus = (bool) battery_charged ? VWH.CB : base.BatteryStatus;
	                    }
	                }
	
	                if (colour_information != null)
	                {
	                    extraFeature = colour_information.DB(VZF.I(172464), false);
	                    featureA = colour_information.DB(VZF.I(172501), false);
	                    featureB = colour_information.DB(VZF.I(172540), false);
	                    featureC = colour_information.DB(VZF.I(172573), false);
	                    featureD = colour_information.DB(VZF.I(172618), false);
	                    featureF = colour_information.DB(VZF.I(172653), false);
	                    featureG = colour_information.DB(VZF.I(24312), false);
	                    featureE = colour_information.DB(VZF.I(172688), false);
	                    NFB = colour_information.GB(VZF.I(172727), string.Empty);

	                    // Width and height default to the current ScreenSize, so a missing key
	                    // keeps that dimension, such as one GU set from NHB.
	                    Size connection_status = base.ScreenSize;
	                    connection_status.Width = colour_information.EB(VZF.I(172760), connection_status.Width);
	                    connection_status.Height = colour_information.EB(VZF.I(172783), connection_status.Height);
	                    base.ScreenSize = connection_status;
	                }

	                // Success path: SyncVersion rises and SyncState ends as ZGK.AB, which the
	                // check below turns into a true result.
	                SyncVersion = SyncVersion + 1;
	                SyncState = ZGK.AB;
                    VPK.I(VZF.I(172808), UPK.AB);
	            }
	        }
	        catch (Exception exception_connect)
	        {
	            // Any exception, including a failed cast above, is logged and ends the sync as
	            // ZGK.CB, and the events below still fire.
	            VPK.Z(VZF.I(171257), exception_connect);
                SyncVersion = SyncVersion + 1;
	            SyncState = ZGK.CB;
	        }
	        
	        bool connecting = SyncState == ZGK.AB;
	        
            MAB(EventArgs.Empty);
            LAB(task.VF(connecting));
	        
            return connecting;
	    }

	    private void CopyValue(TQK source, Dictionary<string, object> target, string key)
	    {
	        CopyValue(source, target, key, key);
	    }
	    
	    /// <summary>
	    /// Writes target[targetKey] only when the source has sourceKey, overwriting any earlier
	    /// value; an absent key leaves target untouched.
	    /// </summary>
	    private void CopyValue(TQK source, Dictionary<string, object> target, string sourceKey, string targetKey)
	    {
	        object value;
	        
	        if (source.TryGetValue(sourceKey, out value))
	        {
	            target[targetKey] = value;
	        }
	    }

	    /// <summary>
	    /// The getter falls back to base.CustomName while the local name is empty. The setter
	    /// ignores null or empty text and acts only when SCG.I(value, customName) holds. It then
	    /// sets the local and base names before writing the name to the device over a new
	    /// connection and raising MAB.
	    /// </summary>
	    public override string CustomName
	    {
	        get
	        {
	            if (string.IsNullOrEmpty(customName))
	            {
	                return base.CustomName;
	            }
	            return customName;
	        }
	        set
	        {
	            if (!string.IsNullOrEmpty(value))
	            {
	                if (SCG.I(value, customName))
	                {
	                    customName = value;
	                    base.CustomName = value;
	                    using (SBF media_information = owner.VC.I)
	                    {
	                        PCF success = media_information.Z(string.Empty, VZF.I(171298), value);
	                        MAB(EventArgs.Empty);
	                    }
	                }
	            }
	        }
	    }

	    /// <summary>
	    /// Starts from the MC2 mask, clears MC1, MC4, MC3 or MC5 when the matching capability is
	    /// absent, and adds MC6 and MC7 when present. Example: with FFB false, GFB, HFB and
	    /// HasFeatureD true, featureF true and featureE false, the result is MC2 without MC1, plus
	    /// MC6.
	    /// </summary>
	    public ZALRELIN.Device.MediaCategoryType MediaCategories
	    {
	        get
	        {
	            ZALRELIN.Device.MediaCategoryType mc = ZALRELIN.Device.MediaCategoryType.MC2;
	            if (!FFB) mc &= ~ZALRELIN.Device.MediaCategoryType.MC1;
	            if (!GFB) mc &= ~ZALRELIN.Device.MediaCategoryType.MC4;
	            if (!HFB) mc &= ~ZALRELIN.Device.MediaCategoryType.MC3;
	            if (!HasFeatureD) mc &= ~ZALRELIN.Device.MediaCategoryType.MC5;
	            if (featureF) mc |= ZALRELIN.Device.MediaCategoryType.MC6;
	            if (featureE) mc |= ZALRELIN.Device.MediaCategoryType.MC7;
	            return mc;
	        }
	    }

	    public string DeviceIdentifier
	    {
	        get
	        {
	            return ZEB;
	        }
	    }

	    public string UEB
	    {
	        get
	        {
	            return extraValue;
	        }
	    }

	    public string MBB
	    {
	        get
	        {
	            return CustomName;
	        }
	    }

	    /// <summary>
	    /// Model code filled by Synchronize from PBF.I; it is separate from base.OHB, which holds
	    /// the locale string.
	    /// </summary>
	    public string OHB
	    {
	        get
	        {
	            return modelCode;
	        }
	        set
	        {
	            modelCode = value;
	        }
	    }

	    /// <summary>
	    /// Maps WEB, lowercased with the current culture, onto FYF values by exact match against
	    /// five strings; anything else, including empty, gives FYF.I.
	    /// </summary>
	    public FYF VEB
	    {
	        get
	        {
	            string type = WEB.ToLower();

	            if (type == VZF.I(172847))
	            {
	                return FYF.Z;
	            }
	            if (type == VZF.I(172860))
	            {
	                return FYF.BB;
	            }
	            if (type == VZF.I(169772))
	            {
	                return FYF.AB;
	            }
	            if (type == VZF.I(172869))
	            {
	                return FYF.CB;
	            }
	            if (type == VZF.I(172876))
	            {
	                return FYF.DB;
	            }
	            return FYF.I;
	        }
	    }
	
	    /// <summary>
	    /// Stored in base.I under one key, so the seed in KJ, CopyValue and this setter all write
	    /// the same entry.
	    /// </summary>
	    public string WEB
	    {
	        get
	        {
	            return PHB(VZF.I(170551), string.Empty);
	        }
	        set
	        {
	            base.I[VZF.I(170551)] = value;
	        }
	    }
	
	    /// <summary>
	    /// Reading runs GU first so the cached identity can fill the value before it is returned;
	    /// the setter only writes base.I.
	    /// </summary>
	    public string XEB
	    {
	        get
	        {
	            GU();
	            
	            return PHB(VZF.I(170574), string.Empty);
	        }
	        set
	        {
	            base.I[VZF.I(170574)] = value;
	        }
	    }

	    /// <summary>
	    /// Returns the prefix before the last digit found in XEB, ignoring its final character;
	    /// "Ab5,2" gives "Ab" because the trailing "2" is not scanned. With no such digit, or an
	    /// XEB shorter than two characters, it is empty. Every read goes through XEB and so through
	    /// GU.
	    /// </summary>
	    public string YEB
	    {
	        get
	        {
	            string generic = string.Empty;
	            string version = XEB;
	            
	            for (int i = 0; i < version.Length - 1; i++)
	            {
	                char c = version[i];
	                if (char.IsNumber(c))
	                {
	                    generic = version.Substring(0, i);
	                }
	            }
	            
	            return generic;
	        }
	    }

	    public string ZEB
	    {
	        get
	        {
	            return PHB(VZF.I(170795), string.Empty);
	        }
	        set
	        {
	            base.I[VZF.I(170795)] = value;
	        }
	    }
	
	    public string AFB
	    {
	        get
	        {
	            return PHB(VZF.I(171498), string.Empty);
	        }
	        set
	        {
	            base.I[VZF.I(171498)] = value;
	        }
	    }
	
	    public Color BFB
	    {
	        get
	        {
	            return color;
	        }
	        private set
	        {
	            color = value;
	        }
	    }

	    /// <summary>
	    /// Read live from owner.VC.I on each access, like SFB; nothing is cached.
	    /// </summary>
	    public bool DFB
	    {
	        get
	        {
	            return owner.VC.I.Z;
	        }
	    }

	    public bool EFB
	    {
	        get
	        {
	            return extraFeature;
	        }
	    }

	    public bool FFB
	    {
	        get
	        {
	            return featureA;
	        }
	    }
	
	    public bool GFB
	    {
	        get
	        {
	            return featureB;
	        }
	    }
	
	    public bool HFB
	    {
	        get
	        {
	            return featureC;
	        }
	    }
	
	    public bool IFB
	    {
	        get
	        {
	            return featureE;
	        }
	    }
	
	    public bool HasFeatureD
	    {
	        get
	        {
	            return featureD;
	        }
	    }
	
	    public bool JFB
	    {
	        get
	        {
	            return featureF;
	        }
	    }
	    
	    public bool FX
	    {
	        get
	        {
	            return featureG;
	        }
	    }
	    
	    /// <summary>
	    /// Stored in base.I; Synchronize sets it from the root check together with base.HasRoot.
	    /// </summary>
	    public bool KFB
	    {
	        get
	        {
	            return QHB(VZF.I(172889), false);
	        }
	        set
	        {
	            base.I[VZF.I(172889)] = value;
	        }
	    }
	    
	    /// <summary>
	    /// The getter reads the live value from owner.VC.I and writes it into base.I before
	    /// returning. A value from the setter or from Synchronize therefore lasts only until the
	    /// next get.
	    /// </summary>
	    public bool LFB
	    {
	        get
	        {
	            bool activated = owner.VC.I.DB;
	            base.I[VZF.I(171521)] = activated;
	            
	            return activated;
	        }
	        set
	        {
	            base.I[VZF.I(171521)] = value;
	        }
	    }
	    
	    public bool MFB
	    {
	        get
	        {
	            return QHB(VZF.I(171556), false);
	        }
	        set
	        {
	            base.I[VZF.I(171556)] = value;
	        }
	    }
	    
	    /// <summary>
	    /// Like XEB, reading runs GU first; Synchronize fills it from the last value set.
	    /// </summary>
	    public string NFB
	    {
	        get
	        {
	            GU();
	            
	            return PHB(VZF.I(172727), string.Empty);
	        }
	        set
	        {
	            base.I[VZF.I(172727)] = value;
	        }
	    }
	
	    public string PFB
	    {
	        get
	        {
	            return PHB(VZF.I(170597), string.Empty);
	        }
	    }
	    
	    public TimeSpan QFB
	    {
	        get
	        {
	            return timeOffset;
	        }
	    }
	
	    /// <summary>
	    /// Returns the first non-empty result of: the cached providerName, a lookup of carrierCode,
	    /// a lookup of base.IMSI, a lookup of aik, the ail string from ND, and finally a lookup of
	    /// the base.OHB locale. Lookup results are cached in providerName, but ail is returned
	    /// without caching.
	    /// </summary>
	    public string RFB
	    {
	        get 
	        {
	            string provider = providerName;
	
	            if (!string.IsNullOrEmpty(provider)) return provider;
	            if (!string.IsNullOrEmpty(carrierCode))
	            {
	                provider = providerName = GVF.I(carrierCode);
	            }
	
	            if (!string.IsNullOrEmpty(provider)) return provider;
	
	            provider = providerName = GVF.AB(base.IMSI);
	            if (!string.IsNullOrEmpty(provider)) return provider;
	
	            provider = providerName = GVF.AB(aik);
	            if (!string.IsNullOrEmpty(provider)) return provider;
	
	            provider = ail;
	            if (!string.IsNullOrEmpty(provider)) return provider;
	
	            provider = providerName = GVF.DB(base.OHB);
	            return provider;
	        }
	    }
	
	    /// <summary>
	    /// Same pattern for the number: cached numberValue, then lookups by base.IMSI and by aik,
	    /// and finally one derived from RFB, which can run RFB's own chain. The last result is
	    /// cached even when empty, so the next read repeats the chain.
	    /// </summary>
	    public string II
	    {
	        get 
	        {
	            string msisdn = numberValue;
	            
	            if (!string.IsNullOrEmpty(msisdn)) return msisdn;
	            
	            msisdn = numberValue = GVF.BB(base.IMSI);
	            if (!string.IsNullOrEmpty(msisdn)) return msisdn;
	            
	            msisdn = numberValue = GVF.BB(aik);
	            if (!string.IsNullOrEmpty(msisdn)) return msisdn;
	            
	            msisdn = numberValue = GVF.CB(RFB);
	            return msisdn;
	        }
	    }
	
	    public bool SFB
	    {
	        get
	        {
	            return owner.VC.I.CB;
	        }
	    }
	
	    /// <summary>
	    /// Exposes owner.VC itself, the object GU and Synchronize read.
	    /// </summary>
	    public XYE TFB
	    {
	        get
	        {
	            return owner.VC;
	        }
	    }
    }
}
