/*
 * Keeps the photo album list for a TCF owner. A load runs a PFF whose completion handler first
 * records the outcome in syncState as UD or HB and copies it to the owner's video list. An update
 * gathers each changed SDF into a VFF inside one GNK group. Both loads and updates run through the
 * owner's RunProcess. Searches by key or id scan the list and return the first match or null, and
 * JB creates albums with random ids.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using ZALRELIN.Device;

using AutoUpdater;
using A;

namespace A
{
    internal class UCF : DataItemList<SDF, FLH>, BLH, ICollection<FLH>, IEnumerable<FLH>, IEnumerable, WJK, UJK, QJK, TJK
    {
        private TCF owner;
        private CNF connection;

        internal RJK syncState;


        /// <summary>
        /// Because this field is static, every UCF shares it; it holds only the id that JB gave out
        /// most recently.
        /// </summary>
        static int lastAlbumId = 0;

        internal UCF(TCF owner, CNF connection)
        {
            this.owner = owner;
            this.connection = connection;
        }


        public MMK KB(BKK completed, object state)
        {
            QFB process = CreateLoadProcess(completed, state);
            this.owner.RunProcess(process);
            return process;
        }


        public QFB CreateLoadProcess(BKK completed, object state)
        {
            // GetPhoneAlbumsCompleted is combined first, so it sets syncState before the caller's
            // handlers run. A null completed leaves it as the only handler.
            PFF process = new PFF(this.owner, new BKK(GetPhoneAlbumsCompleted) + completed, state);

            return process;
        }

        /// <summary>
        /// Records UD for AKK.I and HB otherwise. It then copies the same state to the owner's
        /// video list through ZF.SetSyncState, so the video list follows the photo load's outcome.
        /// </summary>
        void GetPhoneAlbumsCompleted(object sender, CKK e)
        {

            if (e.IB == AKK.I)
            {
                syncState = RJK.UD;
            }
            else
            {
                syncState = RJK.HB;
            }
            owner.ZF.SetSyncState(syncState);

        }





        public MMK LB(BKK completed, object state)
        {
            return LB(completed, null, state);
        }

        public MMK LB(BKK completed, DKK progress, object state)
        {
            RLK process = CreateUpdateProcess(completed, progress, state);
            owner.RunProcess(process);
            return process;
        }

        /// <summary>
        /// Adds one VFF per album from GetChanges, in order, and each VFF shares the same progress
        /// and state. When there are no changes, the group is empty.
        /// </summary>
        public RLK CreateUpdateProcess(BKK completed, DKK progress, object state)
        {

            GNK group = new GNK(completed, state);

            SDF[] changes = GetChanges();
            int index = 0;

            while (index < changes.Length)
            {

                SDF album = changes[index];


                group.UF(new VFF(album, progress, state));
                index++;
            }
            return group;
        }





        #region 搜索方法

        /// <summary>
        /// Scans from the last album to the first, so among albums whose BG items match key through
        /// AUK.CB, the later one wins. Returns null when none matches.
        /// </summary>
        public FLH XE(string key)
        {
            for (int i = this.Count - 1; i >= 0; i--)
            {
                SDF album = (SDF)this[i];

                foreach (XLH item in album.BG)
                {
                    if (AUK.CB(item.SG, key, false))
                    {
                        return album;
                    }
                }
            }


            return null;
        }

        /// <summary>
        /// Scans from the start. When CKF.I(key) is true, key is compared with the SG of the AG
        /// items, ignoring case under the invariant culture. Otherwise, the BG items are tested
        /// with AUK.CB as XE does, and when two albums match, this method returns the earlier one
        /// while XE returns the later.
        /// </summary>
        public FLH FindAlbum(string key)
        {
            if (CKF.I(key))
            {
                for (int i = 0; i < this.Count; i++)
                {
                    SDF album = (SDF)this[i];
                    foreach (XLH item in album.AG)
                    {
                        if (string.Equals(item.SG, key, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return album;
                        }
                    }
                }

            }
            else
            {
                for (int i = 0; i < this.Count; i++)
                {
                    SDF album = (SDF)this[i];

                    foreach (XLH item in album.BG)
                    {
                        if (AUK.CB(item.SG, key, false))
                        {
                            return album;
                        }
                    }
                }
            }
            return null;
        }


        FLH BLH.UD(int id)
        {
            return UD(id);
        }

        /// <summary>
        /// A linear search on WC that returns the first match or null.
        /// </summary>
        public SDF UD(int id)
        {
            foreach (FLH item in this)
            {
                SDF album = (SDF)item;
                if (album.WC == id)
                {
                    return album;
                }
            }
            return null;
        }

        #endregion






        public FLH JB()
        {
            SDF album = new SDF(this.owner);


            // Each call seeds a new Random from a fresh Guid's hash, so separate calls do not
            // share a seed. Next returns a value from 0 to int.MaxValue - 1.
            Random rd = new Random(Guid.NewGuid().GetHashCode());

            UCF.lastAlbumId = rd.Next();

            // The id is not checked against existing albums. If two albums share an id, UD(int)
            // returns the earlier one.
            album.WC = UCF.lastAlbumId;

            Add(album);
            return album;
        }






        /// <summary>
        /// Each null or empty argument is replaced by CQF.I before it is stored in KF, LF or MF
        /// respectively.
        /// </summary>
        public FLH JB(string first, string second, string third)
        {
            FLH album = this.JB();

            if (string.IsNullOrEmpty(first))
            {
                album.KF = CQF.I;
            }
            else
            {
                album.KF = first;
            }
            if (string.IsNullOrEmpty(second))
            {
                album.LF = CQF.I;
            }
            else
            {
                album.LF = second;
            }
            if (string.IsNullOrEmpty(third))
            {
                album.MF = CQF.I;
            }
            else
            {
                album.MF = third;
            }
            return album;
        }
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
                return VJK.WE;
            }
        }

        public RJK SyncState
        {
            get
            {
                return this.syncState;
            }
        }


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


        void BLH.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        FLH BLH.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        #endregion


        #region QJK 成员

        /// <summary>
        /// This value comes from the base list's HZ, and TCF adds it into its own SyncVersion.
        /// </summary>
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
