using System.IO;

namespace ZALRELIN.Device.Helpers.IOS
{
    /// <summary>
    /// Device item that is used to sync 'marker' files.
    /// </summary>
    class MSF : LSF
    {
        /// <summary>
        /// Create a marker item with an empty content stream.
        /// </summary>
        /// <param name="mediaTitle">
        /// The title of the marker.
        /// </param>
        /// <param name="handler">
        /// The optional handler to be invoked when the sync operation
        /// has completed.
        /// </param>
        /// <param name="userState">
        /// The user-defined state to be passed along to the operation
        /// completed handler.
        /// </param>
        public MSF(string mediaTitle,
            ZALRELIN.Device.SyncCompletedHandler handler,
            object userState)
            : base(string.Empty, mediaTitle, handler, userState)
        {
            // Stream.Null means the copy writes an empty file, and MediaStream never tries to open
            // the empty path.
            mediaStream = Stream.Null;
        }
    }
}
