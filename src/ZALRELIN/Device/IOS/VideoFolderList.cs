/*
 * A VideoFolderList holds the manager's video folders. It creates user folders flagged as new, and
 * it cascades a folder deletion to the videos inside that folder. It looks up folders by path, a
 * case-insensitive title match. CameraFolder returns the first folder with the Camera category and
 * creates one when none exists.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device.IOS
{
    internal class VideoFolderList : DataItemList<VideoFolder, IVideoFolder>, IVideoFolderList
    {
        private VideoManager owner;

        internal VideoFolderList(VideoManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The base handler runs first, then every video in a folder now marked Deleted is deleted
        /// too, so saving the folder also removes its contents.
        /// </summary>
        protected override void OnItemChanged(DataItemChangeEventArgs e)
        {
            base.OnItemChanged(e);

            VideoFolder folder = (VideoFolder)e.DataItem;
            if (folder.ItemState == DataItemState.Deleted)
            {
                foreach (Video video in folder.Items)
                {
                    video.Delete();
                }
            }	
        }

        public IVideoFolder Add(string path, MediaFolderCategory category)
        {
            // New folders get id 0, Manual kind and IsNewAdded, so their first save becomes an
            // add; id 0 also keeps ClearAll from deleting them.
            VideoFolder folder = new VideoFolder(this.owner, 0L, path, category, MediaCategoryType.None, MediaAttributes.CanRead | MediaAttributes.CanWrite | MediaAttributes.CanRename | MediaAttributes.IsNewAdded | MediaAttributes.CanAddItem | MediaAttributes.CanRemoveItem, MediaFolderKind.Manual);
            this.Add(folder);

            return folder;
        }

        public VideoFolder CameraFolder
        {
            get
            {
                foreach (VideoFolder folder in this)
                {
                    if (folder.Category == MediaFolderCategory.Camera)
                    {
                        return folder;
                    }
                }
                // Reading this property can add a folder to the list as a side effect.
                return (VideoFolder) this.Add("Camera", MediaFolderCategory.Camera);
            }
        }
        IVideoFolder IVideoFolderList.CameraFolder{ get { return CameraFolder; } }

        public VideoFolder Find(string path)
        {
            foreach (VideoFolder folder in this)
            {
                // A case-insensitive compare, so "camera" finds a folder titled "Camera"; the
                // first match in list order wins.
                if (string.Compare(folder.Path, path, true) == 0)
                {
                    return folder;
                }
            }
            return null;
        }
        IVideoFolder IVideoFolderList.Find(string path)
        {
            return Find(path);
        }

        public VideoManager Owner
        {
            get { return this.owner; }
        }
    }
}
