using System.Collections.Generic;
using ZALRELIN.Device.IOS.Medias;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The playlists of a media library manager: those of the device library that hold media of
    /// the manager's media types.
    /// </summary>
    internal class PlaylistManager : DataItemList<Playlist, Playlist>, IPlaylists
    {
        private MediaManageBase owner;
        private MediaType mediaTypes;
        private MediaCategoryType categoryTypes;

        public PlaylistManager(MediaManageBase owner, MediaType mediaTypes, MediaCategoryType categoryTypes)
        {
            this.owner = owner;
            this.mediaTypes = mediaTypes;
            this.categoryTypes = categoryTypes;
        }

        public MediaManageBase Owner
        {
            get { return this.owner; }
        }

        public MediaType MediaTypes
        {
            get { return this.mediaTypes; }
        }

        public MediaCategoryType CategoryTypes
        {
            get { return this.categoryTypes; }
        }

        /// <summary>
        /// A task that reads the playlists and their media ids from the device media database and
        /// replaces the list with them.
        /// </summary>
        public AsyncTask GetLoadTask(SyncLoadKind loadKind)
        {
            return new AsyncTask(LoadWorker, loadKind);
        }

        private bool LoadWorker(AsyncTask task, object userState)
        {
            MediaDBLoadTask dbTask = new MediaDBLoadTask(this.owner, null, null);
            if (!task.ExecuteTask(dbTask))
            {
                return false;
            }
            Medias.IMediaDB db = dbTask.MediaDB;
            if (db == null || !db.Exists)
            {
                return false;
            }
            List<Playlist> playlists = new List<Playlist>();
            foreach (Playlist.PlaylistRecord record in db.GetPlaylists())
            {
                Playlist playlist = new Playlist(this, record);
                foreach (long mediaId in db.GetPlaylistMediaIds(record.Id))
                {
                    playlist.Items.Add(new PlaylistItem(playlist, mediaId));
                }
                playlists.Add(playlist);
            }
            lock (this.SyncRoot)
            {
                this.ListClear();
                foreach (Playlist playlist in playlists)
                {
                    this.ListAdd(playlist);
                    playlist.AcceptChanges();
                }
            }
            this.IncVersion();
            return true;
        }
    }
}
