/*
 * Represents one device photo or video whose metadata lives in a data record, BT, of type
 * ItemData, and most properties are thin accessors over that record, which Assign can replace
 * wholesale. A new item is built either from a path, with Flags set to Putting, or from an
 * existing record, in which case a negative file size is filled from a device record lookup. Sync
 * work becomes task objects: CreateSyncTask picks one from the base mode FAB and the Flags bits,
 * AB queues it on the folder's IGB, and completion handlers clear the bits set when the task was
 * built. Thumbnail and file reads choose among the device path, the large thumbnail path and a
 * companion path, converting to JPEG in some cases.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace A
{
    /// <summary>
    /// Represents a photo or video stored on a device.
    /// </summary>
    internal class DeviceMediaItem : GTB<DeviceMediaItem.ItemData>, MDI, BDI, HHK, NDI, NXH, LXH, JXH, IXH, GXH, FXH, HXH, FWH, GHK, KXH, VBI, MXH, OXH
    {
        #region Declarations ------------------------------------------------------

        /// <summary>
        /// Owning folder, stored by both constructors before anything reads it; its IGB supplies
        /// the id and name for a new record, the task queue and the file system and record lookups,
        /// and its Category switches composition behavior.
        /// </summary>
        private YVF folder;

        /// <summary>
        /// Set to true only by the RB setter; DateCreatedValue writes the same field without
        /// touching it, and Assign does not reset it.
        /// </summary>
        internal bool dateCreatedChanged;

        /// <summary>
        /// Counterpart for SB with the same rules: DateModifiedValue bypasses it and Assign leaves
        /// it as is.
        /// </summary>
        internal bool dateModifiedChanged;

        internal string displayName;

        /// <summary>
        /// When non-empty and accepted by RC.FJ, EB(target, options) opens this path instead of LB;
        /// Assign resets it to empty.
        /// </summary>
        internal string alternatePath;

        internal bool metadataCopied;

        #endregion

        #region Ctor --------------------------------------------------------------

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceMediaItem"/> class.
        /// </summary>
        public DeviceMediaItem(YVF folder, string path, ZALRELIN.Device.MediaType mediaType, DateTime dateCreated, DateTime dateModified)
        {
            this.folder = folder;
            // Assigning rather than OR-ing leaves Putting as the only flag, so in SyncToDevice
            // mode CreateSyncTask completes the item at once instead of building a task, and
            // GetToDevice yields no task until ClearTransferFlags or OnPutCompleted removes the
            // bit.
            BT.Flags = QXH.Putting;

            // Id and name come from the folder's IGB and go to Initialize with the path, type and
            // dates; Initialize stores them even when the path is empty.
            int id = folder.IGB.OHB();
            string name = folder.IGB.apk();
            BT.Initialize(id, name, path, mediaType, dateCreated, dateModified);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceMediaItem"/> class.
        /// </summary>
        public DeviceMediaItem(YVF folder, DeviceMediaItem.ItemData data) : base(data)
        {
            // RefreshSize reads folder.IGB, so the folder must be stored before it runs; a record
            // whose FileSize is already zero or more is left unchanged.
            this.folder = folder;
            RefreshSize();
        }

        #endregion

        #region Methods -----------------------------------------------------------

        /// <summary>
        /// Resets both per-instance overrides so DisplayName falls back to Name and EB reads LB,
        /// then swaps in the new record and fills its size if negative; the date-changed fields and
        /// metadataCopied keep their values.
        /// </summary>
        internal void Assign(DeviceMediaItem.ItemData data)
        {
            displayName = string.Empty;
            alternatePath = string.Empty;
            base.BT = data;
            RefreshSize();
        }

        #region MDI ---------------------------------------------------------------

        /// <summary>
        /// Copies title, file name, size, media type, dates, dimensions and coordinates from a
        /// source that CIG.I resolves to an MDI; any other source leaves the item and
        /// metadataCopied untouched.
        /// </summary>
        public void ND(object source)
        {
            MDI item = CIG.I(source) as MDI;
            
            if (item != null)
            {
                Title = item.Title;
                // The file name is not copied verbatim: the source's KB is passed together with
                // this item's own extension MB through RPK.I.
                KB = RPK.I(item.KB, MB);
                QB = item.QB;
                PB = item.PB;
                RB = item.RB;
                SB = item.SB;
                QM = item.QM;
                YN = item.YN;
                ZN = item.ZN;
                metadataCopied = true;
            }
        }

        /// <summary>
        /// Fills FileSize only while it is negative, from the record found for DevicePath; when no
        /// record is found or its FJ is false, the size stays negative and a later call tries
        /// again.
        /// </summary>
        private void RefreshSize()
        {
            if (BT.FileSize < 0)
            {
                GYE record = folder.IGB.PS.VC.I.DB(BT.DevicePath);
                
                if (record != null && record.FJ)
                {
                    BT.FileSize = record.GAB;
                }
            }
        }

        /// <summary>
        /// CreateSyncTask returns null in several branches, and that null is passed to NHB and
        /// returned to the caller as it is.
        /// </summary>
        public AGK AB(ZALRELIN.Device.SyncItemCompletedHandler callback, object userState)
        {
            ITK task = CreateSyncTask(callback, userState);
            folder.IGB.NHB(task);
            return task;
        }

        /// <summary>
        /// Chooses the task from the base mode FAB: PutMedia gets an immediate transfer,
        /// SyncToDevice depends on the Putting and WriteComposition bits and the folder category,
        /// GetToDevice gets a queued transfer unless Putting is set, and any other mode yields
        /// null.
        /// </summary>
        internal ITK CreateSyncTask(ZALRELIN.Device.SyncItemCompletedHandler callback, object userState)
        {
            ZTB task = null;

            switch (base.FAB)
            {
                case IWH.PutMedia:
                    task = CreateTransferTask(callback, userState, JHK.Immediate, new ZALRELIN.Device.SyncCompletedHandler(OnPutCompleted));
                    break;

                case IWH.SyncToDevice:
                    if ((BT.Flags & QXH.Putting) != QXH.Putting)
                    {
                        // In a composition folder the item gets a DQF task whatever its
                        // WriteComposition bit.
                        if (folder.Category == EYH.Composition) 
                        {
                            task = CreateCompositionTask(callback, userState);
                        }
                        else if ((BT.Flags & QXH.WriteComposition) != QXH.WriteComposition)
                        {
                            // WriteComposition guards this branch: the first call registers the
                            // item with Collections.NHB and sets the bit, so a repeat call before
                            // OnCompositionWritten clears it returns null instead of registering
                            // the item twice.
                            folder.IGB.Collections.NHB(this, folder);

                            BT.Flags |= QXH.WriteComposition;

                            // OnCompositionWritten clears the bit on any result, so a later call
                            // can build a new task even after a failed write.
                            task = CreateTransferTask(callback, userState, JHK.WaitOnly, new ZALRELIN.Device.SyncCompletedHandler(OnCompositionWritten));
                        }
                    }
                    else
                    {
                        // A Putting item gets no task: AU runs at once and the callback, if any,
                        // is told Success synchronously with status WaitOnly, and null is
                        // returned.
                        AU();

                        if (callback != null)
                        {
                            callback(this, new ZALRELIN.Device.SyncItemCompletedEventArgs(userState, this, IHK.Success, 0, string.Empty, JHK.WaitOnly));
                        }
                    }

                    break;

                case IWH.GetToDevice:
                    if ((BT.Flags & QXH.Putting) != QXH.Putting)
                    {
                        task = CreateTransferTask(callback, userState, JHK.Queued, CEG.I);
                    }

                    break;
            }

            return task;
        }

        private ZTB CreateTransferTask(ZALRELIN.Device.SyncItemCompletedHandler callback, object userState, JHK status, ZALRELIN.Device.SyncCompletedHandler completed)
        {
            // Every transfer task shares the DeviceManager, this item, the CanStartTransfer gate
            // and the caller's callback and state; only the status and completion handler differ
            // between branches.
            ZTB task = new RXF(DeviceManager, this, new USK(CanStartTransfer), completed, userState, callback, status);
            return task;
        }

        private ZTB CreateCompositionTask(ZALRELIN.Device.SyncItemCompletedHandler callback, object userState)
        {
            ZTB task = new DQF(this, callback, userState);
            return task;
        }

        /// <summary>
        /// Gate for RXF tasks; it admits every task at once.
        /// </summary>
        private bool CanStartTransfer(ITK task, object state)
        {
            return true;
        }

        /// <summary>
        /// Runs for any result, so a failed put still clears both the Getting and Putting bits.
        /// </summary>
        private void OnPutCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            ClearTransferFlags();
        }

        private void OnCompositionWritten(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            BT.Flags &= ~QXH.WriteComposition;
        }

        /// <summary>
        /// Marks the item Getting, takes QB from the path's GAB (the KJL cast throws
        /// InvalidCastException for any other UJL) and queues an AXF task.
        /// </summary>
        public AGK GB(UJL path, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            BT.Flags |= QXH.Getting;

            QB = ((KJL)path).GAB;

            // OnGetCompleted is combined first, so it runs before the caller's handler;
            // Delegate.Combine returns it alone when completed is null.
            ZALRELIN.Device.SyncCompletedHandler handler = new ZALRELIN.Device.SyncCompletedHandler(OnGetCompleted);
            handler = (ZALRELIN.Device.SyncCompletedHandler)YZF.I(Delegate.Combine(handler, completed));

            AXF task = new AXF(DeviceManager, this, path, handler, userState);
            folder.IGB.NHB(task);
            return task;
        }

        /// <summary>
        /// Calls AU only for a successful result while FAB is not GetMedia; the Getting bit set by
        /// GB stays set.
        /// </summary>
        private void OnGetCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            if (e.Result == IHK.Success && base.FAB != IWH.GetMedia)
            {
                AU();
            }
        }

        public AGK HB(YIL path, System.Drawing.Size size, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            // The HQF task is queued through folder.IGB.PS.VC.I, the object FB and IF call
            // thumbnails, not through IGB.NHB.
            HQF task = new HQF(folder.IGB, this, path, size, completed, userState);
            folder.IGB.PS.VC.I.DB((ITK)task);
            return task;
        }

        public AGK IB(UJL path, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            throw new System.NotSupportedException();
        }

        public AGK FB(YIL path, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            // Hands the device path LB, the target and the caller's handler to RC.IF and returns
            // its task.
            return (AGK)folder.IGB.PS.RC.IF(LB, path, completed, userState);
        }

        /// <summary>
        /// Groups up to three subtasks under one RUK task: LB to the path for KB, NEB when LEB is
        /// set, and a JPEG conversion of LB when KEB is set; the first two get no completion
        /// handler, so the caller hears from the RUK task.
        /// </summary>
        public AGK FB(EJL paths, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            RUK task = new RUK(completed, userState);

            task.VF((AGK)DeviceManager.PS.VC.I.EB(LB, (YIL)paths.IF(KB), (ZALRELIN.Device.SyncCompletedHandler)null, WZF.I));

            if (LEB)
            {
                task.VF((AGK)DeviceManager.PS.VC.I.EB(NEB, (YIL)paths.IF(MEB), (ZALRELIN.Device.SyncCompletedHandler)null, WZF.I));
            }

            if (KEB)
            {
                OYE thumbnails = DeviceManager.PS.VC.I;
                // The conversion's output name comes from KB and a fixed string through RPK.I, and
                // the conversion also receives the caller's completed handler and userState.
                string fileName = RPK.I(KB, VZF.I(29665));
                ONF conversion = new ONF(thumbnails, LB, paths.IF(fileName), ImageFormat.Jpeg, completed, userState);
                thumbnails.DB((ITK)conversion);
                task.VF((AGK)conversion);
            }

            ((ITK)task).IB(false);
            return task;
        }

        /// <summary>
        /// Small and Large look up LB and NEB directly, both Apple-format sizes wrap the lookup of
        /// RHB in a PNF, and any other value throws ArgumentException; RHB is the companion path
        /// when one exists, else DevicePath.
        /// </summary>
        public UJL IF(ODI size)
        {
            OYE thumbnails = DeviceManager.PS.VC.I;

            switch (size)
            {
                case ODI.Small:
                    return thumbnails.DB(LB);
                case ODI.Large:
                    return thumbnails.DB(NEB);
                case ODI.SmallWithAppleFormat:
                case ODI.LargeWithAppleFormat:
                    string sourcePath = RHB;
                    return new PNF(this, thumbnails.DB(sourcePath), false);
                default:
                    throw new ArgumentException(VZF.I(146824));
            }
        }

        /// <summary>
        /// Small and Large hand LB or NEB to RC.IF; SmallWithAppleFormat queues a JPEG conversion
        /// of RHB when ZQI.I accepts it and hands it to RC.IF otherwise; LargeWithAppleFormat never
        /// converts.
        /// </summary>
        public AGK FB(YIL path, ODI size, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            string sourcePath;
            switch (size)
            {
                case ODI.Small:
                    return DeviceManager.PS.RC.IF(LB, path, completed, userState);
                case ODI.Large:
                    return DeviceManager.PS.RC.IF(NEB, path, completed, userState);
                case ODI.SmallWithAppleFormat:
                    sourcePath = RHB;
                    if (ZQI.I(sourcePath))
                    {
                        OYE thumbnails = DeviceManager.PS.VC.I;
                        ONF conversion = new ONF(thumbnails, sourcePath, path, ImageFormat.Jpeg, completed, userState);
                        thumbnails.DB((ITK)conversion);
                        return conversion;
                    }
                    return DeviceManager.PS.RC.IF(sourcePath, path, completed, userState);
                case ODI.LargeWithAppleFormat:
                    sourcePath = RHB;
                    return DeviceManager.PS.RC.IF(sourcePath, path, completed, userState);
                default:
                    throw new ArgumentException(VZF.I(146824));
            }
        }

        /// <summary>
        /// Gets a thumbnail from the device
        /// </summary>
        public Stream EB(ODI size, ZIL target, FileOptions options)
        {
            string sourcePath;
            switch (size)
            {
                case ODI.Small:
                    // Small goes through the overload below so alternatePath applies; Large opens
                    // NEB directly.
                    return EB(target, options);
                case ODI.Large:
                    return (Stream)folder.IGB.PS.RC.EB(NEB, target, options);
                case ODI.SmallWithAppleFormat:
                    sourcePath = RHB;
                    Stream stream = (Stream)folder.IGB.PS.RC.EB(sourcePath, target, options);

                    // Conversion into a MemoryStream is tried only when ZQI.I accepts the source;
                    // on success the original stream is closed and the buffer returned, while a
                    // false result or an exception closes the buffer and returns the original.
                    if (ZQI.I(sourcePath))
                    {
                        MemoryStream converted = new System.IO.MemoryStream();

                        try
                        {
                            if (ZQI.Z(stream, converted, System.Drawing.Imaging.ImageFormat.Jpeg))
                            {
                                stream.Close();
                                stream = converted;
                            }
                            else
                            {
                                converted.Close();
                            }
                        }
                        catch
                        {
                            // No output, just return the input stream.
                            converted.Close();
                        }
                    }

                    return stream;

                case ODI.LargeWithAppleFormat:
                    sourcePath = RHB;
                    return (Stream)folder.IGB.PS.RC.EB(sourcePath, target, options);
                default:
                    throw new ArgumentException(VZF.I(146824));
            }
        }

        /// <summary>
        /// Prefers alternatePath when it is set and RC.FJ accepts it; otherwise, including a null
        /// or empty alternatePath, opens the device path LB.
        /// </summary>
        public Stream EB(ZIL target, FileOptions options)
        {
            if (!string.IsNullOrEmpty(alternatePath))
            {
                if (folder.IGB.PS.RC.FJ(alternatePath))
                {
                    return (Stream)folder.IGB.PS.RC.EB(alternatePath, target, options);
                }
            }

            return (Stream)folder.IGB.PS.RC.EB(LB, target, options);
        }

        internal void ClearTransferFlags()
        {
            BT.Flags &= ~(QXH.Getting | QXH.Putting);
        }

        #endregion

        #endregion

        #region Properties --------------------------------------------------------

        public YVF Folder
        {
            get { return folder; }
        }

        /// <summary>
        /// Null when no folder is set.
        /// </summary>
        public VVF DeviceManager
        {
            get
            {
                if (folder != null)
                {
                    return folder.IGB;
                }
                
                return null;
            }
        }

        object VBI.TB
        {
            get 
            { 
                return BT.Name; 
            }
        }

        public int Id
        {
            get { return BT.Id; }
            internal set { BT.Id = value; }
        }

        public string TB
        {
            get { return BT.Name; }
        }

        public string Name
        {
            get { return BT.Name; }
            set { BT.Name = value; }
        }

        public string DisplayName
        {
            get 
            { 
                return string.IsNullOrEmpty(displayName) ? BT.Name : displayName; 
            }
        }

        public string Title
        {
            get { return BT.Title; }
            set { BT.Title = value; }
        }

        public string OriginalTitle
        {
            get { return BT.OriginalTitle; }
        }

        public string KB
        {
            get { return BT.FileName; }
            set { BT.FileName = value; }
        }

        public string QHB
        {
            get { return BT.OriginalFileName; }
            set { BT.OriginalFileName = value; }
        }

        public string MB
        {
            get { return BT.Extension; }
        }

        public string LB
        {
            get { return BT.DevicePath; }
        }

        /// <summary>
        /// Derives a companion path only for a non-photo item with the HasCompanion feature: five
        /// parts built from fixed strings, RPK.AB of DevicePath and Title are joined by RPK.I, and
        /// the first candidate RC.FJ accepts is returned.
        /// </summary>
        public string JEB
        {
            get 
            {
                string result = string.Empty;
                DeviceMediaItem.ItemData data = BT;

                if (HasCompanion)
                {
                    if (data.MediaType != ZALRELIN.Device.MediaType.Photo)
                    {
                        DNF fileSystem = DeviceManager.PS.RC;

                        string[] parts = XZF.I(5);
                        parts[0] = VZF.I(146843);
                        parts[1] = RPK.AB(data.DevicePath);
                        parts[2] = data.Title;
                        parts[3] = VZF.I(146884);
                        parts[4] = VZF.I(146907);
                        string candidate = RPK.I(parts);

                        if (fileSystem.FJ(candidate))
                        {
                            result = candidate;
                        }
                        else
                        {
                            // The second try replaces only the last part, with FileName plus a
                            // fixed suffix; if neither candidate is accepted the result stays
                            // empty.
                            parts[4] = RPK.I(data.FileName, VZF.I(29665));
                            candidate = RPK.I(parts);

                            if (fileSystem.FJ(candidate))
                            {
                                result = candidate;
                            }
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Both Apple-format thumbnail sizes read their source from here.
        /// </summary>
        public string RHB
        {
            get 
            {
                string e;

                DeviceMediaItem.ItemData data = BT;
                string companionPath = this.JEB;

                if (!string.IsNullOrEmpty(companionPath))
                {
                    e = companionPath;
                }
                else
                {
                    e = data.DevicePath;
                }

                return e;
            }
        }

        public long QB                  
        {                               
            get { return BT.FileSize; } 
            set { BT.FileSize = value; }     
        }                               

        public double DateAdded
        {
            get { return BT.DateAdded; }
            set { BT.DateAdded = value; }
        }

        /// <summary>
        /// Stored as a double; the getter converts with YNK.CB, the setter with YNK.HB, and only
        /// this setter marks dateCreatedChanged.
        /// </summary>
        public DateTime RB              
        {                               
            get 
            { 
                return YNK.CB(BT.DateCreated);
            } 

            set 
            { 
                BT.DateCreated = YNK.HB(value); 
                dateCreatedChanged = true;
            }     
        }

        public DateTime SB              
        {                               
            get 
            { 
                return YNK.CB(BT.DateModified); 
            } 
            
            set 
            { 
                BT.DateModified = YNK.HB(value); 
                dateModifiedChanged = true;
            }     
        }

        internal double DateCreatedValue
        {
            get { return BT.DateCreated; }
            set { BT.DateCreated = value; }
        }

        internal double DateModifiedValue
        {
            get { return BT.DateModified; }
            set { BT.DateModified = value; }
        }

        public double YN
        {
            get { return BT.Latitude; }
            set { BT.Latitude = value; }
        }

        public double ZN
        {
            get { return BT.Longitude; }
            set { BT.Longitude = value; }
        }

        public int FrameCount
        {
            get { return BT.FrameCount; }
        }

        public ZALRELIN.Device.PhotoOrientation XN
        {
            get { return BT.Orientation; }
        }

        public string HV
        {
            get { return DeviceManager.TB; }
        }

        public PXH JB
        {
            get { return BT.Visibility; }
        }

        public ZALRELIN.Device.MediaType PB
        {
            get { return BT.MediaType; }
            set { BT.MediaType = value; }
        }

        public string NB
        {
            get { return BT.Format; }
            set { BT.Format = value; }
        }

        public QXH OB
        {
            get { return BT.Flags; }
            set { BT.Flags = value; }
        }

        /// <summary>
        /// Gets the Media Category Type
        /// </summary>
        public ZALRELIN.Device.MediaCategoryType RM
        {
            // A photo in a composition folder is CompositePhoto, any other photo is Photo, and
            // every other media type is Video.
            get 
            {
                if (PB == ZALRELIN.Device.MediaType.Photo)
                {
                    if (folder.Category == EYH.Composition)
                    {
                        return ZALRELIN.Device.MediaCategoryType.CompositePhoto;
                    }
                    return ZALRELIN.Device.MediaCategoryType.Photo;
                }
                return ZALRELIN.Device.MediaCategoryType.Video;
            }
        }

        public Size QM
        {
            get { return BT.Dimensions; }
            set { BT.Dimensions = value; }
        }

        public double PM
        {
            get { return BT.Duration; }
            set { BT.Duration = value; }
        }

        /// <summary>
        /// SM, TM and UM always read empty and WM reads zero; their setters discard the value.
        /// </summary>
        public string SM
        {
            get { return string.Empty; }
            set { }
        }

        public string TM
        {
            get { return string.Empty; }
            set { }
        }

        public string UM
        {
            get { return string.Empty; }
            set { }
        }

        public int WM
        {
            get { return 0; }
            set { }
        }

        public bool KEB
        {
            get { return (BT.Features & PDI.NeedsJpegConversion) == PDI.NeedsJpegConversion; }
        }

        public bool LEB
        {
            get { return (BT.Features & PDI.HasLargeThumbnail) == PDI.HasLargeThumbnail; }
        }

        public bool DH
        {
            get { return (BT.Features & PDI.HasAppleThumbnail) == PDI.HasAppleThumbnail; }
        }

        public bool HasCompanion
        {
            get { return (BT.Features & PDI.HasCompanion) == PDI.HasCompanion; } 
        }

        public string MEB
        {
            get { return BT.LargeThumbnailName; }
        }

        public string NEB
        {
            get { return BT.LargeThumbnailPath; }
        }

        public bool IsDirty
        {
            get { return (BT.Flags & QXH.Dirty) == QXH.Dirty; }
        }

        public PDI OEB
        {
            get { return BT.Features; }
        }

        #endregion

        /// <summary>
        /// Plain record of the stored item metadata; the item's properties read and write these
        /// public fields directly.
        /// </summary>
        public class ItemData : HTB
        {
            public int Id;

            public string Name;

            /// <summary>
            /// The media title.
            /// </summary>
            public string Title;

            public string OriginalTitle;
            public string FileName;
            public string OriginalFileName;
            public string Extension;
            public string DevicePath;


            public long FileSize;
            public double DateAdded;
            public double DateCreated;
            public double DateModified;
            public double Longitude;
            public double Latitude;
            public double Duration;
            public Size Dimensions;
            public ZALRELIN.Device.PhotoOrientation Orientation;
            public PXH Visibility = PXH.Private;
            public ZALRELIN.Device.MediaType MediaType = ZALRELIN.Device.MediaType.Video;
            public int FrameCount = -1;
            public string Format;
            public string LargeThumbnailPath;
            public string LargeThumbnailName;

            public QXH Flags;
            public PDI Features;

            /// <summary>
            /// The path constructor of DeviceMediaItem replaces these starting flags with Putting;
            /// the data constructor keeps whatever the supplied record holds.
            /// </summary>
            public ItemData()
            {
                Flags = (QXH.Added | QXH.MetadataChanged | QXH.ThumbnailChanged
                   | QXH.MemberMoved | QXH.Dirty);

                Longitude = double.PositiveInfinity;
                Latitude = double.PositiveInfinity;
            }

            public void Initialize(int id, string name, string path, ZALRELIN.Device.MediaType mediaType, DateTime dateCreated, DateTime dateModified)
            {
                // If the path that ZOK.Z returns is null or empty, the title, name, extension,
                // DevicePath and Format fields keep their previous values.
                path = ZOK.Z(path, '_');

                if (!string.IsNullOrEmpty(path))
                {
                    this.Title = RPK.Z(path);
                    this.OriginalTitle = this.Title;
                    this.FileName = RPK.I(path);
                    this.OriginalFileName = this.FileName;
                    this.Extension = RPK.CB(path);

                    // DevicePath is set to empty, not to the path, and Format is derived from the
                    // extension by HQK.Z.
                    this.DevicePath = string.Empty;
                    this.Format = HQK.Z(this.Extension);
                }

                this.Id = id;
                Name = name;
                MediaType = mediaType;

                DateAdded = YNK.HB(DateTime.Now);
                DateCreated = YNK.HB(dateCreated);
                DateModified = YNK.HB(dateModified);

                Longitude = double.PositiveInfinity;
                Latitude = double.PositiveInfinity;
            }
        }
    }

    /// <summary>
    /// Item built from an existing record, with TransferOptional added to its flags after the base
    /// constructor has refreshed the size.
    /// </summary>
    internal class OptionalDeviceMediaItem : DeviceMediaItem
    {
        public OptionalDeviceMediaItem(YVF folder, DeviceMediaItem.ItemData data) : base(folder, data) 
        {
            BT.Flags |= QXH.TransferOptional; 
        }
    }
}
