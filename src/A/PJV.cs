namespace A
{
    using System;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Owns source in both constructors: Dispose and the finalizer both dispose the stream,
    /// including one the caller passed in.
    /// </summary>
    public class PJV : IDisposable
    {
        private const string InfoPlistFileName = "Info.plist";
        private const string ArtworkFileName = "iTunesArtwork";
        private Stream source;
        private long length;
        /// <summary>
        /// info starts as the LYV.I sentinel and changes only when Z finds its entry; artwork stays
        /// null until Z runs.
        /// </summary>
        private FRX info = LYV.I;
        private byte[] artwork;

        /// <summary>
        /// Throws ArgumentNullException both for an empty path and for a path that does not exist.
        /// The file is opened read-only with shared read access, and its length is taken at once.
        /// </summary>
        public PJV(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw new ArgumentNullException(DAV.I(151633));
            }
            this.source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            this.length = this.source.Length;
        }

        /// <summary>
        /// Rejects null or unreadable streams. Because Length is read right away, a stream that
        /// cannot seek throws NotSupportedException here.
        /// </summary>
        public PJV(Stream stream)
        {
            if ((stream == null) || !stream.CanRead)
            {
                throw new ArgumentNullException(DAV.I(151650));
            }
            this.source = stream;
            this.length = this.source.Length;
        }

        ~PJV()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Behaves the same on both paths, so the finalizer also disposes source.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.source != null)
            {
                this.source.Dispose();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Makes two passes over the archive, one per entry name. Returns true only when info no
        /// longer refers to the LYV.I sentinel, so a missing first entry gives false even if
        /// artwork was read.
        /// </summary>
        public bool Z()
        {
            using (EWM archive = new EWM(this.source))
            {
                using (Stream stream = this.OpenEntry(archive, DAV.I(472)))
                {
                    if (stream != null)
                    {
                        this.info = FRX.I(stream);
                    }
                }
                using (Stream stream = this.OpenEntry(archive, DAV.I(493)))
                {
                    using (MemoryStream stream2 = new MemoryStream())
                    {
                        QDN.I(stream, (Stream)stream2);
                        // When the buffer is exactly full, GetBuffer returns it without copying.
                        // Otherwise ToArray trims it; for example, 3000 bytes in a 4096-byte
                        // buffer become a 3000-byte copy.
                        if (stream2.Capacity == stream2.Length)
                        {
                            this.artwork = stream2.GetBuffer();
                        }
                        else
                        {
                            this.artwork = stream2.ToArray();
                        }
                    }
                }
            }
            return !ReferenceEquals(this.info, LYV.I);
        }

        /// <summary>
        /// Compares only the file-name part of each entry path through YTV.I, so "a/b/name" matches
        /// "name". The first match is opened through archive.DL; null means no entry matched.
        /// </summary>
        private Stream OpenEntry(EWM archive, string name)
        {
            foreach (object item in archive)
            {
                YLM entry = (YLM)item;
                string fileName = Path.GetFileName(entry.I);
                if (YTV.I(fileName, name))
                {
                    return archive.DL(entry);
                }
            }
            return null;
        }

        /// <summary>
        /// Identifier, DL and LL each look up one key in info through FRX.I; before Z finds its
        /// entry they query the LYV.I sentinel.
        /// </summary>
        public string Identifier
        {
            get
            {
                return FRX.I(this.info, DAV.I(271));
            }
        }

        public string DL
        {
            get
            {
                return FRX.I(this.info, DAV.I(308));
            }
        }

        public byte[] Artwork
        {
            get
            {
                return this.artwork;
            }
        }

        public string LL
        {
            get
            {
                return FRX.I(this.info, DAV.I(400));
            }
        }

        /// <summary>
        /// Always returns 0, whatever the source length.
        /// </summary>
        public long Size
        {
            get
            {
                return 0L;
            }
        }


    }

    /// <summary>
    /// Storage figures for one OJV. Synchronize refreshes primaryQuota and secondaryQuota, while
    /// defaultQuota keeps its starting zeros.
    /// </summary>
    internal class SJV : MTP, HIN
    {
        private OJV device;
        /// <summary>
        /// All three quotas start with zero counts and differ only in label, QNP kind and ATP type.
        /// </summary>
        private XJV primaryQuota = new XJV(0L, 0L, 0L, string.Empty, QNP.Cloud, ATP.Remote);
        private EIN syncState;
        private int version;
        private XJV secondaryQuota = new XJV(0L, 0L, 0L, DAV.I(7474), QNP.Backup, ATP.Remote);
        private EventHandler changedHandler;
        private XJV defaultQuota = new XJV(0L, 0L, 0L, string.Empty, QNP.Device, ATP.Local);

        /// <summary>
        /// A null device throws ArgumentNullException, so every later Session read has an owner.
        /// </summary>
        public SJV(OJV device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(DAV.I(151856));
            }
            this.device = device;
        }

        /// <summary>
        /// Sets Syncing before the YMN job is built and started with PL, then returns the job
        /// whatever PL reported.
        /// </summary>
        public XJN I(ZALRELIN.Device.SyncCompletedHandler handler, object userState)
        {
            this.syncState = EIN.Syncing;
            YMN ymn = new YMN(new OMN(this.Synchronize), null, handler, userState);
            bool sync = ymn.PL();
            return ymn;
        }

        private bool Synchronize(YMN operation, object userState)
        {
            bool flag;
            FRX values = LYV.I;
            // The session is disposed right after the read; without a session the sync fails,
            // setting the state to Failed without changing the version.
            using (POL pol = this.device.Session)
            {
                if (pol != null)
                {
                    values = pol.Z(DAV.I(151663));
                }
                else
                {
                    this.syncState = EIN.Failed;
                    flag = false;
                    return flag;
                }
            }
            // The read counts as successful only when the session returned an object other than
            // the LYV.I sentinel.
            bool flag2 = !ReferenceEquals(values, LYV.I);

            if (flag2)
            {
                // Each key falls back to 0 when absent. The primary quota takes the second value
                // as total and the first as used: num 30 and num2 100 give total 100, used 30,
                // free 70. The secondary quota takes num3 as total and num4 as used.
                long num = values.PL(DAV.I(151704), 0L);
                long num2 = values.PL(DAV.I(151745), 0L);
                long num3 = values.PL(DAV.I(151784), 0L);
                long num4 = values.PL(DAV.I(151819), 0L);
                this.primaryQuota.VL(num2, num);
                this.secondaryQuota.VL(num3, num4);
                this.syncState = EIN.Synced;
            }
            else
            {
                this.syncState = EIN.Failed;
            }
            // The version rises after every read that had a session, whether it ended Synced or
            // Failed, so callers comparing SyncVersion see each finished pass.
            this.version++;
            return flag2;
        }
        public JTP NQ
        {
            get
            {
                return this.primaryQuota;
            }
        }
        public JTP QA
        {
            get
            {
                return this.secondaryQuota;
            }
        }
        public JTP BA
        {
            get
            {
                return this.defaultQuota;
            }
        }

        public EIN SyncState
        {
            get
            {
                return this.syncState;
            }
        }

        public int SyncVersion
        {
            get
            {
                return this.version;
            }
        }
        /// <summary>
        /// Always KIN.Remote.
        /// </summary>
        public KIN DL
        {
            get
            {
                return KIN.Remote;
            }
        }
        protected virtual void OnChanged(EventArgs e)
        {
            EventHandler handler = this.changedHandler;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Uses the same lock-free Combine and Remove loop as the OJV events.
        /// </summary>
        public event EventHandler VA
        {
            add
            {
                EventHandler current = this.changedHandler;
                EventHandler handler2;
                do
                {
                    handler2 = current;
                    EventHandler handler3 = (EventHandler) Delegate.Combine(handler2, value);
                    current = Interlocked.CompareExchange<EventHandler>(ref this.changedHandler, handler3, handler2);
                }
                while (current != handler2);
            }
            remove
            {
                EventHandler current = this.changedHandler;
                EventHandler handler2;
                do
                {
                    handler2 = current;
                    EventHandler handler3 = (EventHandler) Delegate.Remove(handler2, value);
                    current = Interlocked.CompareExchange<EventHandler>(ref this.changedHandler, handler3, handler2);
                }
                while (current != handler2);
            }
        }
    }


    /// <summary>
    /// A mutable quota record; after construction only VL changes its counts.
    /// </summary>
    internal class XJV : JTP
    {

        private long total;
        private long used;
        private long free;
        private string label;
        private QNP kind;
        private ATP type;

        public XJV(long total, long used, long free, string label, QNP kind, ATP type)
        {
            this.total = total;
            this.used = used;
            this.free = free;
            this.label = label;
            this.kind = kind;
            this.type = type;
        }

        /// <summary>
        /// free is derived as total minus used and goes negative when used exceeds total; for
        /// example, VL(100, 130) leaves free at -30.
        /// </summary>
        public void VL(long total, long used)
        {
            this.total = total;
            this.used = used;
            this.free = total - used;
        }

        public long I
        {
            get
            {
                return this.total;
            }
        }

        public long Z
        {
            get
            {
                return this.used;
            }
        }

        public long DL
        {
            get
            {
                return this.free;
            }
        }

        public QNP LL
        {
            get
            {
                return this.kind;
            }
        }

        public string WL
        {
            get
            {
                return this.label;
            }
        }

        public ATP QL
        {
            get
            {
                return this.type;
            }
        }
        /// <summary>
        /// Always true.
        /// </summary>
        public bool BL
        {
            get
            {
                return true;
            }
        }
    }


}
