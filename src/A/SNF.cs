using System;
using System.Collections.Generic;
using System.ComponentModel;
using Protocols = ZALRELIN.Device.IOS.Protocols;

namespace A
{
    /// <summary>
    /// A class for caching attributes of file objects.
    /// </summary>
    internal class SNF : WRB, HBI
    {
        #region Fields
        private A.NYF _manager;
        private A.UNF _connection;
        private Dictionary<Type, A.RNF> _cachers = new Dictionary<Type, A.RNF>();
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SNF"/> class.
        /// </summary>
        /// <param name="manager">The sync manager.</param>
        public SNF(A.NYF manager)
        {
            this._manager = manager;
        }
        #endregion


        #region Public methods
        /// <summary>
        /// Registers the specified cacher.
        /// </summary>
        /// <param name="cacher">The cacher.</param>
        public void Register(A.RNF cacher)
        {
            // Registration happens under the base lock so that two threads cannot both add the
            // same cacher type at once.
            lock (base.I)
            {
                // The cacher is prepared before it is stored, so an exception from it leaves the
                // cacher unregistered.
                cacher.XF();
                // Dictionary.Add throws if a cacher of the same runtime type is already
                // registered; RegisterSingle is the form that tolerates duplicates.
                this._cachers.Add(cacher.GetType(), cacher);
            }
        }

        /// <summary>
        /// Registers the specified cacher if no existing cacher of the same type has been registered.
        /// </summary>
        /// <param name="cacher">The cacher.</param>
        /// <returns>The existing registration if one exists; otherwise the new cacher.</returns>
        public A.RNF RegisterSingle(A.RNF cacher)
        {
            A.RNF ret = cacher;
            lock (base.I)
            {
                Type type = cacher.GetType();
                // TryGetValue overwrites ret with the stored cacher when one exists, so the
                // argument passed in is discarded and never prepared.
                if (!this._cachers.TryGetValue(type, out ret))
                {
                    cacher.XF();
                    // This is reached only when the type is absent, so the indexer never replaces
                    // an existing registration.
                    this._cachers[type] = cacher;
                    ret = cacher;
                }
            }
            return ret;
        }
        #endregion

