/*
 * Presents an iPod reached as a mounted drive through the IDevice interface, reading device facts
 * from files on that drive. At construction, ParseDevice looks at ready fixed drives formatted as
 * msdos that contain ipod_control/iTunes/. It parses each candidate's
 * ipod_control/Device/ExtendedSysInfoXml and keeps the drive whose FireWireGUID equals the node's
 * PSN, ignoring case, then records drive space and music and movie counts and sizes from a
 * MediaDB. The plist is parsed by string splitting, not an XML parser, and fills the serial
 * number, OS version, language, rotation, family id, product type and UDID fields that the
 * properties and NSDictionary builders read later. UDID, SerialNumber and OSVersion rerun LoadInfo
 * on access while still empty, and Connect retries the whole drive search once. CopyValue takes no
 * lock itself; BeginCopyValue and EndCopyValue hold a monitor so a caller can serialize a run of
 * CopyValue calls.
 */
using System;
using System.Text;
using System.IO;
using ZALRELIN.MobileDevice;
using ZALRELIN.Serialization;
using System.Threading;
using ZALRELIN.Common;
using ZALRELIN.MobileDevice.iOS;
using ZALRELIN.Device.IOS.Coredata;

namespace ZALRELIN.Device.IOS.iPod
{
    /// <summary>
    /// Fields are filled in three places: ParseDevice (path, sizes, media counts), ParseDeviceXml
    /// (plist values) and the lazy property getters. Several interface members return fixed values
    /// or null instead of querying the device.
    /// </summary>
    public class iPodDevice : IDevice, IDisposable
    {
        private string m_strSerialNumber;
        private Version m_OSVersion;
        private string m_strProductType;
        private string m_DeviceName;
        private string m_strDevicePath;
        /// <summary>
        /// FireWireGUID from the plist most recently parsed; GetiPodDevPath compares it with the
        /// PSN to choose the drive.
        /// </summary>
        public string _firewireId;
        private IMediaDB m_mediaDB;
        private IFileSystem m_fileSystem;
        /// <summary>
        /// Free and total bytes of the drive, read once in ParseDevice; both stay 0 when no
        /// matching drive was found.
        /// </summary>
        private long sizeFree;
        private long sizeCapacity;
        /// <summary>
        /// Total music size and, below, music track count, both taken from a MediaDB in
        /// ParseDevice.
        /// </summary>
        private long audioSize;
        private int nTotalAudioCount;
        /// <summary>
        /// Total movie size, paired with the movie count in nNumVideos.
        /// </summary>
        private long sizeCapacity0;
        private int nNumVideos;
        /// <summary>
        /// Used bytes, computed as total minus free.
        /// </summary>
        private long sizeCapacity1;
        /// <summary>
        /// MinITunesVersion string from the plist, reported by the com.apple.mobile.iTunes domain
        /// of CopyValue.
        /// </summary>
        private string m_nMinITunes;
        private string _language;
        private bool _isRotation;
        private IDeviceInfo _deviceInfo;
        /// <summary>
        /// Set by ParseProductType from the family id; Gen1 through Gen4_2 and unlisted families
        /// leave it at its current value, 0 by default.
        /// </summary>
        public int m_nHashType;
        private string m_wiaDriverKey;
        /// <summary>
        /// Lock object held between BeginCopyValue and EndCopyValue.
        /// </summary>
        private object m_syncCopyValue = new object();

        public iPodDevice(IDeviceInfo deviceInfo)
        {          
            _deviceInfo = deviceInfo;
            // Construction already scans drives and opens a MediaDB; if no drive matches, the
            // device path stays null and Connect retries the search.
            ParseDevice(_deviceInfo);
        }

        #region IDevice Members

        public string BuiltVersion
        {
            get { return string.Empty; }
        }

        public string IMEI
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// FamilyID integer from the plist; stays 0 until ParseDeviceXml reads it.
        /// </summary>
        private int _nFamildID;
        public int FamilyId
        {
            get
            {
                return _nFamildID;
            }
        }


        public string DevicePath
        {
            get { return m_strDevicePath; }
        }

        public string WiaDriverKey
        {
            get { return m_wiaDriverKey; }
            set { m_wiaDriverKey = value; }
        }

