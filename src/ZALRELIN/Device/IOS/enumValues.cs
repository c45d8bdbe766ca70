using System;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Type of installed reset to perform
    /// </summary>
    public enum WipeType
    {
        /// <summary>
        /// Erases all files and returns the device to its out-of-box state.
        /// </summary>
        WipeAll = 0x00,

        /// <summary>
        /// Erases all files on the device while preserving the activation state 
        /// (so you don't have to reactivate after restoring).
        /// </summary>
        WipeSome = 0x01,
    }

	/// <summary>
	/// 0x112 is the value this tool uses to read image orientation; keep it unchanged.
	/// </summary>
	public enum ImagePropType 
	{
		Orientation = 0x112,
	}
   
    /// <summary>
    /// Logger level 
    /// </summary>
    public enum LogerLevel
    {
        Trace = 1,
        Debug = 2,
        /// <summary>
        /// Values are distinct bits so levels can be combined with bitwise OR; All is the union of
        /// every level, 31.
        /// </summary>
        Info = 4,
        Warn = 8,
        Error = 16,
        All = Trace | Debug | Info | Warn | Error
    }

    /// <summary>
    /// Indicates MbdbFile type
    /// </summary>
    public enum MbdbFileType
    {
        /// <summary>
        /// file
        /// </summary>
        File = 1,

        /// <summary>
        /// folder
        /// </summary>
        Folder = 2,

        /// <summary>
        /// symlink
        /// </summary>
        Symlink = 4,

        /// <summary>
        /// all kinds
        /// </summary>
        All = File | Folder | Symlink,
    }

    /// <summary>
    /// Indicates a node of a Mbdb record
    /// </summary>
    public enum MbdbNode
    {
        Key = 0,
        Domain = 1,
        Path = 2,
    }

	/// <summary>
	/// Numbering matches emDevFileOperateType (1, 2, 3, 5) so values can be cast between the two
	/// enums; keep them aligned.
	/// </summary>
	public enum OpenMode
	{
		None = 0,
		ReadOnly = 1,

		ReadWrite = 2,
		WriteNew = 3,
		Additional = 5,
	}
}
