/*
 * Keeps the video album list for a TCF owner and shares the owner's connection. A load runs a QFF
 * through the owner's RunProcess and records UD or HB afterwards. An update wraps each changed TDF
 * in a VFF inside a GNK group. Albums are created without ids and are found by name, ignoring
 * case, or by WC id. The photo list also sets this list's state through SetSyncState.
 */
using System.Collections.Generic;
using System.Collections;

using ZALRELIN.Device;

using AutoUpdater;
using A;

namespace A
{
    internal class VCF : DataItemList<TDF, QLH>, CLH, ICollection<QLH>, IEnumerable<QLH>, IEnumerable, WJK, UJK, QJK, TJK
    {
        private TCF owner;
        private CNF connection;
        private RJK syncState;


        /// <summary>
        /// Reads owner.Connection once, so the owner's connection must be set before this list is
        /// built; later changes to it are not seen here.
        /// </summary>
        internal VCF(TCF owner)
        {
            this.owner = owner;
            this.connection = owner.Connection;

        }





        public MMK KB(BKK completed, object state)
        {
            // += appends the handler, so unlike in the photo list it runs after the caller's
            // handlers. A null completed leaves this handler as the only one.
            completed += new BKK(GetVideoAlbumsCompleted);

            RLK process = new QFF(this.owner, completed, state);
            this.owner.RunProcess(process);
            return process;
        }


        void GetVideoAlbumsCompleted(object sender, CKK e)
        {

            if (e.IB == AKK.I)
            {
                syncState = RJK.UD;
            }
            else
            {
                syncState = RJK.HB;
            }

        }


        public MMK LB(BKK completed, object state)
        {
            return LB(completed, null, state);
        }


        public MMK LB(BKK completed, DKK progress, object state)
        {
            RLK process = CreateUpdateProcess(completed, progress, state);
            this.owner.RunProcess(process);
            return process;
        }

        /// <summary>
        /// Works the same way as the photo list: one VFF per changed TDF, each sharing progress and
        /// state. When there are no changes, the group is empty.
        /// </summary>
        public RLK CreateUpdateProcess(BKK completed, DKK progress, object state)
        {

            GNK group = new GNK(completed, state);


            TDF[] changes = GetChanges();

            for (int x = 0; x < changes.Length; x++)
            {
                TDF album;
                album = changes[x];
                group.UF(new VFF(album, progress, state));
            }
            return group;
        }








        /// <summary>
        /// Unlike the photo list, no WC id is assigned, and the album is added as built.
        /// </summary>
        public QLH JB()
        {
            TDF album = new TDF(this.owner);
            Add(album);

            return album;
        }


        public QLH JB(string name)
        {
            QLH album = this.JB();
            album.GE = name;

            return album;
        }

        #region 查找
        QLH CLH.UD(string name)
        {
            return UD(name);
        }



        /// <summary>
        /// string.Compare with true ignores case under the current culture, and the first match is
        /// returned, or null. A null name matches an album whose GE is null.
        /// </summary>
        public TDF UD(string name)
        {

            foreach (QLH item in this)
            {
                TDF album = (TDF)item;
                if (string.Compare(album.GE, name, true) == 0)
                {
                    return album;
                }
            }

            return null;

        }


        QLH CLH.UD(int id)
        {
            return UD(id);
        }

        public TDF UD(int id)
        {
            foreach (QLH item in this)
            {
                TDF album = (TDF)item;
                if (album.WC == id)
                {
                    return album;
                }
            }

            return null;
        }
        #endregion

        #region IAutoUpdateAlbumList 成员


        public TCF Owner
        {
            get
            {
                return this.owner;
            }
        }


        public VJK OB
        {
            get
            {
                return VJK.YE;
            }
        }
        #endregion



        public RJK SyncState
        {
            get
            {
                return this.syncState;
            }
        }


        /// <summary>
        /// The photo list's load handler also calls this, so whichever handler runs last decides
        /// the state.
        /// </summary>
        internal void SetSyncState(RJK state)
        {
            this.syncState = state;
        }



        #region ISyncPartner 成员
        public SJK PB
        {
            get
            {
                return SJK.YE;
            }
        }

        #endregion
        #region IAutoUpdateAlbumList 成员


        void CLH.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        QLH CLH.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        #endregion


        #region QJK 成员

        int QJK.SyncVersion
        {
            get
            {
                return base.HZ;
            }
        }

        #endregion
    }
}
