/*
 * Represents one playlist: a PlaylistData record (id, persistent id, cover path, title, category,
 * kind) held in the XKQ base as QT, with its own item list and BNP flags. CreateSyncTask builds a
 * composite QAN task. First comes an optional task for the playlist itself, chosen by the base
 * state WY. Then comes one task for each changed item. Sync queues that task on the library
 * through AddTask, while IosMediaLibrary.SyncChanges queues it directly. OnAddCompleted clears the
 * QK_ flag when the task made for state RKQ.PK_ completes.
 */
using System;
using System.Drawing;
using ZALRELIN.Device;

namespace A
{
    internal sealed class Playlist : XKQ<Playlist.PlaylistData>, RAP, ANP, JNP, RJP, IKQ, WRN, JJP
    {
        /// <summary>
        /// The data record behind each Playlist property; the properties read it through QT.
        /// </summary>
        public class PlaylistData : NKQ
        {
            public int Id;

            public string PersistentId;

            public string CoverPath;

            public string Title;

            public HNP Category;

            public WRV Kind;

            public PlaylistData()
            {
            }
            public PlaylistData(int id, string persistentId, string title, HNP category, WRV kind)
            {
                this.Id = id;
                this.PersistentId = persistentId;
                this.Title = title;
                this.Category = category;
                this.Kind = kind;
            }
        }

        private IosMediaLibrary library;

        private PlaylistItemList items;

        /// <summary>
        /// QK_ is not set at the start, so the first sync in state RKQ.QK_ with BNP.I set builds an
        /// item task, not the immediate callback.
        /// </summary>
        private BNP flags = BNP.LROpt | BNP.QR_ | BNP.I;
        
        /// <summary>
        /// Only the change kinds YK, Z and DL matter, and only while the base state is RKQ.Q; in
        /// that case CG is called on the base.
        /// </summary>
        private void OnDataChanged(object sender, HKQ e)
        {
            MKQ change = e.I;
            if (change == MKQ.YK || change == MKQ.Z || change == MKQ.DL)
            {
                if (base.WY == RKQ.Q)
                {
                    base.CG();
                }
            }
        }
        internal void SetId(int id)
        {
            // Writes straight into the data record; unlike the Title setter there is no check for
            // an unchanged value.
            this.QT.Id = id;
        }
        public XJN Sync(ZALRELIN.Device.SyncItemCompletedHandler handler, object userObj)
        {
            YMN task = this.CreateSyncTask(handler, userObj);
            // Returns the same task it queued, so the caller can follow it.
            this.library.AddTask(task);
            return task;
        }

