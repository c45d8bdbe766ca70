namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The Unix mode (type and permission bits) written in a backup manifest record: a directory
    /// is 0x4000, a regular file 0x8000, plus the permission bits named after the type.
    /// </summary>
    public enum MbdbMode : ushort
    {
        /// <summary>A directory only its owner may read, write and enter (drwx------).</summary>
        Directory_700 = 0x4000 | 0x1C0,

        /// <summary>A file only its owner may read and write (-rw-------).</summary>
        File_600 = 0x8000 | 0x180,
    }
}
