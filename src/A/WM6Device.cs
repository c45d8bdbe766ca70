/*
 * Wraps a connected device object and hands out its per-feature providers, each created on first
 * property access and cached for the life of the instance. The constructor hooks two device events
 * and creates the media sync object that DB and the cache-update handler both read. The
 * status-change handler drives a cache update in stages: it copies data through the virtual disk,
 * then runs the media sync, then a storage sync, with at most two attempts. Dispose tears down the
 * disk, the service and a subset of the providers, swapping each of those providers for a
 * replacement instance, and it may delete the disk's local directory.
 */
using System;
using System.Drawing;
using System.IO;

namespace A
{
    internal class WM6Device : CBI, FBI, EBI, IDisposable
    {
        private ZXE _device;
        private EYF wm6_sync;
        private SNF wm_backup;
        private DPF wm_cache_update;
        private CYF m_ac_provider;
        private PYF m_storage_usage;
        private DNF m_rc_provider;
        private SLF m_ec_provider;
        private UXF m_kb_provider;
        private VVF m_lb_provider;
        private TRF m_ob_provider;
        private OVF m_mb_provider;
        private JVF m_nb_provider;
        private KKF m_pb_provider;
        private ILF m_qb_provider;
        private LJF m_ib_provider;
        private XSF m_rb_provider;
        private HOF m_tb_provider;
        private XJF m_sb_provider;
        private RYF m_playlist_sync;
        private UYF m_vb_provider;
        private OSF m_wb_provider;
        private DJF m_xb_provider;
        private ASF m_vc_service;
        /// <summary>
        /// Created once with the instance and readonly, so every caller sees the same queue object.
        /// </summary>
        internal readonly HGK SyncQueue = new VUK();

        public WM6Device(ZXE device)
        {
            // Removing each handler before adding it keeps this instance from being subscribed
            // twice with the same method, because delegate removal matches on both target and
            // method.
            _device = device;
            ((CNB)device).QD -= new EventHandler(device_SetStatus);
            ((CNB)device).QD += new EventHandler(device_SetStatus);
            ((CNB)device).TD -= new GWD(device_StatusChanged);
            ((CNB)device).TD += new GWD(device_StatusChanged);
            // wm6_sync is built eagerly, unlike the providers below, since DB and
            // device_StatusChanged read it without a null check.
            wm6_sync = new EYF(this, device.DE);
        }

        ~WM6Device()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // Managed teardown happens only on an explicit Dispose; the finalizer passes false and
            // nothing runs here.
            if (disposing)
            {
                // The disk reference is taken before teardown and reused by the directory cleanup
                // at the end.
                XYE disk = WM_VirtualDisk;
                if ((object)disk != null)
                {
                    disk.Dispose();
                }
                ASF service = m_vc_service;
                if (service != null)
                {
                    service.aoj();
                }
                if (m_ec_provider != null)
                {
                    m_ec_provider.Dispose();
                    // Each disposed provider is replaced with a preset instance rather than null.
                    // Because the lazy getters construct only when the field is null, a later
                    // access returns that instance instead of building a new provider, as long as
                    // the instance is not null.
                    m_ec_provider = SJG.I;
                }
                if (m_kb_provider != null)
                {
                    m_kb_provider.Dispose();
                    m_kb_provider = TJG.I;
                }
                if (m_lb_provider != null)
                {
                    m_lb_provider.Dispose();
                    m_lb_provider = UJG.I;
                }
                if (m_ob_provider != null)
                {
                    m_ob_provider.Dispose();
                    m_ob_provider = VJG.I;
                }
                if (m_mb_provider != null)
                {
                    m_mb_provider.Dispose();
                    m_mb_provider = WJG.I;
                }
                if (m_nb_provider != null)
                {
                    m_nb_provider.Dispose();
                    m_nb_provider = XJG.I;
                }
                if ((object)wm_cache_update != null)
                {
                    wm_cache_update.GB();
                    wm_cache_update = YJG.I;
                }
                if ((object)wm_backup != null)
                {
                    wm_backup.EB();
                    wm_backup = ZJG.I;
                }
                if ((object)disk != null)
                {
                    disk.Dispose();
                }
                // The local directory named by the disk is removed only when the device's JY state
                // equals UUD.None; in every other state it is left in place.
                if ((object)disk != null && ((DNB)_device.DE).JY == UUD.None)
                {
                    DeleteDir(Path.Combine(HVF.I, disk.I));
                }
            }
        }