        public string DeviceName
        {
            get
            {
                // The name is read as the default playlist name from a short-lived MediaDB, not
                // from the cached MediaDB property. If that read fails, the product type is used
                // and cached; if it succeeds with an empty name, the lookup repeats on the next
                // access.
                if (string.IsNullOrEmpty(m_DeviceName))
                {
                    MediaDB mdb = new MediaDB(this);
                    bool bRet = mdb.GetDefaultplaylistName(out m_DeviceName);
                    mdb.Dispose();

                    if (!bRet)
                    {
                        m_DeviceName = m_strProductType;
                    }
                }
                return m_DeviceName;
            }
            set
            {
                // SetDeviceName stores the value as the default playlist name; the cached name
                // changes only when it returns true, which it always does after the write.
                if (SetDeviceName(string.Empty, "DeviceName", value))
                {
                    m_DeviceName = value;
                }
            }
        }

        /// <summary>
        /// 设备类型：Phone,Pad,Pod
        /// </summary>
        public string DeviceClass
        {
            get { return "iPod"; }
        }

        public string ProductType
        {
            get { return m_strProductType; }
        }

        public string Product
        {
            get { return m_strProductType; }
        }

        public int ProductMajor
        {
            get
            {
                return 1;
            }
        }

        public int ProductMinor
        {
            get
            {
                return 1;
            }
        }

        private string _udid;
        /// <summary>
        /// 设备串码
        /// </summary>
        public string UDID
        {
            get
            {
                // While _udid is empty, each access rereads and reparses the plist; a failed read
                // is not remembered, so a device without the file repeats the file read on every
                // access.
                if (string.IsNullOrEmpty(_udid))
                {
                    LoadInfo();
                }
                return _udid;
            }
        }

        /// <summary>
        ///  SN码
        /// </summary>
        public string SerialNumber
        {
            get
            {
                // Same lazy reread as UDID, keyed on an empty serial number.
                if (string.IsNullOrEmpty(m_strSerialNumber))
                {
                    LoadInfo();
                }
                return m_strSerialNumber;
            }
        }

        /// <summary>
        /// 设备系统版本
        /// </summary>
        public Version OSVersion
        {
            get
            {
                // Stays null when VisibleBuildID is missing or is not a valid Version string, so
                // each access then rereads the plist.
                if (m_OSVersion == null)
                {
                    LoadInfo();
                }

                return m_OSVersion;
            }
        }

        public string Language
        {
            get
            {
                return _language;
            }
        }

        public bool Rotation
        {
            get
            {
                return _isRotation;
            }
        }

        /// <summary>
        /// 是否破坏版本
        /// </summary>
        public bool Jailbreaked
        {
            get { return true; }
        }

        /// <summary>
        /// 文件系统
        /// </summary>
        public IFileSystem FileSystem
        {
            get
            {
                // Created on first access and disposed in Dispose.
                if (this.m_fileSystem == null)
                {
                    m_fileSystem = new iPodFileSystem(this);
                }
                return this.m_fileSystem;
            }
        }

        /// <summary>
        /// 图片DB
        /// </summary>
        public IPhotoDB PhotoDB
        {
            get { return null; }
        }

        /// <summary>
        /// 媒体库
        /// </summary>
        public IMediaDB MediaDB
        {
            get 
            {
                // The implementation is picked by a case-insensitive substring test: product types
                // containing nano5, nano6 or nano7 (such as iPod_Nano6 set by ParseProductType)
                // get NanoMediaDB with the drive path, and all others get MediaDB. The instance is
                // cached, so the choice is made once. ParseDevice, DeviceName and SetDeviceName
                // create their own plain MediaDB regardless of model.
                if (m_strProductType.ToLower().Contains(("nano6"))
                    || m_strProductType.ToLower().Contains(("nano5"))
                    || m_strProductType.ToLower().Contains(("nano7")))
                {
                    if (this.m_mediaDB == null)
                    {
                        m_mediaDB = new NanoMediaDB(this, m_strDevicePath);
                    }
                }
                else
                {
                    if (this.m_mediaDB == null)
                    {
                        m_mediaDB = new MediaDB(this);
                    }
                }
                return this.m_mediaDB;
            }         
        }

