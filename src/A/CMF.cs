/*
 * Keeps a playlist's items and reacts to list changes by touching the owning BMF. Item edits call
 * its XT while it is Unchanged, and a reset goes to the owner list. Lookups and removal scan the
 * list linearly by track id. The explicit PNH members cast object ids to long and forward to the
 * typed members.
 */
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace A
{
    internal class CMF : DataItemList<EMF, NNH>, PNH, ICollection, IEnumerable
    {
        private BMF playlist;

        public CMF(BMF playlist)
        {
            this.playlist = playlist;
        }

        /// <summary>
        /// The base runs first. XT is called only while the playlist is Unchanged, so a playlist
        /// already Added, Removed or Modified keeps its state.
        /// </summary>
        protected override void RJ(DWD change)
        {
            base.RJ(change);
            switch (change.I)
            {
                case ZVD.Add:
                case ZVD.Remove:
                case ZVD.Modify:
                    if (this.playlist.BU == YVD.Unchanged)
                    {
                        this.playlist.XT();
                    }
                    break;
                case ZVD.Reset:
                    ((TVD)this.playlist.Owner).GZ();
                    break;
            }
        }

        NNH PNH.JB(object trackId)
        {
            // The id must be a boxed long; a boxed int or any other type makes the cast throw
            // InvalidCastException.
            return JB((long)trackId);
        }

        public NNH JB(long trackId)
        {
            // Every item added here gets position 0, whatever its place in the list.
            EMF item = new EMF(this.playlist, trackId);
            base.Add(item);
            return item;
        }

        public NNH TJ(long trackId)
        {
            using (IEnumerator<NNH> enumerator = ((IEnumerable<NNH>)this).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    EMF item = RSF.I(enumerator.Current);
                    if (item.OJ == trackId)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        NNH PNH.TJ(object trackId)
        {
            return UD((long)trackId);
        }

        public NNH UD(long trackId)
        {
            using (IEnumerator<NNH> enumerator = ((IEnumerable<NNH>)this).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    EMF item = RSF.I(enumerator.Current);
                    if (item.OJ == trackId)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        bool PNH.UJ(object id)
        {
            return UJ((long)id);
        }

        public bool UJ(long id)
        {
            // Scans from the end and removes only the last match, comparing WC, which EMF sets
            // equal to the track id. With ids [3,5,3], UJ(3) removes index 2, leaves [3,5] and
            // returns true.
            for (int i = base.Count - 1; i >= 0; i--)
            {
                NNH item = base[i];
                if ((long)((DNH)item).WC == id)
                {
                    base.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        bool PNH.TL(NNH item)
        {
            return base.Contains(item);
        }

        void PNH.Clear()
        {
            base.Clear();
        }

        bool PNH.UL(NNH item)
        {
            return base.Remove(item);
        }

        void PNH.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        NNH PNH.get_VL(int index)
        {
            return base[index];
        }
    }
}
