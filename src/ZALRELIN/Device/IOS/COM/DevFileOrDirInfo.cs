namespace ZALRELIN.Device.IOS.COM
{
	using System.Runtime.InteropServices;

    /// <summary>
    /// indicates file/direction information structure
    /// </summary>
    public struct DevFileOrDirInfo
    {
        /// <summary>
        /// block count
        /// </summary>
        public uint iBlocks;

        /// <summary>
        /// link count
        /// </summary>
        public uint nlink;

        /// <summary>
        /// file size
        /// </summary>
        public long iSize;

        /// <summary>
        /// file modify time
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string szMTime;

        /// <summary>
        /// file create time 
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string szBirthTime;

        /// <summary>
        /// file format info
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string szIfmt;
    }
}