        /// <summary>
        /// 短信DB
        /// </summary>
        public ISMSDB SMSDB
        {
            get { return null; }
        }

        /// <summary>
        /// 备份统计信息
        /// </summary>
        public NSDictionary DataStatistics
        {
            // Builds a new dictionary on each read from the counts captured in ParseDevice; those
            // counts are not refreshed later.
            get { return CreateDataStatisXML(); }
        }

        /// <summary>
        /// 联系人
        /// </summary>
        public IContactDB ContactDB
        {
            get { return null; }
        }

        /// <summary>
        /// IDevice所具备的能力
        /// </summary>
        public Capacitabilities Capacitabilities
        {
            get
            {
                return ZALRELIN.Device.IOS.Capacitabilities.SDCard;
            }
        }

        /// <summary>
        /// 解析disk名称，解析相关信息
        /// </summary>
        /// <param name="deviceInfo"></param>
        private void ParseDevice(IDeviceInfo deviceInfo)
        {
            try
            {
                #region Initialize variables
                // The model is stored before the drive search, because that search parses the
                // plist and ParseProductType may then replace it with a family-based name;
                // reversing these two lines would let the model overwrite the parsed type.
                m_strProductType = deviceInfo.Model;
                // deviceInfo must be an IDeviceNodeInfo; otherwise the cast throws, the catch logs
                // it and the device path stays null.
                m_strDevicePath = GetiPodDevPath(((IDeviceNodeInfo)deviceInfo).PSN);
                // Returning here leaves all sizes and counts at 0.
                if (string.IsNullOrEmpty(m_strDevicePath))
                {
                    return;
                }
                DriveInfo di = new DriveInfo(m_strDevicePath);
                this.sizeFree = di.AvailableFreeSpace;
                this.sizeCapacity = di.TotalSize;
                // For example, 8,000,000,000 total and 3,000,000,000 free gives 5,000,000,000
                // used.
                this.sizeCapacity1 = this.sizeCapacity - this.sizeFree;
                
                bool bRet = false;
                audioSize = 0;
                sizeCapacity0 = 0;

                MediaDB mdb = new MediaDB(this);
                // The music count gates the other three reads: if it fails, audio size, movie
                // count and movie size all stay 0. The results of the three later reads are not
                // checked one by one.
                bRet = mdb.GetMediaCount(out nTotalAudioCount, MediaDBCategoryType.Music);
                if (bRet)
                {
                    bRet = mdb.GetSize(out audioSize, MediaDBCategoryType.Music);
                    bRet = mdb.GetMediaCount(out nNumVideos, MediaDBCategoryType.Movie);
                    bRet = mdb.GetSize(out sizeCapacity0, MediaDBCategoryType.Movie);
                }
                mdb.Dispose();
                #endregion
            }
            catch (Exception ex)
            {
                Loger.WriteLine("iPodDevice(BaseDeviceInfo deviceInfo)" + ex.Message, LogerLevel.Error);
            }
        }

        public void Reload(IntPtr deviceHandle)
        {
        }

