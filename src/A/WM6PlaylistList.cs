/*
 * Holds the WM6Playlist items for one WM6PlaylistSync. It adds lookups by id and by name, creates
 * new playlists bound to that sync, and forwards the ZEI members to the base list.
 */
using System.Collections;
using System.Collections.Generic;

namespace A
{
    internal class WM6PlaylistList : ZALRELIN.Device.DataItemList<WM6Playlist, BFI>, AFI, ZEI, ICollection, IEnumerable, HWH, IEnumerable<BFI>
    {
        private WM6PlaylistSync m_PlaylistSync;

        public WM6PlaylistList(WM6PlaylistSync playlistSync)
        {
            m_PlaylistSync = playlistSync;
        }

        /// <summary>
        /// The boxed id is unboxed straight to long, so an id boxed as any other numeric type
        /// throws InvalidCastException.
        /// </summary>
        BFI ZEI.OD(object id)
        {
            return OD((long)id);
        }

        /// <summary>
        /// A linear scan that returns the first playlist whose TB equals id, or null if none does.
        /// </summary>
        public WM6Playlist OD(long id)
        {
            foreach (WM6Playlist current in ((IEnumerable<BFI>)this))
            {
                if (current.TB == id)
                {
                    return current;
                }
            }
            return null;
        }

        public BFI OD(string name)
        {
            foreach (BFI current in ((IEnumerable<BFI>)this))
            {
                // string.Compare without options is case-sensitive and culture-aware, and the
                // first equal name wins.
                if (string.Compare(((JXH)current).LB, name) == 0)
                {
                    return current;
                }
            }
            return null;
        }

        public BFI I(string name)
        {
            return I(name, ZALRELIN.Device.MediaCategoryType.Normal);
        }

        public BFI I(string name, ZALRELIN.Device.MediaCategoryType category)
        {
            // The new playlist is added to this list before it is returned, so the caller need not
            // add it again.
            WM6Playlist playlist = new WM6Playlist(m_PlaylistSync, name, category);
            this.Add(playlist);
            return playlist;
        }

        public WM6PlaylistSync IGB
        {
            get
            {
                return m_PlaylistSync;
            }
        }

        void ZEI.Clear()
        {
            base.Clear();
        }

        bool ZEI.RN(BFI item)
        {
            return base.Remove(item);
        }

        void ZEI.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        BFI ZEI.this[int index]
        {
            get { return base[index]; }
        }
    }
}
