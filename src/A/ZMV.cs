/*
 * Models one attachment of an HMV, backed by a record QT viewed as TTP. Its file path is resolved
 * lazily: GetFilePath(true) makes up a file name if none is set, asks ANV.I for the path and also
 * stores the relative path and two extra values it returns. Reads such as FilePath pass false and
 * never create anything. Sync work is a single RNV passed to the owner's root, and file transfers
 * go through YTP with the resolved path.
 */
using System;
using System.IO;
using System.Drawing;

namespace A
{
    internal class ZMV : XKQ<SLV>, WTP, FSV, QRN, CXP, FXP, IKQ, WRN, RJP, XJP
    {
        /// <summary>
        /// Used to pass sync tasks on, to build the file path and to find this attachment's
        /// position in its list.
        /// </summary>
        private HMV owner;

        public ZMV(HMV owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Runs the owner-only constructor first, then stores text, name, extension and media type
        /// through QT.BL.
        /// </summary>
        public ZMV(HMV owner, string text, string fileName, string extension, ZALRELIN.Device.MediaType mediaType)
            : this(owner)
        {
            QT.BL(text, fileName, extension, mediaType);
        }

        /// <summary>
        /// Stores only the text through the one-argument QT.BL.
        /// </summary>
        public ZMV(HMV owner, string text)
            : this(owner)
        {
            QT.BL(text);
        }

        /// <summary>
        /// Copies seven fields only when source is a WTP, and does nothing otherwise. The id, path
        /// and MIME type are not copied, and the source must also implement CXP and FXP for the
        /// casts to succeed.
        /// </summary>
        public void CQ(object source)
        {
            WTP other = source as WTP;
            if (other != null)
            {
                ((TTP)QT).fileName = ((CXP)other).AL;
                ((TTP)QT).mediaType = ((FXP)other).LW;
                ((TTP)QT).text = ((FXP)other).DW;
                ((TTP)QT).extension = ((CXP)other).HL;
                ((TTP)QT).fileSize = ((FXP)other).WW;
                ((TTP)QT).createTime = ((FXP)other).QW;
                ((TTP)QT).modifiedTime = ((FXP)other).BW;
            }
        }

        /// <summary>
        /// The task goes to the root reached through the owner entry and that entry's owner.
        /// </summary>
        public XJN LL(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state)
        {
            YMN task = BuildSyncTask(itemCompleted, state);
            owner.JU.JU.AU(task);
            return task;
        }

        /// <summary>
        /// A single RNV with no QAN wrapper, so the entry's composite adds it as a leaf.
        /// </summary>
        internal YMN BuildSyncTask(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state)
        {
            return new RNV(this, itemCompleted, state);
        }

        /// <summary>
        /// Uses FilePath, which does not create a path, so an unresolved attachment passes an empty
        /// or null path to YTP.
        /// </summary>
        public Stream YL(AKN access, FileOptions options)
        {
            return new YTP(FilePath).I(access, options);
        }

        /// <summary>
        /// GetFilePath(true) makes sure a path exists before the transfer starts; KL below does the
        /// same.
        /// </summary>
        public XJN EL(GDN target, ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            return new YTP(GetFilePath(true)).I(target, completed, state);
        }

        public XJN KL(KDN target, ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            return new YTP(GetFilePath(true)).I(target, completed, state);
        }

        /// <summary>
        /// Uses QT.DL, which is filled as an out value of ANV.I when the path is created.
        /// </summary>
        public XJN FL(GDN target, Size size, ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            return new YTP(QT.DL).I(target, size, completed, state);
        }

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public XJN UL(KDN target, ZALRELIN.Device.SyncCompletedHandler completed, object state)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A stored path in QT.Z is returned at once. With create false, an empty one comes back
        /// unchanged. With create true, a missing file name is generated, then ANV.I builds the
        /// path and QT.Z stores it, so later calls return early.
        /// </summary>
        private string GetFilePath(bool create)
        {
            string strPath = QT.Z;
            if (string.IsNullOrEmpty(strPath))
            {
                if (create)
                {
                    string fileName = ((TTP)QT).fileName;
                    if (string.IsNullOrEmpty(fileName))
                    {
                        // An upper-case GUID string is kept in fileName, so a later call reuses
                        // the same name.
                        fileName = Guid.NewGuid().ToString().ToUpper();
                        ((TTP)QT).fileName = fileName;
                    }
                    string relativePath;
                    // The overload without this attachment is used when the owner's LJ is 2 or the
                    // Major version is at least 6. Major 5 with LJ 3, for example, takes the other
                    // overload.
                    if (owner.LJ == (LTP)2 || owner.JU.JU.JU.ZW.I.I.Major >= 6)
                    {
                        // QT.LL and QT.DL are filled as out values; they back AU and TU and the
                        // path FL uses.
                        strPath = ANV.I(owner.JU.JU.JU.ZW, owner, fileName, out relativePath, out QT.LL, out QT.DL);
                    }
                    else
                    {
                        strPath = ANV.I(owner.JU.JU.JU.ZW, owner, this, fileName, out relativePath, out QT.LL, out QT.DL);
                    }
                    ((TTP)QT).path = relativePath;
                    QT.Z = strPath;
                }
            }
            return strPath;
        }

        public HMV JU
        {
            get
            {
                return owner;
            }
        }

        /// <summary>
        /// Position found through IndexOf in the owner's attachment list.
        /// </summary>
        public int Index
        {
            get
            {
                return owner.XG.IndexOf((WTP)this);
            }
        }

        /// <summary>
        /// Returns 0 when there is no path, when the file does not exist or when FileInfo throws.
        /// It never creates a path.
        /// </summary>
        public long FileLength
        {
            get
            {
                try
                {
                    if (!string.IsNullOrEmpty(FilePath))
                    {
                        FileInfo info = new FileInfo(FilePath);
                        if (info.Exists)
                        {
                            return info.Length;
                        }
                    }
                    return 0;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public string FilePath
        {
            get
            {
                return GetFilePath(false);
            }
        }

        public string AU
        {
            get
            {
                return QT.LL;
            }
        }

        public string TU
        {
            get
            {
                return QT.DL;
            }
        }

        public string HU
        {
            get
            {
                return QT.I;
            }
        }

        public string ZL
        {
            get
            {
                return ((TTP)QT).mimeType;
            }
        }

        public int NL
        {
            get
            {
                return ((TTP)QT).id;
            }
            set
            {
                ((TTP)QT).id = value;
            }
        }

        /// <summary>
        /// The id is boxed so GMV.UQ can compare it with object.Equals.
        /// </summary>
        object RJP.NL
        {
            get
            {
                return ((TTP)QT).id;
            }
        }

        public string HL
        {
            get
            {
                return ((TTP)QT).extension;
            }
            set
            {
                ((TTP)QT).extension = value;
            }
        }

        public string AL
        {
            get
            {
                return ((TTP)QT).fileName;
            }
            set
            {
                ((TTP)QT).fileName = value;
            }
        }

        /// <summary>
        /// The path is written only by GetFilePath(true) or by the setter below.
        /// </summary>
        public string TL
        {
            get
            {
                if (string.IsNullOrEmpty(((TTP)QT).path))
                {
                    GetFilePath(false);
                }
                return ((TTP)QT).path;
            }
            set
            {
                ((TTP)QT).path = value;
            }
        }

        /// <summary>
        /// Constant 1 for every attachment.
        /// </summary>
        public QNP JL
        {
            get
            {
                return (QNP)1;
            }
        }

        /// <summary>
        /// Constant 0 for every attachment.
        /// </summary>
        public BNP GL
        {
            get
            {
                return (BNP)0;
            }
        }

        public string DW
        {
            get
            {
                return ((TTP)QT).text;
            }
            set
            {
                ((TTP)QT).text = value;
            }
        }

        public ZALRELIN.Device.MediaType LW
        {
            get
            {
                return ((TTP)QT).mediaType;
            }
        }

        /// <summary>
        /// False only when LW equals media type 16.
        /// </summary>
        public bool IsNotPhoto
        {
            get
            {
                return LW != (ZALRELIN.Device.MediaType)16;
            }
        }

        public long WW
        {
            get
            {
                return ((TTP)QT).fileSize;
            }
        }

        public DateTime QW
        {
            get
            {
                return ((TTP)QT).createTime;
            }
        }

        public DateTime BW
        {
            get
            {
                return ((TTP)QT).modifiedTime;
            }
        }
    }
}
