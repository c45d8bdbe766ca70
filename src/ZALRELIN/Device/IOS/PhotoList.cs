/*
 * Holds the photos of one PhotoFolder, finds them by UID, and creates new Photo objects bound to
 * that folder. Each commit also raises the version of the owner's folder list.
 */
using System;

namespace ZALRELIN.Device.IOS
{
    internal class PhotoList: DataItemList<Photo, IPhoto>, IPhotoList
    {
        private PhotoFolder folder;

        public PhotoList(PhotoFolder folder)
        {
            this.folder =folder;
        }

        /// <summary>
        /// Bumping the folder list version lets a change to a single photo register as a change to
        /// the owner's folders.
        /// </summary>
        protected override void OnItemCommited(DataItemCommitEventArgs e)
        {
            base.OnItemCommited(e);
            ((DataItemListInternal)folder.Owner.Folders).IncVersion();
        }

        /// <summary>
        /// The id is cast to string, so a non-string id throws InvalidCastException.
        /// </summary>
        IPhoto IPhotoList.Find(object id)
        {
            return this.Find((string)id);
        }

        /// <summary>
        /// Linear scan returning the first photo whose UID matches, or null when none does.
        /// </summary>
        public Photo Find(string id)
        {
            foreach (Photo photo in this)
            {
                if (photo.UID == id)
                    return photo;
            }

            return null;
        }

        public IPhoto Add(string destFileName)
        {
            // One timestamp is read so the creation and modified times are identical.
            DateTime time = DateTime.Now;
            return this.Add(destFileName, MediaType.Image, time, time);
        }

        public IPhoto Add(string destFileName, MediaType mediaType, DateTime createTime, DateTime modifiedTime)
        {
            Photo photo = new Photo(folder, destFileName, mediaType, createTime, modifiedTime);
            this.Add(photo);
            return photo;
        }
    }
}
