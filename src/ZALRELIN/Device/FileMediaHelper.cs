using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The file operations of an item whose content is a file on the computer (a local copy of a
    /// device file): open, copy out to a consumer, copy in from a provider, and a thumbnail of an
    /// image. The copies run as tasks that report their progress and stop when cancelled.
    /// </summary>
    public class FileMediaHelper
    {
        private const int CopyBufferSize = 81920;

        private readonly string fileName;
        private readonly string localPath;
        private readonly string mimeType;

        public FileMediaHelper(string localPath)
            : this(null, localPath, null)
        {
        }

        public FileMediaHelper(string localPath, string mimeType)
            : this(null, localPath, mimeType)
        {
        }

        /// <param name="fileName">The name of the item (its type is told by its extension when no MIME type is given); the local file's name when null.</param>
        /// <param name="localPath">The local file.</param>
        /// <param name="mimeType">The MIME type of the content; taken from the extension when null.</param>
        public FileMediaHelper(string fileName, string localPath, string mimeType)
        {
            this.localPath = localPath;
            this.fileName = string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(localPath) ? Path.GetFileName(localPath) : fileName;
            if (string.IsNullOrEmpty(mimeType) && !string.IsNullOrEmpty(this.fileName))
            {
                mimeType = MimeTypes.MimeTypeByExtension(PathUtils.GetExtensionWithoutDot(this.fileName));
            }
            this.mimeType = mimeType;
        }

        public string FileName
        {
            get { return fileName; }
        }

        public string LocalPath
        {
            get { return localPath; }
        }

        public string MimeType
        {
            get { return mimeType; }
        }

        /// <summary>Whether the content is an image (by its MIME type).</summary>
        public bool IsImage
        {
            get { return mimeType != null && mimeType.StartsWith("image/", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// Opens the local file: reading needs it to exist; writing creates it (and its folder),
        /// replacing its content; read-write opens it or creates it.
        /// </summary>
        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            if (string.IsNullOrEmpty(localPath))
            {
                throw new InvalidOperationException("The item has no local file.");
            }
            if (access == FileStreamAccess.Read)
            {
                return new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, CopyBufferSize, options);
            }
            CreateFolder();
            FileMode mode = access == FileStreamAccess.Write ? FileMode.Create : FileMode.OpenOrCreate;
            FileAccess fileAccess = access == FileStreamAccess.Write ? FileAccess.Write : FileAccess.ReadWrite;
            return new FileStream(localPath, mode, fileAccess, FileShare.Read, CopyBufferSize, options);
        }

        /// <summary>
        /// Copies the local file into the storage; the task is started.
        /// </summary>
        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            if (storage == null)
            {
                throw new ArgumentNullException("storage");
            }
            AsyncTask task = new AsyncTask("GetFile", delegate (AsyncTask t, object state)
            {
                using (Stream source = Open(FileStreamAccess.Read, FileOptions.SequentialScan))
                using (Stream dest = storage.Create(FileOptions.SequentialScan))
                {
                    return Copy(t, source, dest);
                }
            }, null, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Copies the source into the local file (replacing it); the task is started.
        /// </summary>
        public AsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = NewPutTask(source, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Like Put, but the copy runs on the calling thread: the task returned has completed.
        /// </summary>
        public AsyncTask PutSync(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = NewPutTask(source, completed, userState);
            task.Start(true);
            return task;
        }

        private AsyncTask NewPutTask(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            return new AsyncTask("PutFile", delegate (AsyncTask t, object state)
            {
                bool ok;
                using (Stream input = source.OpenRead(FileOptions.SequentialScan))
                using (Stream dest = Open(FileStreamAccess.Write, FileOptions.SequentialScan))
                {
                    ok = Copy(t, input, dest);
                }
                if (ok)
                {
                    IFileSystemInfoTime times = source as IFileSystemInfoTime;
                    if (times != null)
                    {
                        File.SetCreationTime(localPath, times.CreationTime);
                        File.SetLastWriteTime(localPath, times.LastWriteTime);
                    }
                }
                else if (File.Exists(localPath))
                {
                    // A copy that did not finish leaves no partial file behind.
                    File.Delete(localPath);
                }
                return ok;
            }, null, completed, userState);
        }

        /// <summary>
        /// Writes a thumbnail of the image, fitted into the resolution, into the storage (PNG for
        /// PNG and GIF images, JPEG for the others); the task is started and fails when the file is
        /// not an image that can be read.
        /// </summary>
        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            if (storage == null)
            {
                throw new ArgumentNullException("storage");
            }
            AsyncTask task = new AsyncTask("GetThumbnail", delegate (AsyncTask t, object state)
            {
                using (Image image = GetThumbnailImage(resolution))
                {
                    if (image == null)
                    {
                        t.ErrorText = "No thumbnail: the file is not an image.";
                        return false;
                    }
                    bool lossless = mimeType != null && (mimeType.Equals("image/png", StringComparison.OrdinalIgnoreCase) || mimeType.Equals("image/gif", StringComparison.OrdinalIgnoreCase));
                    using (Stream dest = storage.Create(FileOptions.SequentialScan))
                    {
                        image.Save(dest, lossless ? ImageFormat.Png : ImageFormat.Jpeg);
                    }
                    return true;
                }
            }, null, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// The image of the local file fitted into the resolution (aspect ratio kept, never
        /// enlarged; a resolution of 0 keeps the size). Null when the file is missing or is not
        /// an image that can be read.
        /// </summary>
        public Image GetThumbnailImage(Size resolution)
        {
            if (string.IsNullOrEmpty(localPath) || !File.Exists(localPath))
            {
                return null;
            }
            if (mimeType != null && !IsImage)
            {
                return null;
            }
            try
            {
                using (Stream stream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (Image image = Image.FromStream(stream))
                {
                    if (resolution.Width <= 0 || resolution.Height <= 0 ||
                        (image.Width <= resolution.Width && image.Height <= resolution.Height))
                    {
                        return new Bitmap(image);
                    }
                    double scale = Math.Min((double)resolution.Width / image.Width, (double)resolution.Height / image.Height);
                    int width = Math.Max(1, (int)(image.Width * scale));
                    int height = Math.Max(1, (int)(image.Height * scale));
                    return new Bitmap(image, width, height);
                }
            }
            catch (ArgumentException)
            {
                // GDI+ reports data that is no image as an invalid argument.
                return null;
            }
            catch (OutOfMemoryException)
            {
                // ... or as out of memory, for some formats.
                return null;
            }
        }

        private void CreateFolder()
        {
            string folder = Path.GetDirectoryName(localPath);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

        private static bool Copy(AsyncTask task, Stream source, Stream dest)
        {
            return task.ExecuteTask(StreamHelper.CopyToAsync(source, dest, CopyBufferSize), 1d);
        }
    }
}
