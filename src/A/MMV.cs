/*
 * Runs a transfer record job that uses a media library store and copies streams through a buffer
 * sized from the store's length. Process attaches the progress handler and sets device for the
 * duration of the run, then runs the base job with Id. In finally it always detaches the handler,
 * clears device and closes the store. The store is disposed only when ownLibraryStore is set; the
 * constructor sets it false and nothing here changes it, so the supplied store stays with its
 * caller.
 */
using System;
using System.ComponentModel;
using System.IO;
using DeviceConnection.Wifi;


namespace A
{
    /// <summary>
    /// 建立完整的傳輸記錄資料表項目。
    /// </summary>
    internal class MMV : RMV
    {
        #region Field

        private KDN libraryStore;
        private bool ownLibraryStore;
        protected JVL device;

        #endregion
       

        #region MMV
        /// <summary>
        /// 建構函式。
        /// </summary>
        public MMV(object objIndex,  UXP item, OMN ym, KDN library, ZALRELIN.Device.SyncCompletedHandler syncHandle, object userstate, ZALRELIN.Device.SyncItemCompletedHandler syncItemHandle, SRN wifiConnection)
            : base(objIndex, (IKQ)item,ym,syncHandle,userstate,syncItemHandle, wifiConnection)
        {
            this.libraryStore = library;
            this.ownLibraryStore = false;
        }
        #endregion

        protected override void Z(bool completed)
        {
            // Base completion runs first, then the store is closed.
            base.Z(completed);

            this.closeLibraryStore();
        }

        /// <summary>
        /// 關閉媒體資訊庫。
        /// </summary>
        protected void closeLibraryStore()
        {
            var store = this.libraryStore as IDisposable;
            if (store != null)
            {
                if (this.ownLibraryStore)
                {
                    store.Dispose();
                    this.libraryStore = null;
                }
            }
        }

        /// <summary>
        /// 執行檔案複製作業。
        /// </summary>
        internal bool Process(JVL device, System.ComponentModel.ProgressChangedEventHandler progressChangedHandler)
        {
            // Returns false without attaching the handler when base.ZL is already set.
            if (base.ZL)
                return false;

            #region Dispatcher.

            // 監視進度。
            base.UB += progressChangedHandler;

            try
            {
                this.device = device;
                return base.I((object)base.Id);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.Write(ex.StackTrace);
                // A failure is reported through base.YV(false, ex) and the method returns false.
                base.YV(false, ex);
                return false;
            }
            finally
            {
                this.device = null;
                base.UB -= progressChangedHandler;
                this.closeLibraryStore();
            }
            #endregion
        }


        protected bool exec(Stream source, Stream target)
        {
            //分配緩衝區的空間，讓檔案的讀寫可以一次大量為之。
            int bufferSize = 1024 * 1024; // 預設 1MB
            long length = ((EUX)this.libraryStore).JL;
            if (length > 0)
            {
                // The buffer is 1/20 of the length rounded down to 4096 bytes, kept between 1 MB
                // and 2 MB. Example: 40 MB gives 2,097,152 bytes, so 2 MB; 10 MB gives 524,288, so
                // 1 MB; 400 MB is capped at 2 MB. A length of 0 or less keeps the 1 MB default.
                bufferSize = System.Math.Max(bufferSize, System.Math.Min(2 * 1024 * 1024, (int)(length / 20 / 4096) * 4096));
            }
            YMN job = QDN.I(source, target, bufferSize);
            
            
            // The copy job runs through base.NB with weight 1d, and its result is returned.
            return base.NB(job, 1d);
        }

        string relativePath;   
        public string RelativePath
        {
            get { return relativePath; }
            protected set { relativePath = value; }
        }

        public KDN LibraryStore
        {
            get { return libraryStore; }
        }
    }
}
