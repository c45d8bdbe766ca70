/*
 * Folder list of an IOSDevice that always provides a library folder. When the list holds none,
 * reading LibraryFolder creates one, adds it and accepts it. NewItem and EnsureFolders both go
 * through LibraryFolder, so they return the existing library folder or create it; they never add
 * any other folder. SpecialFolder only searches and can return null.
 */
namespace WPMF.iOS.Device
{
    using ZALRELIN.Device;
    using System.Collections;
    using System.Collections.Generic;

    internal class IOSDataItemList : DataItemList<IOSFolder, IBaseMedia>, IMediaList, ICollection, IEnumerable
    {
        private IOSDevice _IOSDevice;

        internal IOSDataItemList(IOSDevice iosDevice)
        {
            this._IOSDevice = iosDevice;
        }

        /// <summary>
        /// Ignores name and category: every call returns the library folder and creates it on first
        /// use.
        /// </summary>
        public IBaseMedia NewItem(string name, FolderCategory category)
        {
            return this.LibraryFolder;
        }

        /// <summary>
        /// Reads both properties for their side effects. Only the LibraryFolder read can add a
        /// folder; the SpecialFolder read changes nothing.
        /// </summary>
        public void EnsureFolders()
        {
            IOSFolder folder = this.LibraryFolder;
            folder = this.SpecialFolder;
        }

        public IOSFolder SpecialFolder
        {
            get
            {
                foreach (IOSFolder folder in (IEnumerable<IBaseMedia>)this)
                {
                    if (folder.Category == FolderCategory.Special)
                    {
                        return folder;
                    }
                }
                return null;
            }
        }

        IBaseMedia IMediaList.SpecialFolder
        {
            get
            {
                return this.SpecialFolder;
            }
        }

        public IOSFolder LibraryFolder
        {
            get
            {
                foreach (IOSFolder folder in (IEnumerable<IBaseMedia>)this)
                {
                    if (folder.Category == FolderCategory.Library)
                    {
                        return folder;
                    }
                }
                // The new library folder gets database id 0, a fresh persistent id from the
                // device, and a localized title.
                IOSFolder library = new IOSFolder(this._IOSDevice, 0, this._IOSDevice.NewPersistentId(), Localizer.GetString("", ""), FolderCategory.Library);
                // AcceptChanges right after ListAdd clears the folder's pending state, so the next
                // save does not treat it as a pending addition.
                base.ListAdd(library);
                library.AcceptChanges();
                return library;
            }
        }

        public IOSFolder GetItem(string name)
        {
            foreach (IOSFolder folder in (IEnumerable<IBaseMedia>)this)
            {
                // Case-insensitive comparison, unlike the case-sensitive album lookup by name.
                if (string.Compare(folder.Name, name, true) == 0)
                {
                    return folder;
                }
            }
            return null;
        }

        IBaseMedia IMediaList.GetItem(string name)
        {
            return this.GetItem(name);
        }

        void IMediaList.Clear()
        {
            base.Clear();
        }

        bool IMediaList.Remove(IBaseMedia media)
        {
            return base.Remove(media);
        }

        void IMediaList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IBaseMedia IMediaList.this[int index]
        {
            get
            {
                return base[index];
            }
        }
    }
}
