/*
 * Reuses the library upload flow with an empty source stream, so the asset sent for destPath has
 * no content.
 */
using System.IO;

namespace ZALRELIN.Device.IOS.Protocols {
    class LibraryFileClearTask: LibraryUploadTask {
        public LibraryFileClearTask(string destPath, SyncCompletedHandler completed, object userState)
            : base(string.Empty, destPath, completed, userState) {
            this.sourceStream = Stream.Null;
        }
    }
}
