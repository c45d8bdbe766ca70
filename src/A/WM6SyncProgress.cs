/*
 * Reads data and media storage sizes from the device's lower-level service on request and exposes
 * them as three WEI objects, plus a status and a version counter. Z runs ReadStorageInfo through
 * an ITK package. The read updates the data and media entries in place, so references already
 * handed out through DD and UQ see the new values, while the other entry stays at zero.
 */
using System;

namespace A
{
    internal class WM6SyncProgress : VEI, VGK
    {
        private WM6Device wm6_device;
        private ZGK m_status;
        private int m_version;
        private WM6StorageInfo m_dataStorageInfo = new WM6StorageInfo(0L, 0L, 0L, string.Empty, PXH.Data, XEI.GB);
        private WM6StorageInfo m_mediaStorageInfo = new WM6StorageInfo(0L, 0L, 0L, VZF.I(12683), PXH.Media, XEI.GB);
        private WM6StorageInfo m_otherStorageInfo = new WM6StorageInfo(0L, 0L, 0L, string.Empty, PXH.Other, XEI.Byte);

        public WM6SyncProgress(WM6Device device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(VZF.I(173410));
            }

            this.wm6_device = device;
        }

        public AGK Z(ZALRELIN.Device.SyncCompletedHandler callback, object state)
        {
            m_status = ZGK.Synchronizing;
            ITK handler = new ITK(new USK(ReadStorageInfo), null, callback, state);
            bool result = handler.IB();

            return handler;
        }

        private bool ReadStorageInfo(ITK package, object state)
        {
            TQK values = KDG.I;
            // A null service returns false at once, before m_status or m_version change, so
            // SyncState keeps the Synchronizing value set by Z.
            using (SBF client = wm6_device.WM6LowerLevelProviderService)
            {
                if ((object)client == null)
                {
                    return false;
                }
                values = client.Z(VZF.I(173217));
            }
            // Success is judged by reference against KDG.I, which is also the initial value of
            // values.
            bool result = (object)values != (object)KDG.I;
            if (result)
            {
                // Each missing key yields 0, so an area whose keys are both missing reports 0
                // capacity, 0 free and 0 used.
                long dataAvailable = values.HB(VZF.I(173258), 0L);
                long dataCapacity = values.HB(VZF.I(173299), 0L);
                long mediaCapacity = values.HB(VZF.I(173338), 0L);
                long mediaAvailable = values.HB(VZF.I(173373), 0L);
                m_dataStorageInfo.FB(dataCapacity, dataAvailable);
                m_mediaStorageInfo.FB(mediaCapacity, mediaAvailable);
                m_status = ZGK.Success;
            }
            else
            {
                m_status = ZGK.Failed;
            }
            // The version rises on success and on failure alike, so observers can tell that a new
            // read finished.
            m_version++;

            return result;
        }

        public WEI DD
        {
            get { return m_dataStorageInfo; }
        }

        public WEI UQ
        {
            get { return m_mediaStorageInfo; }
        }

        public WEI VQ
        {
            get { return m_otherStorageInfo; }
        }

        /// <summary>
        ///  获得应用程序同步状态。
        /// </summary>
        public ZGK SyncState { get { return m_status; } }

        /// <summary>
        ///  获得当前对象文件同步进度的版本
        /// </summary>
        public int SyncVersion { get { return m_version; } }

        public AHK CB { get { return AHK.OnlyRemoveSynchronize; } }

        protected virtual void VFB(EventArgs e)
        {
            // The handler is copied to a local before the null check, so an unsubscribe in between
            // cannot turn the call into a null invocation.
            EventHandler handler = WQ;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler WQ;
    }
}