        #region Other stuff
        /// <summary>
        /// Gets a dictionary of all file attributes indexed by relative path.
        /// </summary>
        /// <value>The file attributes dictionary.</value>
        public Dictionary<string, A.XNF> FileAttributesByPath
        {
            get
            {
                if (this._connection != null)
                {
                    // Returns the live dictionary owned by the connection, not a copy, so callers
                    // see later additions and any change they make alters the cache itself.
                    return this._connection.DictionaryByPath;
                }
                else
                {
                    // With no connection attached a fresh empty dictionary is returned on every
                    // call, so anything written into it is lost.
                    return new Dictionary<string, A.XNF>();
                }
            }
        }
        #endregion


    }
    #region Other classes
    /// <summary>
    /// A synchronization action for one kind of media.
    /// </summary>
    internal class TNF : ITK
    {
        #region Fields
        private A.NYF _manager;
        private Protocols::AMDeviceResKey _mediaKey;
        private string _mediaPath;
        private IList<string> _iPodPath;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TNF"/> class.
        /// </summary>
        /// <param name="manager">The sync manager.</param>
        /// <param name="key">The media kind key.</param>
        /// <param name="path">The app path.</param>
        /// <param name="complete">The completion handler.</param>
        /// <param name="state">User state</param>
        public TNF(A.NYF manager, Protocols::AMDeviceResKey key, string path, ZALRELIN.Device.SyncCompletedHandler complete, object state) : base(complete, state)
        {
            this._manager = manager;
            this._mediaKey = key;
            this._mediaPath = path;
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the synchronization has completed.
        /// </summary>
        public event ZALRELIN.Device.SyncCompletedHandler Completed;
        #endregion

        #region Public properties
        /// <summary>
        /// Gets the target media paths.
        /// </summary>
        /// <value>The iPod path.</value>
        public IList<string> IPodPath
        {
            get
            {
                return this._iPodPath;
            }
        }
        #endregion

        #region Private methods
        private string PathForKey(ref Protocols::AMDeviceResKey key, out string[] types, out int count)
        {
            types = null;
            count = 0;
            // Videos are treated as the general media folder key and fall through to the shared
            // case below; because key is passed by ref, the caller also sees the new key.
            if (key == Protocols::AMDeviceResKey.Videos)
            {
                key = Protocols::AMDeviceResKey.F_MediaDir;
            }
            switch (key)
            {
                case Protocols::AMDeviceResKey.Movies:
                    // Movies set a count of 7 and use the shared type table, while the single-type
                    // case sets 5 and the six-type case leaves count at 0.
                    count = 7;
                    types = EBF.I;
                    // Devices with a major version of 7 or higher keep the Movies key and get
                    // their own folder; older ones are switched to the media folder key and given
                    // the shared folder.
                    if (this._manager.VC.I.I.Major >= 7)
                    {
                        return VZF.I(20319);
                    }
                    key = Protocols::AMDeviceResKey.F_MediaDir;
                    return VZF.I(5221);
                case Protocols::AMDeviceResKey.MediaType:
                    types = new string[1];
                    types[0] = VZF.I(6450);
                    count = 5;
                    return VZF.I(5221);
                case Protocols::AMDeviceResKey.Music:
                case Protocols::AMDeviceResKey.Books:
                case Protocols::AMDeviceResKey.F_MediaDir:
                    types = new string[6];
                    types[0] = VZF.I(22043);
                    types[1] = VZF.I(20319);
                    types[2] = VZF.I(20383);
                    types[3] = VZF.I(6450);
                    types[4] = VZF.I(5248);
                    types[5] = VZF.I(20963);
                    return VZF.I(5221);
                default:
                    break;
            }
            // Keys not listed yield an empty path with a null type list and a zero count, so
            // callers must check for the empty string.
            return string.Empty;
        }

        private void OnCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            // The delegate is copied to a local before the null check so that a handler removed on
            // another thread between the check and the call does not cause a null reference.
            ZALRELIN.Device.SyncCompletedHandler handler = this.Completed;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion
    }
    /// <summary>
    /// Provides information about a cached file attributes synchronization action.
    /// </summary>
    internal partial class UNF : VZE
    {
        #region Fields
        private EJL _mediaConnection;
        private List<A.RNF> _cachers = new List<A.RNF>();
        protected Dictionary<string, A.XNF> _attributes = new Dictionary<string, A.XNF>();
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="UNF"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="sourceConnection">The source connection.</param>
        /// <param name="mediaConnection">The media connection.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="complete">The completion handler.</param>
        /// <param name="state">User state</param>
        public UNF(XYE owner, EJL sourceConnection, EJL mediaConnection, SZE settings, ZALRELIN.Device.SyncCompletedHandler complete, object state) : base(owner, sourceConnection, settings, complete, state)
        {
            this._mediaConnection = mediaConnection;
        }
        #endregion

        #region Overrides
        protected override void FC()
        {
            // The base step runs first, then each cacher is notified in registration order; the
            // same base-then-cachers order is kept in the item, progress and completion overrides.
            base.FC();
            foreach (A.RNF cacher in this._cachers)
            {
                cacher.VF(this);
            }
        }

        protected override void IC(MHK item)
        {
            base.IC(item);
            foreach (A.RNF cacher in this._cachers)
            {
                cacher.VF(item);
            }
        }

        protected override void JC(ProgressChangedEventArgs args)
        {
            base.JC(args);
            foreach (A.RNF cacher in this._cachers)
            {
                ((KTK)cacher).VF(args);
            }
        }

        protected override bool I(object state)
        {
            // The local step runs before the base state handling, and the base result is what is
            // returned.
            VF();
            return base.I(state);
        }

        protected override void XB(XZE item)
        {
            // Unchanged items are not passed to the base; their value is filled from the media
            // connection.
            if (item.EB == BAF.Unchanged)
            {
                item.EB = this._mediaConnection.IF(item.GB);
            }
            else
            {
                base.XB(item);
            }
        }

        protected override void VB(XZE item)
        {
            if (!item.EB)
            {
                // Items marked for deletion are not offered to any cacher.
                if (item.EB != BAF.Delete)
                {
                    foreach (A.RNF cacher in this._cachers)
                    {
                        cacher.VB(item);
                        if (item.EB)
                        {
                            cacher.VF = item.EB;
                            break;
                        }
                    }
                }
            }
        }

