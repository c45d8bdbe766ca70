/*
 * Keeps a device's photo albums as a list of PhotoFolder entries that can be found by category or
 * by path. The library and similar-photos folders are created on first access. When one of those
 * getters finds no folder of its category, it builds a new one through the owning PhotoManager,
 * appends it and accepts its changes. The camera folder is only searched for and is never created
 * here.
 */
using ZALRELIN.Device.IOS.Photos;

namespace ZALRELIN.Device.IOS
{
    class PhotoFolderList : DataItemList<PhotoFolder, ZALRELIN.Device.IPhotoFolder>, ZALRELIN.Device.IPhotoFolderList
    {
        private PhotoManager owner;

        internal PhotoFolderList(PhotoManager owner)
        {
            this.owner = owner;
            
            // Reading this getter is enough to add the similar-photos folder, so the list has one
            // from construction onwards.
            PhotoFolder folder = this.SimilarFolder;
        }

        public IPhotoFolder Add(string path, MediaFolderCategory category)
        {
            return this.LibraryFolder;
        }

        public void InitDefaultFolders()
        {
            // Each read adds its folder when that category is missing. The camera getter only
            // searches, so InitDefaultFolders never adds a camera folder.
            PhotoFolder f = this.LibraryFolder;
            f = this.CameraFolder;
            f = this.SimilarFolder;
        }

        public PhotoFolder CameraFolder
        {
            get
            {
                // The first folder with the camera category wins, and the result is null when
                // there is none. The cast requires every entry to be a PhotoFolder.
                foreach (IPhotoFolder folder in this)
                {
                    PhotoFolder pf = (PhotoFolder)folder ;
                    if (pf.Category == MediaFolderCategory.Camerals)
                    {
                        return pf;
                    }
                }
                return null;
            }
        }

        IPhotoFolder IPhotoFolderList.CameraFolder
        {
            get { return this.CameraFolder; }
        }

        public PhotoFolder LibraryFolder
        {
            get
            {
                foreach (IPhotoFolder folder in this)
                {
                    PhotoFolder pf = (PhotoFolder)folder;
                    if (pf.Category == MediaFolderCategory.Normal)
                    {
                        return pf;
                    }
                }
                // When no normal-category folder exists yet, a new one is built from the owner
                // with 0, a fresh UID and a localized name, then appended. AcceptChanges runs
                // right after the add, so the entry starts with no pending changes.
                PhotoFolder libraryFolder = new PhotoFolder(owner, 0,
                    owner.CreateNewPhotoUID(),
                    WUL.Localization.ML.GetText("INF_PhotoLibrary", "Photo Library"), MediaFolderCategory.Normal);
                this.ListAdd(libraryFolder);
                libraryFolder.AcceptChanges();
                return libraryFolder;
            }
        }

        public PhotoFolder SimilarFolder
        {
            get
            {
                foreach (IPhotoFolder folder in this)
                {
                    PhotoFolder pf = (PhotoFolder)folder;
                    if (pf.Category == MediaFolderCategory.ImportantLibrary)
                    {
                        return pf;
                    }
                }
                // The similar-photos folder is created the same way as the library folder, with 2
                // in place of 0 and its own localized name.
                PhotoFolder f = new PhotoFolder(owner, 2,
                    owner.CreateNewPhotoUID(),
                    WUL.Localization.ML.GetText("INF_SimilarPhotoLibrary", "Similar Photos"), MediaFolderCategory.ImportantLibrary);
                this.ListAdd(f);
                f.AcceptChanges();
                return f;
            }
        }

        public PhotoFolder Find(string path)
        {
            foreach (IPhotoFolder folder in this)
            {
                PhotoFolder pf = (PhotoFolder)folder;
                // The comparison ignores case, so a path differing only in letter case still
                // matches. A null path matches only a folder whose Path is also null.
                if (string.Compare(pf.Path, path, true) == 0)
                {
                    return pf;
                }
            }

            return null;
        }

        IPhotoFolder IPhotoFolderList.Find(string path)
        {
            return Find(path);
        }


    }
}