        #region PSN
        /// <summary>
        /// 根据FamilyID设置产品类型和哈希类型
        /// </summary>
        /// <param name="familyId"></param>
        private void ParseProductType(int familyId)
        {
            // Family ids with no case here (Unknown, Touch, Phone, Pad, PadMini or any other
            // number) leave both product type and hash type unchanged, so the model from
            // ParseDevice remains. For example, FamilyID 17 maps to iPod_Nano6 with hash type 3.
            switch ((FamilyID)familyId)
            {
                case FamilyID.Gen1:
                    m_strProductType = "iPod_Gen1";
                    break;
                case FamilyID.Gen3:
                    m_strProductType = "iPod_Gen3";
                    break;
                case FamilyID.Mini:
                    m_strProductType = "iPod_Mini";
                    break;
                case FamilyID.Gen4:
                    m_strProductType = "iPod_Gen4";
                    break;
                case FamilyID.Gen4_2:
                    m_strProductType = "iPod_Gen4_2";
                    break;
                case FamilyID.Video:
                    m_strProductType = "iPod_Video";
                    m_nHashType = 0;
                    break;
                case FamilyID.Nano1:
                    m_strProductType = "iPod_Nano1";
                    m_nHashType = 1;
                    break;
                case FamilyID.Nano2:
                    m_strProductType = "iPod_Nano2";
                    m_nHashType = 1;
                    break;
                case FamilyID.Classic:
                    m_strProductType = "iPod_Classic";
                    m_nHashType = 1;
                    break;
                case FamilyID.Nano3:
                    m_strProductType = "iPod_Nano3";
                    m_nHashType = 1;
                    break;
                case FamilyID.Nano4:
                    m_strProductType = "iPod_Nano4";
                    m_nHashType = 1;
                    break;
                case FamilyID.Nano5:
                    m_strProductType = "iPod_Nano5";
                    m_nHashType = 1;
                    break;
                case FamilyID.Nano6:
                    m_strProductType = "iPod_Nano6";
                    m_nHashType = 3;
                    break;
                case FamilyID.Nano7:
                    m_strProductType = "iPod_Nano7";
                    m_nHashType = 3;
                    break;
                case FamilyID.Shuffle1:
                    m_strProductType = "iPod_Shuffle1";
                    m_nHashType = 0;
                    break;
                case FamilyID.Shuffle2:
                    m_strProductType = "iPod_Shuffle2";
                    m_nHashType = 0;
                    break;
                case FamilyID.Shuffle3:
                    m_strProductType = "iPod_Shuffle3";
                    m_nHashType = 0;
                    break;
                case FamilyID.Shuffle4:
                    m_strProductType = "iPod_Shuffle4";
                    m_nHashType = 0;
                    break;
            }
        }
        #endregion