        /// <summary>
        /// Deletes recursively. A null or empty path is ignored, and any exception is logged
        /// through VPK.Z rather than thrown, so Dispose does not fail on it.
        /// </summary>
        private void DeleteDir(string dir)
        {
            if (string.IsNullOrEmpty(dir))
                return;

            try
            {
                DirectoryInfo info = new DirectoryInfo(dir);
                if (info.Exists)
                {
                    info.Delete(true);
                }
            }
            catch (Exception exp)
            {
                VPK.Z(VZF.I(173085), exp);
            }
        }

        public void device_StatusChanged(object sender, HWD e)
        {
            // Only BWD.UpdateCache events get past this check.
            if (e.I != BWD.UpdateCache)
            {
                return;
            }
            KGK progress = e.I;
            XYE disk = WM_VirtualDisk;
            // Nothing is attempted when the progress object's RB flag is already set, and the loop
            // below rechecks that flag before each try.
            if (((AGK)progress).RB)
            {
                return;
            }
            if (disk.Z)
            {
                // At most two attempts are made. A successful copy whose media sync does not
                // report true, and a failed copy, both fall through to times++ and retry while RB
                // stays false.
                int times = 0;
                while (times < 2 && !((AGK)progress).RB)
                {
                    progress.XE(VZF.I(173128), NHK.Info);

                    // FB yields the copy result, and GB runs right after it whatever that result
                    // is.
                    PCF copyStatus = disk.FB();
                    disk.GB();
                    if (copyStatus == PCF.Success)
                    {
                        // The progress weights are 0.1 after the copy, 0.5 for the media sync run
                        // through UE and 0.3 for the storage sync run through VE.
                        progress.IC(20, 0.1);
                        progress.XE(VZF.I(173153), NHK.Progress);
                        if (progress.UE(wm6_sync.NHB((ZALRELIN.Device.SyncCompletedHandler)null, WZF.I), VZF.I(173153), NHK.Progress, 0.5))
                        {
                            // CC is cast to VGK here, so the object CC returns must implement VGK
                            // or this line throws InvalidCastException.
                            AGK storageSync = ((VGK)CC).Z((ZALRELIN.Device.SyncCompletedHandler)null, WZF.I);
                            progress.VE(storageSync, 1000, VZF.I(173153), NHK.Progress, string.Empty, 0.3);
                            progress.XE(VZF.I(173170), NHK.Done);
                            // Completed is set and the loop is left after the first fully
                            // successful pass.
                            e.I = YVD.Completed;
                            break;
                        }
                    }
                    else
                    {
                        // On a failed copy, AB is called on the disk before the status code is
                        // examined.
                        disk.AB();
                        // The listed codes map to TrustFailed or Failed; any other failure code
                        // leaves e.I as it was and only counts as a try.
                        switch ((int)copyStatus)
                        {
                            case unchecked((int)0xE800001A):
                            case unchecked((int)0xE8000081):
                            case unchecked((int)0xE8008016):
                                e.I = YVD.TrustFailed;
                                break;
                            case unchecked((int)0xE8000025):
                            case unchecked((int)0xE800005C):
                            case unchecked((int)0xE8000068):
                            case unchecked((int)0xE8000095):
                                e.I = YVD.Failed;
                                break;
                            default:
                                break;
                        }
                    }
                    times++;
                }
            }
        }

        private void device_SetStatus(object sender, EventArgs e)
        {
        }

