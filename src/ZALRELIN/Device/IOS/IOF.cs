/*
 * Note entity tied to a HOF provider. It is created fresh with a random hash id, from a note
 * record, or from an existing hash. Each instance owns a LOF sync hash built over itself.
 */
using System;

using ZALRELIN.Device;


namespace ZALRELIN.Device.IOS
{
    class IOF: AVB<ZUB>, ACI, HHK, GXH, FXH, HXH, FWH, RBI, GHK
    {
        private HOF mProvider;
        private LOF mSyncHash;
        
        public IOF(HOF provider)
        {
            mProvider = provider;
            // The random generator is seeded from a new GUID's hash, so each new note gets an
            // independently drawn id.
            this.Hash.Id = new Random(Guid.NewGuid().GetHashCode()).Next();
            mSyncHash = new LOF(this);
        }

        internal IOF(HOF provider, NoteEntityRecord ef)
        {
        	mProvider = provider;
        	this.GUID = ef.Guid;
        	this.Title = ef.Title;
        	this.Author = ef.Author;
        	this.Content = ef.Content;
        	this.CreateTime = ef.CreateTime;
        	this.ModifiedTime = ef.ModifiedTime;
        	mSyncHash = new LOF(this);
        }

        internal IOF(HOF provider, ZUB hash): base(hash)
        {
        	mProvider = provider;
            mSyncHash = new LOF(this);
        }

        public AGK RemoveRemoteItem(SyncItemCompletedHandler handler, object state)
        {
            // The removal runner is handed to the provider's locker instead of being started here;
            // HOF.ProcessRecords runs the TOF items it gathers from that locker.
            ITK runner = MemoRemoveRunner(handler, state);
            mProvider.SyncMemosDeviceToPC(runner);
            return runner;
        }

        internal ITK MemoRemoveRunner(SyncItemCompletedHandler handler, object state)
        {
            return new TOF(this, handler, state);
        }

        public void CopyFrom(object item)
        {
            // A null item passes the cast and is ignored; a non-null item that does not implement
            // ACI throws InvalidCastException.
            ACI ac = (ACI)item;
            if(ac != null)
            {
                this.Title = ac.Title;
                this.Content = ac.Content;
                this.Author = ac.Author;
                this.All = ac.All;
                this.CreateTime = ac.CreateTime;
                this.ModifiedTime = ac.ModifiedTime;
            }
        }

		public HOF Provider
		{
		    get {return mProvider;}
		}

        ZBI ACI.DeviceSyncHash
        {
            get { return DeviceSyncHash; }
        }

		public LOF DeviceSyncHash
		{
		    get {return mSyncHash;}
		}
    }
}
