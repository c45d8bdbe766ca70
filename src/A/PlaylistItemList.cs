/*
 * Holds one playlist's items, adds new items and finds them by path. Its II override passes a
 * change on to the base first and then notifies the owning library's playlist collection through
 * PKQ.JU.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace A
{
    internal sealed class PlaylistItemList : DataItemList<CIV, NAP>, JAP
    {
        private Playlist playlist;
        
        public PlaylistItemList(Playlist playlist)
        {
            this.playlist = playlist;
        }
        protected override void II(AKQ I)
        {
            base.II(I);
            ((PKQ)this.playlist.Library.Playlists).JU();
        }
        NAP JAP.UQ(object I)
        {
            // The cast throws InvalidCastException for a non-string key.
            return this.FindByPath((string)I);
        }
        public CIV FindByPath(string targetPath)
        {
            // Linear scan; returns the first item whose JU equals the path, or null.
            foreach (CIV fileItem in this)
            {
                if (fileItem.JU == targetPath)
                {
                    return fileItem;
                }
            }
            return null;
        }

        public NAP AddItem(string path)
        {
            // A single timestamp is used for both created and modified, with media type
            // MediaType.Z.
            DateTime now = DateTime.Now;
            return AddItem(path, MediaType.Z, now, now);
        }
        public NAP AddItem(string path, MediaType type, DateTime created, DateTime modified)
        {
            CIV retValue = new CIV(this.playlist, path, type, created, modified);
            this.Add(retValue);
            return retValue;
        }
        void JAP.Clear()
        {
            base.Clear();
        }
        bool JAP.UI(NAP I)
        {
            return base.Remove(I);
        }
        void JAP.RemoveAt(int I)
        {
            base.RemoveAt(I);
        }
        NAP JAP.get_DR(int I)
        {
            return base[I];
        }
    }
}