        internal YMN CreateSyncTask(ZALRELIN.Device.SyncItemCompletedHandler SyncItemCompletedHandler, object userObj)
        {
            QAN qkq = new QAN(null, null, null, userObj);

            // The state picks the playlist-level task: PK_ gives an add task that ends in
            // OnAddCompleted, QK_ gives an update (SRN.DL) and Z gives a removal (SRN.LL). Any
            // other state adds no playlist-level task.
            switch (this.WY)
            {
                case RKQ.PK_:
                    qkq.YV(((XJN)this.CreateItemTask(SyncItemCompletedHandler, userObj, SRN.Z, new ZALRELIN.Device.SyncCompletedHandler(this.OnAddCompleted))));
                    break;
                case RKQ.QK_:
                    if ((this.Flags & BNP.I) == BNP.I)
                    {
                        if ((this.flags & BNP.QK_) != BNP.QK_)
                        {
                            qkq.YV(((XJN)this.CreateItemTask(SyncItemCompletedHandler, userObj, SRN.DL, KHV.I)));
                        }
                        else
                        {
                            // With QK_ set, no task is queued. DH is called and the item handler
                            // is told of success (PRN.Z, SRN.DL) at once, before the composite
                            // task runs.
                            this.DH();
                            if (SyncItemCompletedHandler != null)
                            {
                                SyncItemCompletedHandler(this, new ZALRELIN.Device.SyncItemCompletedEventArgs(userObj, (object)this, PRN.Z, 0, string.Empty, SRN.DL));
                            }
                        }
                    }
                    break;

                case RKQ.Z:
                    if ((this.Flags & BNP.Z) == BNP.Z)
                    {
                        // A removal task is only made when QK_ is unset; with QK_ set this state
                        // adds nothing for the playlist itself.
                        if ((this.flags & BNP.QK_) != BNP.QK_)
                        {
                            qkq.YV(((XJN)this.CreateItemTask(SyncItemCompletedHandler, userObj, SRN.LL, KHV.I)));
                        }
                    }
                    break;
            }
            // Item tasks come after the playlist's own task, in the order GetChanges returns; with
            // no changes and no state task the QAN has no children.
            CIV[] changedItems = this.Items.GetChanges();
            for (int i = 0; i < changedItems.Length; i++)
            {
                CIV item = changedItems[i];
                qkq.YV(((XJN)item.JU(SyncItemCompletedHandler, userObj)));
            }
            return qkq;
        }
        private KKQ CreateItemTask(ZALRELIN.Device.SyncItemCompletedHandler SyncItemCompletedHandler, object MemObj, SRN syncResult, ZALRELIN.Device.SyncCompletedHandler completedHandler)
        {
            // The task is an RMV, the type IosMediaLibrary.SyncMediaTask gathers from the queue as
            // audio work.
            KKQ rmV = new RMV(this.Library, this, new OMN(this.SyncItemTask), completedHandler, MemObj, SyncItemCompletedHandler, syncResult);
            return rmV;
        }
        private bool SyncItemTask(YMN retTask, object userObj)
        {
            // Always succeeds.
            return true;
        }
        private void OnAddCompleted(object source, ZALRELIN.Device.SyncCompletedEventArgs E)
        {
            this.ClearNewFlag();
        }
        public XJN GetArtwork(GDN format, Size size, ZALRELIN.Device.SyncCompletedHandler handler, object userObj)
        {
            // Uses the item at CoverPath; if no item matches, it falls back to the first item, and
            // an empty playlist gets a VJN built with false.
            NAP fileItem = this.Items.FindByPath(this.CoverPath);
            if (fileItem == null)
            {
                if (this.Items.Count > 0)
                {
                    fileItem = this.items[0];
                }
            }
            if (fileItem != null)
            {
                return ((CXP)fileItem).FL(format, size, handler, userObj);
            }
            return new VJN(false, handler, userObj);
        }
        internal void ClearNewFlag()
        {
            // Clears only the QK_ bit. Example: LROpt | QR_ | I | QK_ becomes LROpt | QR_ | I.
            this.flags = this.flags & ~BNP.QK_;
        }
        public IosMediaLibrary Library
        {
            get
            {
                return this.library;
            }
        }
        public HNP Category
        {
            get
            {
                return this.QT.Category;
            }
        }
        public BNP Flags
        {
            get
            {
                return this.flags;
            }
        }
        public WRV Kind
        {
            get
            {
                return this.QT.Kind;
            }
        }
        public PlaylistItemList Items
        {
            get
            {
                return this.items;
            }
        }
        JAP RAP.IG
        {
            get
            {
                return this.items;
            }
        }
        object RJP.NL
        {
            get
            {
                return this.QT.PersistentId;
            }
        }
        public int Id
        {
            get
            {
                return this.QT.Id;
            }
        }
        public string Key
        {
            get
            {
                // The same value RJP.NL returns, the persistent id.
                return this.PersistentId;
            }
        }
        public string PersistentId
        {
            get
            {
                return this.QT.PersistentId;
            }
        }
        public string Title
        {
            get
            {
                return this.QT.Title;
            }
            set
            {
                if (this.Title != value)
                {
                    this.QT.Title = value;
                }
            }
        }
        public string Name
        {
            // PlaylistCollection.FindByName matches against this.
            get
            {
                return this.Title;
            }
        }
        public string CoverPath
        {
            get
            {
                return this.QT.CoverPath;
            }
        }
    }

}
