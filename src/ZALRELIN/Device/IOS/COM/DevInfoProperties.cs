/*
 * Lays out a block of device properties for interop: text fields, then three storage counters,
 * then a short path field, in declaration order so native code can fill it when marshalled. Each
 * string field is marshalled inline as a buffer of 184 characters, and szPath as one of 4, so
 * longer text is cut to fit the buffer. A shared all-default instance is exposed through Empty.
 */
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM
{
    /// <summary>
    /// With no StructLayout attribute here, the C# default for structs, sequential layout, applies.
    /// Reordering or inserting fields therefore shifts every later offset that native code sees.
    /// </summary>
    public struct DevInfo
    {
        /// <summary>
        /// 设备名称
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szDeviceName;
        /// <summary>
        /// 产品类型
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szProductType;

        /// <summary>
        /// 设备类别
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szDeviceClass;


       

        /// <summary>
        /// //本机 WIFI Mac地址
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szWiFiAddress;

        /// <summary>
        ///手机唯一 ID 各地方唯一
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szUniqueDeviceID;

        /// <summary>
        /// 设备序列号
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szSerialNumber;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szSIMStatus;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szRegionInfo;

        /// <summary>
        /// 产品版本
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szProductVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szProtocolVersion;

        /// <summary>
        /// 固件版本
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szFirmwareVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szBuildVersion;

        /// <summary>
        /// 电话号码
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szPhoneNumber;


        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szModelNumber;

        /// <summary>
        /// 蓝牙地址
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szBluetoothAddress;




        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szBasebandVersion;

        /// <summary>
        /// 设备型号 ipod cell1(第一代)   iphone4(ios4) iphone4(ios5)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szModel;


        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szDeviceType;


        /// <summary>
        /// 设备IMEI
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string szDeviceIMEI;



        //内置手机存储大小信息
        public ulong FSFreeBytes;


        /// <summary>
        /// These 64-bit unsigned counters sit after all the fixed string buffers, so their offsets
        /// depend on the total size of the buffers above them.
        /// </summary>
        public ulong FSTotalBytes;


        public ulong FSBlockSize;



        //当前文档访问路径
        /// <summary>
        ///     查看的根目录
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string szPath;


        /// <summary>
        /// Empty is never reassigned. Because DevInfo is a struct, the Empty property hands back a
        /// copy of an all-default value: null strings and zero counters.
        /// </summary>
        private static DevInfo empty = new DevInfo();

        public static DevInfo Empty { get { return empty; } }


    }
}
