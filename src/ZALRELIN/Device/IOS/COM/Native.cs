/*
 * Defines structures that carry media, playlist and photo thumbnail records across native interop,
 * along with two small enums and a managed media-manager interface. Fixed-size inline strings and
 * arrays let each structure match a native layout byte for byte. In the sequential structs the
 * field order and types are the layout, so any change moves the offset of every later field.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM
{
    [StructLayoutAttribute(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct MediaInfo
    {
        /// <summary>
        /// With CharSet.Unicode, ByValTStr SizeConst counts UTF-16 characters including the
        /// terminator, so Title takes 256 bytes and a longer string is cut to 127 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Title;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Location;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Artist;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Album;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Genre;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string FileTypeName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Composer;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 300)]
        public string Comment;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Series;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Episode;
        public MediaExtension Extension;
        public int Compress_type;
        public int LastModifiedTime;
        public int Size;
        public int Length;
        public int Bitrate;
        public int CodingType;
        public int MediaType;
        public int Year;
        public int Track;
        public int TrackNum;
        public int Cds;
        public int Cdnum;
        public int Playcount;
        public int Rating;
        public int type;
        public int ArtworkID;
        public int Season;
        public int EpisodeOrder;
        public int TrackID;
        public int BPM;
        public UInt64 dbid;
        public UInt64 Sample_Count;
        public byte Movie_File_Flag;
        public byte HasArtwork;
        /// <summary>
        /// Dir is an inline three-character field, which leaves room for two characters before the
        /// terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
        public string Dir;
        public int MediaId;
    }

    [StructLayoutAttribute(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PlaylistInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Title;
        public Int32 SongCount;
        /// <summary>
        /// Under default packing Id is aligned to 8: Title fills bytes 0 to 255 and SongCount 256
        /// to 259, then four padding bytes follow, so Id starts at 264.
        /// </summary>
        public Int64 Id;
        public Int32 Timestamp;
        /// <summary>
        /// Marshaled as a 4-byte Win32 BOOL, not as a 1-byte value.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public Boolean IsSmartPlaylist;
        public Int32 Hidden;
    };

    [StructLayoutAttribute(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Thumbnail
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string location;
        public UInt32 Offset;
        public UInt32 Size;
        public UInt32 Height;
        public UInt32 Width;
        public UInt32 HorizontalPadding;
        public UInt32 VerticalPadding;
        public UInt32 ThumbIndex;
        /// <summary>
        /// An inline 18-byte array, not a System.Guid.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
        public Byte[] Guid;
    }

    public struct PhotoInfo
    {
        public Thumbnail Thumbnail;
        public Double Duration;
        public Int32 ID;
    }

    public struct MetadataItem
    {
        public String assetID;
        public Boolean isDownload;
        public int assetParts;
    }

    public enum iTunesCDBVersion
    {
        iPod = 1,
        iOS = 1000,
    }

    /// <summary>
    /// Has no ComImport or Guid attribute, so unlike the COMObj.cs interfaces it is an ordinary
    /// managed interface.
    /// </summary>
    public interface iTunesMediaManager
    {
        int AddMedia(string title);
    }
}
