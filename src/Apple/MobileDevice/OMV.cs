/*
 * Holds the entries of one playlist, as SMV objects owned by a VMV, and exposes them through CJP,
 * whose object-typed members unbox to long and forward to the typed methods. List changes are
 * reported back to the owning playlist: adds, removes and moves call its CG, and a reset is passed
 * up to the playlist's collection.
 */
namespace Apple.MobileDevice
{
    internal class OMV : ZALRELIN.Device.DataItemList<SMV, KJP>, CJP
    {
        private VMV owner;

        public OMV(VMV owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The base handling runs first. CG is called only while the owner's WY is Unchanged, so
        /// after the playlist leaves that state, further edits do not call it again.
        /// </summary>
        protected override void CX(HKQ change)
        {
            base.CX(change);
            switch (change.I)
            {
                case MKQ.Added:
                case MKQ.Removed:
                case MKQ.Moved:
                    if (owner.WY == RKQ.Unchanged)
                    {
                        owner.CG();
                    }

                    break;

                case MKQ.Reset:
                    ((PKQ)owner.Owner).JU();
                    break;
            }
        }

        KJP CJP.Z(object I)
        {
            return Z((long)I);
        }

        /// <summary>
        /// A new entry gets position 0, and the item id serves as both its NL and its EX.
        /// </summary>
        public KJP Z(long itemId)
        {
            SMV entry = new SMV(owner, itemId);
            Add(entry);
            return entry;
        }

        /// <summary>
        /// A linear search by EX that returns the first match, or null; UQ below does the same.
        /// </summary>
        public KJP DN(long itemId)
        {
            foreach (KJP item in this)
            {
                SMV entry = (SMV)item;
                if (entry.EX == itemId)
                {
                    return entry;
                }
            }

            return null;
        }

        KJP CJP.DN(object I)
        {
            return UQ((long)I);
        }

        public KJP UQ(long itemId)
        {
            foreach (KJP item in this)
            {
                SMV entry = (SMV)item;
                if (entry.EX == itemId)
                {
                    return entry;
                }
            }

            return null;
        }

        bool CJP.LN(object I)
        {
            return LN((long)I);
        }

        /// <summary>
        /// Scans from the end and removes only the last entry whose NL equals id; walking backwards
        /// means removing by index leaves the unvisited indices unchanged. For entries made by
        /// SMV's constructors NL equals the item id, so this also matches on EX.
        /// </summary>
        public bool LN(long id)
        {
            for (int i = base.Count - 1; i >= 0; i--)
            {
                KJP item = base[i];
                if ((long)((RJP)item).NL == id)
                {
                    base.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        bool CJP.CI(KJP I)
        {
            return Contains(I);
        }

        void CJP.Clear()
        {
            Clear();
        }

        bool CJP.UI(KJP I)
        {
            return Remove(I);
        }

        void CJP.RemoveAt(int I)
        {
            RemoveAt(I);
        }

        KJP CJP.get_DR(int I)
        {
            return this[I];
        }
    }
}
