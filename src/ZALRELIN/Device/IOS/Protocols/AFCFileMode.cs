namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Open mode passed as is to AFCFileRefOpen; the values are the AFC protocol's fopen modes
    /// (1 "r", 2 "r+", 3 "w", 4 "w+"). ReadMode is the same mode as ReadOnly.
    /// </summary>
    public enum AFCFileMode
    {
        /// <summary>Read only ("r").</summary>
        ReadOnly = 1,
        ReadMode = ReadOnly,
        /// <summary>Read and write an existing file ("r+").</summary>
        ReadWrite = 2,
        /// <summary>Create or truncate, write only ("w").</summary>
        WriteNew = 3,
        /// <summary>Create or truncate, read and write ("w+").</summary>
        FopenWR = 4,
    }
}