        internal XYE WM_VirtualDisk
        {
            get
            {
                return _device.EE;
            }
        }

        /// <summary>
        /// True only when a disk exists and its Z flag is set; WM6LowerLevelProviderService depends
        /// on this check.
        /// </summary>
        internal bool IsTryingConnect
        {
            get
            {
                return ((object)WM_VirtualDisk != null) && WM_VirtualDisk.Z;
            }
        }

        /// <summary>
        /// Returns the disk's service only while IsTryingConnect holds and null otherwise, so
        /// callers must check for null.
        /// </summary>
        internal SBF WM6LowerLevelProviderService
        {
            get
            {
                if (IsTryingConnect)
                {
                    return WM_VirtualDisk.I;
                }
                return null;
            }
        }

        public QVD FC
        {
            get
            {
                return _device;
            }
        }

        public EWH ZB
        {
            get
            {
                return null;
            }
        }

        public Bitmap Z()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Built once from whatever WM6LowerLevelProviderService returns at first access, which is
        /// null if the device was not connected then; a later connection does not rebuild it.
        /// </summary>
        public ASF VC
        {
            get
            {
                if (m_vc_service == null)
                {
                    m_vc_service = new ASF(WM6LowerLevelProviderService);
                }
                return m_vc_service;
            }
        }

        public bool I { get { return true; } }

        public EYF SC
        {
            get
            {
                return wm6_sync;
            }
        }

        /// <summary>
        /// The explicit CBI.SC and the public SC return the same wm6_sync object, typed as OWH and
        /// EYF respectively.
        /// </summary>
        OWH CBI.SC
        {
            get
            {
                return wm6_sync;
            }
        }

        /// <summary>
        /// Starts from Identity and ORs in one flag per capability of wm6_sync. For example, with
        /// IFB true, FX and JFB false, VEB not equal to FYF.Z and MFB false, the result is Identity
        /// | OnTheGoPlaylist.
        /// </summary>
        public IBI DB
        {
            get
            {
                IBI i = IBI.Identity;
                if (wm6_sync.IFB)
                {
                    i |= IBI.OnTheGoPlaylist;
                }
                // This uses the non-short-circuit |, so both FX and JFB are read every time.
                if (wm6_sync.FX | wm6_sync.JFB)
                {
                    i |= IBI.Rating;
                }
                if (wm6_sync.VEB == FYF.Z || wm6_sync.MFB)
                {
                    i |= IBI.Playlist;
                }
                return i;
            }
        }

        public TDI GB
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        PEI CBI.AC { get { return AC; } }

        /// <summary>
        /// Each lazy accessor from here on constructs its provider with this device on first read
        /// and returns the cached instance afterwards.
        /// </summary>
        public CYF AC
        {
            get
            {
                if (m_ac_provider == null)
                {
                    m_ac_provider = new CYF(this);
                }
                return m_ac_provider;
            }
        }

        /// <summary>
        /// Returns the storage-usage object typed as VEI; device_StatusChanged also needs it to be
        /// a VGK.
        /// </summary>
        public VEI CC
        {
            get
            {
                if (m_storage_usage == null)
                {
                    m_storage_usage = new PYF(this);
                }
                return m_storage_usage;
            }
        }

        public DNF RC
        {
            get
            {
                if (m_rc_provider == null)
                {
                    m_rc_provider = new DNF(this);
                }
                return m_rc_provider;
            }
        }

        RAI CBI.RC { get { return RC; } }

        public SLF EC
        {
            get
            {
                if (m_ec_provider == null)
                {
                    m_ec_provider = new SLF(this);
                }
                return m_ec_provider;
            }
        }

        FZH CBI.EC { get { return EC; } }

        public UXF KB
        {
            get
            {
                if (m_kb_provider == null)
                {
                    m_kb_provider = new UXF(this);
                }
                return m_kb_provider;
            }
        }

        WDI CBI.KB { get { return KB; } }

