/*
 * Holds the library's playlists and finds them by category or by name. MasterPlaylist returns the
 * first HNP.Z playlist and creates and adds one when none exists, so reading it can change the
 * collection. SecondaryPlaylist returns the first HNP.LL playlist or null, and the MAP members
 * forward to these and to the base list.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace A
{
    internal sealed class PlaylistCollection : DataItemList<Playlist, RAP>, MAP
    {
        private IosMediaLibrary library;
        internal PlaylistCollection(IosMediaLibrary library)
        {
            this.library = library;
        }
        public RAP AddPlaylist(string title, HNP category)
        {
            // Ignores the title and category and returns the master playlist, creating it if
            // absent.
            return this.MasterPlaylist;
        }
        public void EnsurePlaylists()
        {
            // Only the master read can create a playlist; a missing HNP.LL playlist stays missing.
            Playlist playlist = this.MasterPlaylist;
            playlist = this.SecondaryPlaylist;
        }
        public Playlist SecondaryPlaylist
        {
            get
            {
                foreach (Playlist playlist in this)
                {
                    if (playlist.Category == HNP.LL)
                    {
                        return playlist;
                    }
                }
                return null;
            }
        }
        RAP MAP.RG
        {
            get
            {
                return this.SecondaryPlaylist;
            }
        }
        public Playlist MasterPlaylist
        {
            get
            {
                foreach (Playlist playlist in this)
                {
                    if (playlist.Category == HNP.Z)
                    {
                        return playlist;
                    }
                }
                // The new master gets id 0, a fresh GUID as persistent id, a title built by RCR.I
                // from two resource strings and category HNP.Z; it is added with ListAdd, then DH
                // is called on it.
                Playlist master = new Playlist(this.library, 0, this.library.NewGuidString(), RCR.I(DAV.I(126367), DAV.I(126400)), HNP.Z);
                base.ListAdd(master);
                master.DH();
                return master;
            }
        }
        public Playlist FindByName(string name)
        {
            foreach (Playlist playlist in this)
            {
                // Case-insensitive, and the first match in collection order wins.
                if (String.Compare(playlist.Name, name, true) == 0)
                {
                    return playlist;
                }
            }
            return null;
        }
        RAP MAP.UQ(string I)
        {
            return this.FindByName(I);
        }
        void MAP.Clear()
        {
            base.Clear();
        }
        bool MAP.UI(RAP I)
        {
            return base.Remove(I);
        }
        void MAP.RemoveAt(int I)
        {
            base.RemoveAt(I);
        }
        RAP MAP.get_DR(int I)
        {
            return base[I];
        }
    }
}
