using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The Win32 SYSTEM_INFO structure filled by GetNativeSystemInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SYSTEM_INFO
    {
        /// <summary>
        /// PROCESSOR_ARCHITECTURE_INTEL (0), _IA64 (6), _AMD64 (9), ...
        /// </summary>
        public short wProcessorArchitecture;
        public short wReserved;
        public uint dwPageSize;
        public IntPtr lpMinimumApplicationAddress;
        public IntPtr lpMaximumApplicationAddress;
        public UIntPtr dwActiveProcessorMask;
        public uint dwNumberOfProcessors;
        public uint dwProcessorType;
        public uint dwAllocationGranularity;
        public short wProcessorLevel;
        public short wProcessorRevision;
    }
}