        public VVF LB
        {
            get
            {
                if (m_lb_provider == null)
                {
                    m_lb_provider = new VVF(this);
                }
                return m_lb_provider;
            }
        }

        LDI CBI.LB { get { return LB; } }

        public UXH OB
        {
            get
            {
                if (m_ob_provider == null)
                {
                    m_ob_provider = new TRF(this);
                }
                return m_ob_provider;
            }
        }

        public FDI MB
        {
            get
            {
                if (m_mb_provider == null)
                {
                    m_mb_provider = new OVF(this);
                }
                return m_mb_provider;
            }
        }

        public ADI NB
        {
            get
            {
                if (m_nb_provider == null)
                {
                    m_nb_provider = new JVF(this);
                }
                return m_nb_provider;
            }
        }

        public FYH IB
        {
            get
            {
                if (m_ib_provider == null)
                {
                    m_ib_provider = new LJF(this);
                }
                return m_ib_provider;
            }
        }

        public XYH QB
        {
            get
            {
                if (m_qb_provider == null)
                {
                    m_qb_provider = new ILF(this);
                }
                return m_qb_provider;
            }
        }

        public MYH PB
        {
            get
            {
                if (m_pb_provider == null)
                {
                    m_pb_provider = new KKF(this);
                }
                return m_pb_provider;
            }
        }

        public WCI RB
        {
            get
            {
                if (m_rb_provider == null)
                {
                    m_rb_provider = new XSF(this);
                }
                return m_rb_provider;
            }
        }

        public XBI TB
        {
            get
            {
                if (m_tb_provider == null)
                {
                    m_tb_provider = new HOF(this);
                }
                return m_tb_provider;
            }
        }

        public YVH SB
        {
            get
            {
                if (m_sb_provider == null)
                {
                    m_sb_provider = new XJF(this);
                }
                return m_sb_provider;
            }
        }

        public YEI UB
        {
            get
            {
                if (m_playlist_sync == null)
                {
                    m_playlist_sync = new RYF(this);
                }
                return m_playlist_sync;
            }
        }

        public CFI VB
        {
            get
            {
                if (m_vb_provider == null)
                {
                    m_vb_provider = new UYF(this);
                }
                return m_vb_provider;
            }
        }

        public QCI WB
        {
            get
            {
                if (m_wb_provider == null)
                {
                    m_wb_provider = new OSF(this);
                }
                return m_wb_provider;
            }
        }

        public SVH XB
        {
            get
            {
                if ((object)m_xb_provider == null)
                {
                    m_xb_provider = new DJF(this);
                }
                return m_xb_provider;
            }
        }

        HBI FBI.TC { get { return TC; } }

        GBI EBI.YB { get { return YB; } }

        public SNF TC
        {
            get
            {
                if ((object)wm_backup == null)
                {
                    wm_backup = new SNF(this);
                }
                return wm_backup;
            }
        }

        /// <summary>
        /// Reads the flag without creating wm_backup, so the result stays false until TC has been
        /// accessed at least once.
        /// </summary>
        internal bool IsAllowLowFormatCopy
        {
            get
            {
                bool result = false;
                if ((object)wm_backup != null)
                {
                    result = wm_backup.I;
                }
                return result;
            }
        }

        /// <summary>
        /// Follows the same pattern for the cache-update object: the result is false until YB has
        /// created it.
        /// </summary>
        internal bool IsAllowCacheUpdate
        {
            get
            {
                bool result = false;
                if ((object)wm_cache_update != null)
                {
                    result = wm_cache_update.Z;
                }
                return result;
            }
        }

        /// <summary>
        /// After Dispose the field holds YJG.I, so this returns that instance rather than a new DPF
        /// unless that instance is null.
        /// </summary>
        public DPF YB
        {
            get
            {
                if ((object)wm_cache_update == null)
                {
                    wm_cache_update = new DPF(this);
                }
                return wm_cache_update;
            }
        }
    }
}
