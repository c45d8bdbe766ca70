/*
 * A video is a playable media item that remembers the VideoFolder listing it. Both constructors
 * hand the folder's owning VideoManager to the base class and keep the folder. Owner reads the
 * base owner back as a VideoManager, a cast that holds as long as the base owner stays the one
 * passed in.
 */
using System.Runtime.CompilerServices;
using ZALRELIN.Common;
using ZALRELIN.Conversion;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Medias;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    internal class Video : PlayableMedia, IVideo, IPlayableMedia, IMedia, IFileMedia, IBaseMedia, IRenamableTitledObject, ITitledObject, ITimeObject, IDataItem, IRecoveryDataItem, IMobileItemSync, IThumbnailMedia, IBaseMetaInfo, IObjectIdKeyDataItem, IVisualMedia
    {
        private VideoFolder folder;

        public Video(VideoFolder folder, PlayableMedia.MediaRecord mediaInfo) 
            : base(folder.Owner, mediaInfo)
        {
            this.folder = folder;
        }

        public Video(VideoFolder folder, string fileName, MediaCategoryType category)
            : base(folder.Owner, fileName, category)
        {
            this.folder = folder;
        }

        public new VideoManager Owner
        {
            get{return (VideoManager)base.Owner;}
        }
    }
}
