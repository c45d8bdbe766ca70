/*
 * Detects the host Windows version, bitness and default character size, caching the results in
 * static readonly fields, and checks on request whether the process runs as an administrator. The
 * static constructor runs once before first use. It maps Environment.OSVersion to a
 * FriendlyOSVersion, derives the XP-or-later and Vista-or-later flags from it, and, on XP or later
 * only, asks kernel32 for the native processor architecture. IsWindows is computed from the
 * platform id alone, without any native call.
 */
using System;
using System.Runtime.InteropServices;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    public static class OSUtils
    {

        /// <summary>
        /// 获取当前系统的版本
        /// </summary>
        public static readonly FriendlyOSVersion OSVersion;

        /// <summary>
        /// 是否为XP以上系统 latest:win7
        /// </summary>
        public static readonly bool IsWindowsXPOrUp;

        /// <summary>
        /// 是否是 Vista 以上系统
        /// </summary>
        public static readonly bool IsVistaOrUp;

        /// <summary>
        /// 获取当前系统的 bit 数 有x32 和 x64位
        /// </summary>
        public static readonly OSBits OSBits;

        /// <summary>
        /// Whether the process runs on Windows (false under Mono on Linux or macOS), where GDI+
        /// and the Win32 calls of this class are at hand.
        /// </summary>
        public static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT
            || Environment.OSVersion.Platform == PlatformID.Win32Windows
            || Environment.OSVersion.Platform == PlatformID.Win32S
            || Environment.OSVersion.Platform == PlatformID.WinCE;


        /// <summary>
        /// 当前系统的使用的编码（ansci or unicode)
        /// </summary>
        public static readonly bool PlatformIsUnicode;

        /// <summary>
        /// These are wProcessorArchitecture values from SYSTEM_INFO; of them, only the IA64 and
        /// AMD64 codes are treated as 64-bit by IsPlatformX64.
        /// </summary>
        private const short PROCESSOR_ARCHITECTURE_INTEL = 0;
        private const short PROCESSOR_ARCHITECTURE_IA64 = 6;
        private const short PROCESSOR_ARCHITECTURE_AMD64 = 9;
        private const int PROCESSOR_ARCHITECTURE_UNKNOWN = 0xffff;


        /// <summary>
        /// 获取版本信息
        /// </summary>
        /// <param name="lpVersionInfo"></param>
        /// <returns></returns>
        [DllImport("kernel32", EntryPoint = "GetVersionEx", SetLastError = true)]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX lpVersionInfo);

        /// <summary>
        /// 获取系统信息
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetNativeSystemInfo")]
        internal static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        /// <summary>
        /// 获取当前系统的版本信息
        /// </summary>
        static OSUtils()
        {
            // Field initializers such as IsWindows run before this body. OSVersion starts at its
            // enum default and stays there when GetOSVersion finds no match, for example on a
            // non-Windows platform.
            GetOSVersion(ref OSVersion);
            // These comparisons use the numeric enum values, so they are correct only if
            // FriendlyOSVersion declares its versions in ascending order.
            IsWindowsXPOrUp = OSVersion >= FriendlyOSVersion.WindowsXp;
            IsVistaOrUp = OSVersion >= FriendlyOSVersion.WindowsVista;

            // SystemDefaultCharSize is 2 on Unicode platforms and 1 on ANSI ones, so this is true
            // on NT-based Windows.
            PlatformIsUnicode = (System.Runtime.InteropServices.Marshal.SystemDefaultCharSize > 1);


            // GetNativeSystemInfo exists only from Windows XP onward, so it is called only when
            // the version check passes; older systems are taken as 32-bit.
            if (IsWindowsXPOrUp)
            {
                if (IsPlatformX64())
                    OSBits = OSBits.X64;
                else
                    OSBits = OSBits.X32;
            }
            else
            {
                //判断是不是windws64位 
                //要在xp以上 系统才能获取
                //xp 以下系统直接认为32位
                OSBits = OSBits.X32;
            }
        }


        /// <summary>
        /// 检查当前系统是否为x64位系统
        /// </summary>
        /// <returns></returns>
        public static bool IsPlatformX64()
        {
            SYSTEM_INFO systemInfo = new SYSTEM_INFO();
            bool isX64 = false;

            // GetNativeSystemInfo reports the machine's real architecture even when a 32-bit
            // process runs under WOW64, so a 32-bit build on a 64-bit OS still gets true.
            OSUtils.GetNativeSystemInfo(ref systemInfo);

            // For example, 9 (AMD64) or 6 (IA64) gives true, while 0 (Intel) or 0xffff (unknown)
            // falls to default and gives false.
            switch (systemInfo.wProcessorArchitecture)
            {
                case PROCESSOR_ARCHITECTURE_AMD64:
                    isX64 = true;
                    break;
                case PROCESSOR_ARCHITECTURE_IA64:
                    isX64 = true;
                    break;
                default:
                    isX64 = false;
                    break;
            }

            return isX64;
        }

        /// <summary>
        /// 当前用的管理员用户启动进程
        /// </summary>
        public static bool IsAdminUser
        {
            get
            {
                // This reads the token of the current process; under UAC, a non-elevated process
                // of an administrator account normally reports false.
                System.Security.Principal.WindowsIdentity id = System.Security.Principal.WindowsIdentity.GetCurrent();
                System.Security.Principal.WindowsPrincipal principle = new System.Security.Principal.WindowsPrincipal(id);

                return principle.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);



            }
        }


        /// <summary>
        /// 获取系统的版本
        /// </summary>
        /// <param name="winOsVersion"></param>
        private static void GetOSVersion(ref FriendlyOSVersion winOsVersion)
        {
            // Only the Win32Windows and Win32NT platform ids are mapped; any other id leaves
            // winOsVersion unchanged.
            OperatingSystem os = Environment.OSVersion;

            switch (os.Platform)
            {
                case PlatformID.Win32Windows:
                    // In the 9x family the minor number identifies the release: 0, 10 and 90 map
                    // to 95, 98 and Me, and any other minor keeps the existing value.
                    int minorVersion = os.Version.Minor;

                    switch (minorVersion)
                    {
                        case 0:
                            winOsVersion = FriendlyOSVersion.Windows95;
                            break;
                        case 10:
                            winOsVersion = FriendlyOSVersion.Windows98;
                            break;
                        case 90:
                            winOsVersion = FriendlyOSVersion.WindowsMe;
                            break;
                        default:
                            break;
                    }
                    break;
                case PlatformID.Win32NT:
                    //windows OSVERSIONINFOEX可通过GetVersionEx()或RtlGetVersion() 函数获取。
                    int MajorVersion = os.Version.Major;

                    switch (MajorVersion)
                    {
                        case 3:
                            winOsVersion = FriendlyOSVersion.WindowsNt3;

                            break;
                        case 4:
                            winOsVersion = FriendlyOSVersion.WindowsNt4;
                            break;
                        case 5:
                            // On NT 5.x, 5.0 is Windows 2000 and 5.1 is XP. Version 5.2 is shared
                            // by 64-bit XP and Server 2003, so the product type has to decide
                            // between them.
                            switch (os.Version.Minor)
                            {
                                case 0:
                                    winOsVersion = FriendlyOSVersion.Windows2000;
                                    break;
                                case 1:
                                    winOsVersion = FriendlyOSVersion.WindowsXp;
                                    break;
                                default:

                                    OSVERSIONINFOEX osExtVersion = new OSVERSIONINFOEX();
                                    // GetVersionEx requires dwOSVersionInfoSize to be set to the
                                    // structure size before the call.
                                    osExtVersion.dwOSVersionInfoSize = (uint)Marshal.SizeOf(osExtVersion);
                                    //VER_NT_WORKSTATION (1) Windows XP工作站版 
                                    //VER_NT_DOMAIN_CONTROLLER Windows XP server 域服务器
                                    bool b = GetVersionEx(ref osExtVersion);
                                    // A wProductType of 1 marks a workstation and maps to XP; any
                                    // other value maps to Windows2003.
                                    if (osExtVersion.wProductType == 1)
                                    {
                                        winOsVersion = FriendlyOSVersion.WindowsXp;
                                    }
                                    else
                                    {
                                        winOsVersion = FriendlyOSVersion.Windows2003;
                                    }
                                    break;
                            }
                            break;

                        case 6:
                            // NT 6.0 is Vista and 6.1 is Windows 7; any higher minor becomes
                            // Windows7Up.
                            switch (os.Version.Minor)
                            {
                                case 0:
                                    winOsVersion = FriendlyOSVersion.WindowsVista;
                                    break;
                                case 1:
                                    winOsVersion = FriendlyOSVersion.Windows7;
                                    break;
                                default:
                                    winOsVersion = FriendlyOSVersion.Windows7Up;
                                    break;
                            }
                            break;
                        default:
                            // Any major version other than 3 to 6 also maps to Windows7Up,
                            // including values below 3.
                            winOsVersion = FriendlyOSVersion.Windows7Up;
                            break;
                    }

                    break;
                default:
                    break;
            }
        }






    }
}
