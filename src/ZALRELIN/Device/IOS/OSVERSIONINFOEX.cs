using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The Win32 OSVERSIONINFOEX structure filled by GetVersionEx (ANSI form). dwOSVersionInfoSize
    /// must be set to the structure's size before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct OSVERSIONINFOEX
    {
        public uint dwOSVersionInfoSize;
        public uint dwMajorVersion;
        public uint dwMinorVersion;
        public uint dwBuildNumber;
        public uint dwPlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
        public ushort wServicePackMajor;
        public ushort wServicePackMinor;
        public ushort wSuiteMask;

        /// <summary>
        /// VER_NT_WORKSTATION (1), VER_NT_DOMAIN_CONTROLLER (2) or VER_NT_SERVER (3).
        /// </summary>
        public byte wProductType;
        public byte wReserved;
    }
}