        protected override bool WB(string path, string format, string md5, NJL attributes)
        {
            bool handled = false;
            // Cachers are asked in order and the first one that handles the attributes wins; with
            // no cachers the result is false.
            foreach (A.RNF cacher in this._cachers)
            {
                handled = cacher.WB(path, format, md5, attributes);
                if (handled)
                {
                    break;
                }
            }
            return handled;
        }

        protected override void ZB(XZE item)
        {
            base.ZB(item);
            if (item.EB != BAF.Delete)
            {
                foreach (A.RNF cacher in this._cachers)
                {
                    // A cacher only processes the item if its recorded value matches the item, and
                    // its recorded value is reset afterwards whether or not it matched, so no
                    // claim carries over to the next item.
                    if (ZZF.I(cacher.VF, item.EB))
                    {
                        cacher.ZB(item);
                    }
                    cacher.VF = ECG.I;
                }
                // The entry is added or replaced under its key, so a path seen twice keeps only
                // its latest attributes; deleted items are never stored.
                this._attributes[item.EB] = new A.XNF(item.EB, item.FB, item.GB, item.EB);
            }
        }

        protected override void HB(ZALRELIN.Device.SyncCompletedEventArgs args)
        {
            base.HB(args);
            foreach (A.RNF cacher in this._cachers)
            {
                ((KTK)cacher).ZE(args);
            }
        }

        protected override long EC(EJL connection)
        {
            // This fixed limit does not depend on the connection passed in; 274877906944 is 256 ×
            // 1024³, or 256 GiB.
            return 274877906944L;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets the media connection.
        /// </summary>
        /// <value>The media connection.</value>
        public EJL MediaConnection
        {
            get
            {
                return this._mediaConnection;
            }
        }

        /// <summary>
        /// Gets the registered cachers.
        /// </summary>
        /// <value>The cachers.</value>
        public List<A.RNF> Cachers
        {
            get
            {
                // The live list is exposed; cachers added here take part in every later
                // notification loop.
                return this._cachers;
            }
        }

        /// <summary>
        /// Gets the file attributes indexed by path.
        /// </summary>
        /// <value>The file attributes dictionary.</value>
        public Dictionary<string, A.XNF> DictionaryByPath
        {
            get
            {
                return this._attributes;
            }
        }
        #endregion
    }
    /// <summary>
    /// Provides information about a cached file attributes synchronization action.
    /// </summary>
    internal class WNF : EventArgs
    {
        #region Fields
        private IDictionary<string, A.XNF> _attributes;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="WNF"/> class.
        /// </summary>
        /// <param name="attributes">The attributes dictionary.</param>
        public WNF(IDictionary<string, A.XNF> attributes)
        {
            // The dictionary is kept by reference, so later changes to it are visible through
            // Attributes.
            this._attributes = attributes;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets the attributes dictionary.
        /// </summary>
        /// <value>The attributes.</value>
        public IDictionary<string, A.XNF> Attributes
        {
            get
            {
                return this._attributes;
            }
        }
        #endregion

    }
    /// <summary>
    /// Class for storing file attributes
    /// </summary>
    internal class XNF
    {
        #region Fields
        private string _path;
        private string _format;
        private string _md5;
        private HJL _fileAttributes;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="XNF"/> class.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="format">The format.</param>
        /// <param name="md5">The md5.</param>
        /// <param name="fileAttributes">The file attributes.</param>
        public XNF(string path, string format, string md5, HJL fileAttributes)
        {
            this._path = path;
            this._format = format;
            this._md5 = md5;
            this._fileAttributes = fileAttributes;
        }
        #endregion



        #region Public properties
        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path
        {
            get
            {
                return this._path;
            }
        }

        /// <summary>
        /// Gets the format.
        /// </summary>
        /// <value>The format.</value>
        public string Format
        {
            get
            {
                return this._format;
            }
        }

        /// <summary>
        /// Gets the MD5 hash.
        /// </summary>
        /// <value>The MD5.</value>
        public string MD5
        {
            get
            {
                return this._md5;
            }
        }

        /// <summary>
        /// Gets the file attributes.
        /// </summary>
        /// <value>The file attributes.</value>
        public HJL FileAttributes
        {
            get
            {
                return this._fileAttributes;
            }
        }
        #endregion
    }
    #endregion
}