        #region DevicePath
        /// <summary>
        /// 获取iPod设备盘符
        /// </summary>
        /// <param name="strPSN"></param>
        /// <returns></returns>
        private string GetiPodDevPath(string strPSN)
        {
            try
            {
                // Each candidate's plist is parsed before the id test, since _firewireId is only
                // known after parsing. The first drive whose id equals strPSN ignoring case is
                // returned; the method returns null if no drive matches or if any drive query
                // throws.
                DriveInfo[] drives = DriveInfo.GetDrives();

                foreach (DriveInfo drive in drives)
                {
                    if (drive.IsReady)
                    {
                        if (drive.DriveType == DriveType.Fixed)
                        {
                            // Only drives whose DriveFormat is exactly "msdos" are considered.
                            if (drive.DriveFormat == "msdos")
                            {
                                Loger.WriteLine(drive.Name + " disk is Ready RemoveAble ", LogerLevel.Error);
                                string devPath = System.IO.Path.Combine(drive.Name, "ipod_control/iTunes/");
                                Loger.WriteLine("Path :" + devPath, LogerLevel.Error);
                                if (Directory.Exists(devPath))
                                {
                                    Loger.WriteLine("Find Dev info", LogerLevel.Error);
                                    GetDevInfoFromExtendedSysInfoXml(drive.Name);           //for iPod
                                    Loger.WriteLine("Find Dev End", LogerLevel.Error);
                                    // strPSN.ToLower() here throws on a null PSN, which the catch
                                    // turns into a null result.
                                    Loger.WriteLine("_firewireId:" + _firewireId + " strPSN:" + strPSN.ToLower(), LogerLevel.Error);

                                    // _firewireId is null when no FireWireGUID has been parsed
                                    // yet.
                                    if (_firewireId != null && _firewireId.ToLower() == strPSN.ToLower())
                                    {
                                        Loger.WriteLine("Return Ok", LogerLevel.Error);
                                        return drive.Name;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("iPodDevice GetiPodDevPath (1 param)" + ex.Message, LogerLevel.Error);
            }
            Loger.WriteLine("Return Error", LogerLevel.Error);
            return null;
        }
        #endregion

        /// <summary>
        /// 从ipod_control/Device/ExtendedSysInfoXml中获取设备信息
        /// </summary>
        /// <param name="diskname">设备盘符或路径 例如：f:或j:以及f:\或j:\或f://或j://或f:/或j:/</param>
        private void GetDevInfoFromExtendedSysInfoXml(string diskname)
        {
            try
            {
                string path = string.Empty;
                string devpath = string.Empty;
                devpath = System.IO.Path.Combine(diskname, "ipod_control/Device");

                // An inspected drive gains an empty ipod_control/Device folder if it had none.
                if (!Directory.Exists(devpath))
                {
                    System.IO.DirectoryInfo directoryInfo = Directory.CreateDirectory(devpath);
                }

                path = System.IO.Path.Combine(devpath, "ExtendedSysInfoXml");

                string strDeviceXml = string.Empty;
                if (System.IO.File.Exists(path))
                {
                    Loger.WriteLine("start read ipod_control/device/ExtendedSysInfoXml", LogerLevel.Error);
                    strDeviceXml = File.ReadAllText(path);
                }

                // A missing or empty file throws and is caught at the end of this method, so the
                // only effect is a log line and no fields change.
                if (!string.IsNullOrEmpty(strDeviceXml))
                {
                    ParseDeviceXml(strDeviceXml);
                }
                else
                {
                    //如果文件为空，比较可能是正在备份，这次连接不解析设备信息，等下次启动时再来解析
                    throw new InvalidOperationException("_deviceXml is null");
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetDevInfoFromExtendedSysInfoXml Exception:" + ex.Message, LogerLevel.Error);
            }
        }

        /// <summary>
        /// 从QNSDictionary里面获取字符串
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="keyStart"></param>
        /// <param name="keyEnd"></param>
        /// <returns></returns>
        private string GetStringFromQNSDictionaryString(string xmlDocument, string keyStart, string keyEnd)
        {
            // Returns the text between the first keyStart and the first keyEnd after it, once CRLF
            // pairs and all spaces are removed, so values lose any spaces. Example: for
            // "<string>en</string>", keyStart is at 0 and keyEnd at 10, so len = 10 - 0 - 8 = 2,
            // giving "en". A missing keyStart makes Substring(-1) throw, and a missing keyEnd
            // makes len negative; both reach the catch and return an empty string.
            String strValue = string.Empty;
            try
            {
                xmlDocument = xmlDocument.Replace("\r\n", string.Empty);
                xmlDocument = xmlDocument.Replace(" ", string.Empty);
                int indexOfKeyStart = xmlDocument.IndexOf(keyStart);
                String xmlDes = xmlDocument.Substring(indexOfKeyStart);
                int indexOfKeyEnd = indexOfKeyStart + xmlDes.IndexOf(keyEnd);
                int len = indexOfKeyEnd - indexOfKeyStart - keyStart.Length;
                // Covers a keyStart that ends the text, leaving nothing to extract.
                if ((indexOfKeyStart + keyStart.Length) >= xmlDocument.Length)
                {
                        strValue = string.Empty;//解析出问题；返回为空
                 }
                else
                    strValue = xmlDocument.Substring(indexOfKeyStart + keyStart.Length, len);
            }
            catch (System.Exception)
            {
                strValue = string.Empty;
            }
            return strValue;
        }

        private void GetStringArrayFromQNSDictionaryString(string xmlDocument, string strNameStart, string strNameEnd, out string[] strValue)
        {
            try
            {
                // Splits on both the key marker and </plist> and drops empty pieces, so for a key
                // that occurs once, element 1 runs from just after the key to </plist>, and its
                // first <string> or <integer> is the key's value. Example:
                // "<plist><dict><key>Language</key><string>en</string></dict></plist>" gives
                // ["<plist><dict>", "<string>en</string></dict>"]. On an exception the out array
                // is null.
                string[] sArray = { strNameStart, strNameEnd };
                xmlDocument = xmlDocument.Replace("\r\n", string.Empty);
                xmlDocument = xmlDocument.Replace(" ", string.Empty);
                strValue = xmlDocument.Split(sArray, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (System.Exception)
            {
                strValue = null;
            }
        }

        private void ParseDeviceXml(string xmlDocument)
        {
            try
            {
                Loger.WriteLine("Start analyze ipod_control/Device/ExtendedSysInfoXml", LogerLevel.Error);

                // Each key is looked up on its own; a key whose split yields fewer than two pieces
                // is skipped and keeps its previous value. Rotation is reset first, so a missing
                // Rotation key reads as false.
                this._isRotation = false;

                String strValue;
                string[] strValueRotation,
                     strValueLanguage,
                     strValueMinITunesVersion,
                     strValueSerialNumber,
                     strValueFireWireGUID,
                     strValueFamilyID,
                     strValueVisibleBuildID;
                GetStringArrayFromQNSDictionaryString(xmlDocument, "<key>Rotation</key>", "</plist>", out strValueRotation);
                if (strValueRotation.Length >= 2)
                {
                    strValue = GetStringFromQNSDictionaryString(strValueRotation[1], "<integer>", "</integer>");
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        // Any nonzero integer counts as rotated; a non-numeric value throws into
                        // the outer catch, and the remaining keys are not parsed.
                        int iRotation = System.Convert.ToInt32(strValue);
                        if (iRotation == 0)
                        {
                            this._isRotation = false;
                        }
                        else
                        {
                            this._isRotation = true;
                        }
                    }
                }

                GetStringArrayFromQNSDictionaryString(xmlDocument, "<key>Language</key>", "</plist>", out strValueLanguage);
                if (strValueLanguage.Length >= 2)
                {
                    this._language = GetStringFromQNSDictionaryString(strValueLanguage[1], "<string>", "</string>");
                }

                GetStringArrayFromQNSDictionaryString(xmlDocument, "<key>MinITunesVersion</key>", "</plist>", out strValueMinITunesVersion);
                if (strValueMinITunesVersion.Length >= 2)
                {
                    this.m_nMinITunes = GetStringFromQNSDictionaryString(strValueMinITunesVersion[1], "<string>", "</string>");
                }

                GetStringArrayFromQNSDictionaryString(xmlDocument, "<key>SerialNumber</key>", "</plist>", out strValueSerialNumber);
                if (strValueSerialNumber.Length >= 2)
                {
                    m_strSerialNumber = GetStringFromQNSDictionaryString(strValueSerialNumber[1], "<string>", "</string>");
                }
                Loger.WriteLine("Get _firewireId", LogerLevel.Error);
                GetStringArrayFromQNSDictionaryString(xmlDocument, "<key>FireWireGUID</key>", "</plist>", out strValueFireWireGUID);
                if (strValueFireWireGUID.Length >= 2)
                {
                    this._firewireId = GetStringFromQNSDictionaryString(strValueFireWireGUID[1], "<string>", "</string>");
                }
                Loger.WriteLine("Get _firewireId:" + _firewireId, LogerLevel.Error);
                GetStringArrayFromQNSDictionaryString(xmlDocument, "<key>FamilyID</key>", "</plist>", out strValueFamilyID);
                if (strValueFamilyID.Length >= 2)
                {
                    // An empty or non-numeric FamilyID throws FormatException; the outer catch
                    // then skips the build version, product type and UDID steps.
                    _nFamildID = System.Convert.ToInt32(GetStringFromQNSDictionaryString(strValueFamilyID[1], "<integer>", "</integer>"));
                }

                GetStringArrayFromQNSDictionaryString(xmlDocument, "<key>VisibleBuildID</key>", "</plist>", out strValueVisibleBuildID);
                if (strValueVisibleBuildID.Length >= 2)
                {
                    string strBuildVersion = GetStringFromQNSDictionaryString(strValueVisibleBuildID[1], "<string>", "</string>");
                    try
                    {
                        if (!string.IsNullOrEmpty(strBuildVersion))
                        {
                            // Version accepts two to four numeric parts, such as "1.2.1"; a single
                            // number or text throws, and the inner catch leaves the version null
                            // without stopping the rest.
                            m_OSVersion = new Version(strBuildVersion);
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine(string.Format("SmartDevice parse Version Exception:{0}", ex.StackTrace), LogerLevel.Error);
                        m_OSVersion = null;
                    }
                }

                // Runs after FamilyID is read, so the nano5 test below sees the family-based
                // product type.
                ParseProductType(_nFamildID);
                string strLowerProductType = m_strProductType.ToLower();
                if (strLowerProductType.Contains("nano5"))
                {
                    // BitConverter.ToString gives uppercase hex pairs joined by dashes, which are
                    // removed; for example, serial "AB" becomes "4142". A 16-character id with an
                    // 11-character serial gives 16 + 22 = 38 characters, and one "00" makes 40.
                    // Padding is added only once, so a 36-character result ends at 38.
                    _udid = _firewireId + BitConverter.ToString(Encoding.ASCII.GetBytes(m_strSerialNumber)).Replace("-", string.Empty);
                    if (_udid.Length < 40)
                    {
                        _udid = _udid + "00";
                    }
                }
                else
                {
                    _udid = _firewireId;
                }

                // The UDID is always stored in lowercase; a null _firewireId outside the nano5
                // branch makes this throw into the catch below, leaving _udid null.
                _udid = _udid.ToLower();

            }
            catch (System.Exception ex)
            {
                Loger.WriteLine("iPodDevice ParseDeviceXml() is error : " + ex.Message, LogerLevel.Error);
            }
        }

        /// <summary>
        /// 连接
        /// </summary>
        public bool Connect()
        {
            //有些ipod不生成ipod_control/Device/ExtendedSysInfoXml文件，需要连接后生成
            if (string.IsNullOrEmpty(m_strDevicePath))
            {
                // A missing path gets one retry after a 3-second pause, which reruns the full
                // ParseDevice, including the drive search, space figures and media counts.
                System.Threading.Thread.Sleep(3000);
                ParseDevice(this._deviceInfo);

                if (string.IsNullOrEmpty(m_strDevicePath))
                {
                    Loger.WriteLine("ipodDevice connect devicepath is null", LogerLevel.Error);
                    return false;
                }
            }

            // Success also requires ipod_control/iTunes/ under the drive, the same folder the
            // drive search required.
            if (!Directory.Exists(Path.Combine(m_strDevicePath, "ipod_control/iTunes/")))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 断开
        /// </summary>
        public bool DisConnect()
        {
            // Only logs the PSN at Error level and reports success; cached resources are released
            // in Dispose instead.
            Loger.WriteLine(string.Format("ipod Device DisConnect Error, ErrorCode:{0}", ((IDeviceNodeInfo)_deviceInfo).PSN), LogerLevel.Error);
            return true;
        }

        public bool Pair()
        {
            // Pair and WaitPaired report success immediately without any pairing step.
            return true;
        }

        public bool WaitPaired(AsyncTask task,int timeout)
        {
            return true;
        }

        public void LoadInfo()
        {
            try
            {
                string path = string.Empty;
                string devpath = string.Empty;

                // Does the same read as GetDevInfoFromExtendedSysInfoXml, but on m_strDevicePath
                // and without throwing on an empty file. With no device path, Path.Combine throws
                // on null and the catch logs it.
                devpath = System.IO.Path.Combine(m_strDevicePath, "ipod_control/Device");
                if (!Directory.Exists(devpath))
                {
                    Directory.CreateDirectory(devpath);
                }

                path = System.IO.Path.Combine(devpath, "ExtendedSysInfoXml");

                string strDeviceXml = string.Empty;
                if (System.IO.File.Exists(path))
                {
                    strDeviceXml = File.ReadAllText(path);
                }

                if (!string.IsNullOrEmpty(strDeviceXml))
                {
                    ParseDeviceXml(strDeviceXml);
                }
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine("iPodDevice LoadInfo() error is : " + ex.Message, LogerLevel.Error);
            }
        }

        public void BeginCopyValue()
        {
            // Must be paired with EndCopyValue on the same thread, since Monitor.Exit from another
            // thread throws SynchronizationLockException. The monitor is reentrant, so nested
            // Begin calls need matching End calls.
            Monitor.Enter(m_syncCopyValue);
        }

        public NSDictionary CopyValue(string domain)
        {
            NSDictionary dict = null;

            // A null or empty domain means Default; an unrecognised domain returns null.
            if(string.IsNullOrEmpty(domain))
            {
                domain = "Default";
            }

            switch (domain)
            {
                case "Default":
                    dict = CreateDefaultNsDic();
                    break;
                case "com.apple.disk_usage":
                    dict = CreateDiskUseNsDic();
                    break;
                case "com.apple.mobile.iTunes":
                    dict = CreateiTunesNsDic();
                    break;
            }
            return dict;
        }
        private NSDictionary CreateiTunesNsDic()
        {
            NSDictionary dict = new NSDictionary();
            // The dictionary is empty when no MinITunesVersion was parsed.
            if (!string.IsNullOrEmpty(m_nMinITunes))
                dict.Add("MinITunesVersion", m_nMinITunes);
            return dict;
        }

        private NSDictionary CreateDiskUseNsDic()
        {
            NSDictionary dict = new NSDictionary();
            // Values come from the DriveInfo read in ParseDevice and are not refreshed; the system
            // entries are fixed at 0.
            dict.Add("TotalDataCapacity", this.sizeCapacity);
            dict.Add("TotalDataAvailable", this.sizeFree);
            dict.Add("TotalSystemAvailable", 0);
            dict.Add("TotalSystemCapacity", 0);
            return dict;
        }

        private NSDictionary CreateDefaultNsDic()
        {
            // Reading DeviceName and OSVersion here can open a MediaDB or reread the plist, so
            // this call may touch the drive.
            NSDictionary dict = new NSDictionary();
            dict.Add("DeviceClass", DeviceClass);
            dict.Add("DeviceName", DeviceName);
            dict.Add("OSVersion", OSVersion);
            dict.Add("Language", Language);
            dict.Add("Rotation", Rotation);
            return dict;
        }

        public void EndCopyValue()
        {
            Monitor.Exit(m_syncCopyValue);
        }

        public bool HasSyncService(string module)
        {
            return false;
        }
        private NSDictionary CreateDataStatisClassData(int nCount, long nPhysicalSize)
        {
            // Each media class becomes a dictionary holding _Count and _PhysicalSize.
            NSDictionary datastatisMusic_data = new NSDictionary();
            datastatisMusic_data.Add("_Count", nCount);
            datastatisMusic_data.Add("_PhysicalSize", nPhysicalSize);
            return datastatisMusic_data;
        }

        //生成资料统计XML
        private NSDictionary CreateDataStatisXML()
        {
            try
            {
                // The resulting shape is root → Params, which holds _FreeSize, PhysicalSize (total
                // capacity) and Media; Media in turn holds Music and Movie.
                NSDictionary datastatis_root = new NSDictionary();
                NSDictionary datastatis_root_Params = new NSDictionary();
                NSDictionary datastatis_Params_Media = new NSDictionary();
                datastatis_root.Add("Params", datastatis_root_Params);
                datastatis_root_Params.Add("Media", datastatis_Params_Media);
                datastatis_root_Params.Add("_FreeSize", sizeFree);
                datastatis_root_Params.Add("PhysicalSize", sizeCapacity);
                datastatis_Params_Media.Add("Music", CreateDataStatisClassData(nTotalAudioCount, audioSize));
                datastatis_Params_Media.Add("Movie", CreateDataStatisClassData(nNumVideos, sizeCapacity0));
                return datastatis_root;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("iPodDevice CreateDataStatisXML() error is : " + ex.Message, LogerLevel.Error);
                return null;
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Disposes the file system and media database that the properties created lazily; the
            // references are not cleared afterwards.
            if (m_fileSystem != null)
            {
                m_fileSystem.Dispose();
            }

            if (m_mediaDB != null)
            {
                m_mediaDB.Dispose();
            }
        }

        #endregion

        internal bool SetDeviceName(string domain, string key, string value)
        {
            // Uses a fresh MediaDB, not the cached MediaDB property; domain and key are not read,
            // and the method returns true once the write call returns.
            MediaDB mdb = new MediaDB(this);
            mdb.SetDefaultplaylistName(value);
            mdb.Dispose();

            return true;
        }

        /// <summary>
        /// Values are the FamilyID integers read from the plist; Touch, Phone, Pad, PadMini and
        /// Unknown have no case in ParseProductType.
        /// </summary>
        private enum FamilyID : int
        {
            Unknown = 0,
            Gen1 = 1,
            Gen3 = 2,
            Mini = 3,
            Gen4 = 4,
            Gen4_2 = 5,
            Video = 6,
            Nano1 = 7,
            Nano2 = 9,
            Classic = 11,
            Nano3 = 12,
            Nano4 = 15,
            Nano5 = 16,
            Nano6 = 17,
            Nano7 = 18,
            Shuffle1 = 128,
            Shuffle2 = 130,
            Shuffle3 = 132,
            Shuffle4 = 133,
            Touch = 2000,
            Phone = 2001,
            Pad = 2002,
            PadMini = 2003,
        }
    }
}
