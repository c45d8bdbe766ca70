/*
 * Pushes a batch of items to a device by writing a numbered sync document plus an optional hash
 * file, then copying the content of file items into a device folder and reporting each item's
 * outcome. YSV.I drives two passes through SyncItems: the first covers every item, and the second
 * covers only the ESV items. SyncItems picks the lowest free file number into the shared field wk,
 * writes the serialized FRX, and calls TransferFiles. TransferFiles pairs each ESV with an entry
 * from the dictionary built from the FRX returned by YV(out obj), matching on the ESV's NW key.
 * ESV copies its source stream to a path built from its id. KSV is an ESV with empty content, and
 * USV is a plain data record.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace A
{
    internal class YSV : IMV
    {
        internal const string AirlockMediaFolder = "/Airlock/Media/";
        private const string SyncMediaFolder = "/iTunes_Control/Sync/Media";
        /// <summary>
        /// The D8 specifier zero-pads the number to eight digits, so 42 gives Sync_00000042.plist.
        /// </summary>
        private const string SyncPlistFormat = "/iTunes_Control/Sync/Media/Sync_{0:D8}.plist";
        private const string SyncPlistSignatureFormat = "/iTunes_Control/Sync/Media/Sync_{0:D8}.plist.cig";

        public YSV(JVL myConnection, RMV[] syncItems, ZALRELIN.Device.SyncCompletedHandler handler, object userData)
            : base(myConnection, syncItems, ZALRELIN.Device.MediaType.MediaTypeAudioVideo, ZALRELIN.Device.MediaCategoryType.MediaCategory_Audiobook, handler, userData)
        {
        }

        protected override bool I(object I)
        {
            bool result = false;
            // The first pass gets the full item list wj. A second pass follows only when the final
            // document has at least one entry, and that pass gets YYV.I as its modified list.
            base.YV = 7;
            if (aew())
            {
                base.CV();
                int count;
                FRX plist = this.CreatePlist(out count);
                if (count >= 0)
                {
                    result = this.SyncItems(plist, wj);
                    plist = this.CreateFinalPlist(out count);
                    if (count > 0)
                    {
                        result = this.SyncItems(plist, YYV.I);
                    }
                }
            }

            return result;
        }

        private bool SyncItems(FRX plist_y, RMV[] modified_list)
        {
            // result stays false unless the transfer branch is reached and reports success.
            bool result = false;
            base.CV();
            int count = 0;
            if (aew())
            {
                if (this.YV())
                {
                    XJN mySubTask = this.aeu();
                    XJN myParent = this.YV(new ZALRELIN.Device.SyncCompletedHandler(this.OnSyncCompleted), null);

                    try
                    {
                        base.CV();

                        // Creates the target folder only if it is missing, so the file probe below
                        // runs against an existing folder.
                        if (!wi.PL(DAV.I(54751)))
                            wi.SL(DAV.I(54751));

                        string plistFileName = string.Empty;
                        // Get the next available file name (in the case that a file already exists)
                        wk = 1;
                        while (wk < 1000000 && !this.ZL)
                        {
                            plistFileName = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, DAV.I(54804), wk);
                            if (!wi.OL(plistFileName))
                                break;
                            wk++;
                        }

                        // Overwrites the number that CreatePlist wrote, so the stored number
                        // matches the file name actually used.
                        plist_y[DAV.I(24136)] = wk;

                        if (!this.ZL && !string.IsNullOrEmpty(plistFileName))
                        {
                            byte[] buf = QVL.I(plist_y);
                            // The hash is computed over the same bytes that are written. The hash
                            // file is written only when QL returns a value, and it uses the same
                            // number wk as the main file.
                            byte[] hash = ((IMV)this).YV.QL(buf);
                            this.YV(wi, plistFileName, buf);
                            if (hash != null)
                            {
                                string hashFileName = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, DAV.I(54893), wk);
                                this.YV(wi, hashFileName, hash);
                            }

                            if (JKN.I(MKN.INFO))
                                JKN.I(BTV.I(DAV.I(24248), plist_y.ToString()), MKN.INFO);
                        }

                        // Upload Sync Folder
                        base.CV();
                        if (!this.ZL)
                        {
                            this.FV();

                            // Only ESV entries can be copied, so any other RMV kinds in the
                            // modified list are dropped here.
                            List<ESV> my_msgs = new List<ESV>();
                            if (modified_list != null)
                            {
                                foreach (RMV my_msg in modified_list)
                                {
                                    ESV myf = my_msg as ESV;
                                    if (myf != null)
                                        my_msgs.Add(myf);
                                }
                            }

                            FRX obj;
                            if (this.YV(out obj))
                            {
                                base.CV();

                                // When no FRX comes back, the pass counts as a success only if
                                // there was nothing to copy.
                                if (obj != null)
                                {
                                    count = this.TransferFiles(my_msgs.ToArray(), obj);
                                    result = this.BB(myParent);
                                }
                                else
                                    result = my_msgs.Count == 0;
                            }
                            else
                                base.CV();
                        }
                    }
                    catch (System.Exception e)
                    {
                        // The exception is kept on the object and its message stored before YV(2)
                        // runs, so the failure stays visible after this method returns false.
                        JKN.Z(DAV.I(24287), e);
                        base.YV = e;
                        this.WL = e.Message;
                        base.YV(2);
                    }
                    finally
                    {
                        // The sub-task and the parent are released on every path, including after
                        // an exception.
                        if (this.ZL)
                            base.YV(2);

                        base.CV();
                        this.BB(mySubTask);
                        mySubTask.DL();
                        myParent.DL();
                    }
                }
            }

            return result;
        }

        private void OnSyncCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            PRN result = e.Result;
            // Only the SyncedWithError result acts here. EV is cleared, and DL is called on every
            // item in wj that is not yet completed; completed items are left as they are.
            if (result == PRN.SyncedWithError)
            {
                base.EV = false;
                foreach (RMV item in wj)
                {
                    if (!item.IsCompleted)
                        item.DL();
                }
            }
        }

        protected override void XW(EventArgs I)
        {
            // Calls DL on every item in wj, whatever its state.
            foreach (RMV item in wj)
            {
                item.DL();
            }
        }

        private int TransferFiles(ESV[] msgs, FRX old_plist)
        {
            int result = 0;
            // itemsLeft maps keys to entries. TransferFile sets an entry's wr to true once it has
            // been processed, and the cleanup loop below relies on that flag.
            Dictionary<string, IMV.NMV> itemsLeft = this.YV(old_plist);

            if (msgs != null && msgs.Length > 0)
            {
                if (!wi.PL(DAV.I(54990)))
                    wi.SL(DAV.I(54990));

                foreach (ESV msg in msgs)
                {
                    if (this.ZL)
                        break;

                    IMV.NMV myFileInfo;
                    // Items with ZL set, or whose NW has no entry in itemsLeft, are reported with
                    // EV(key, -1) instead of being copied.
                    if (!msg.ZL && itemsLeft.TryGetValue(msg.NW, out myFileInfo))
                    {
                        if (this.TransferFile(msg, myFileInfo))
                            result++;
                    }
                    else
                        this.EV(msg.NW, -1);
                }
            }

            // Deleted remaining items
            foreach (KeyValuePair<string, IMV.NMV> leftOverItem in itemsLeft)
            {
                if (this.ZL)
                    break;

                // Entries that no ESV claimed still have wr false and are reported with -1.
                // Entries already handled by TransferFile are skipped.
                if (leftOverItem.Value.wr == false)
                    this.EV(leftOverItem.Key, -1);
            }

            // Counts only the copies that succeeded, not the items attempted.
            return result;
        }

        private bool TransferFile(ESV mySource, IMV.NMV myDest)
        {
            bool result = false;
            result = mySource.Transfer(wf, new System.ComponentModel.ProgressChangedEventHandler(this.YV));
            if (result)
            {
                JKN.I(MKN.INFO, DAV.I(55021), myDest.I, mySource.Title);
                result = this.UV(myDest.I, mySource.Title);
            }
            else
                this.EV(myDest.I, -1);

            // The item is told its outcome, and the entry is marked as processed whether the copy
            // worked or not.
            mySource.YB(result);
            myDest.wr = true;

            return result;
        }

        private FRX CreatePlist(out int count)
        {
            FRX result = new FRX();
            ERX item_filter = new ERX();
            result[DAV.I(24420)] = item_filter;
            // Stores the current wk, which SyncItems later replaces with the number of the file it
            // picks.
            result[DAV.I(24136)] = wk;
            result[DAV.I(24117)] = DateTime.Now;

            AddPlistItems(item_filter);

            count = item_filter.Count;
            return result;
        }

        private void AddPlistItems(ERX item_filter)
        {
            foreach (RMV mySourceItem in this.wj)
            {
                if (!mySourceItem.ZL)
                {
                    // Items with ZL set are skipped. SetItem entries need a non-empty YV string
                    // and add a two-field entry. AddFile entries add the ESV's cached Metadata.
                    // Every other kind adds nothing.
                    switch (mySourceItem.YV)
                    {
                        case SRN.SetItem:
                            if (!string.IsNullOrEmpty(mySourceItem.YV))
                            {
                                FRX item = new FRX();

                                item_filter.Add(item);
                                item.I(DAV.I(24475), string.Format(DAV.I(24565), mySourceItem.YV));
                                item[DAV.I(24519)] = (long)mySourceItem.YV;
                            }
                            break;
                        case SRN.AddFile:
                            ESV myDestItem = mySourceItem as ESV;
                            if (myDestItem != null)
                            {
                                FRX item = myDestItem.Metadata;
                                if (item != null)
                                    item_filter.Add(item);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private FRX CreateFinalPlist(out int count)
        {
            FRX result = new FRX();
            ERX item_filter = new ERX();
            result[DAV.I(24420)] = item_filter;
            result[DAV.I(24136)] = wk;
            result[DAV.I(24117)] = DateTime.Now;


            // Unlike AddPlistItems, this adds only ESV items, each as the same two-field entry
            // that AddPlistItems builds for SetItem.
            AddFinalPlistItems(item_filter);

            count = item_filter.Count;
            return result;
        }

        private void AddFinalPlistItems(ERX item_filter)
        {
            foreach (RMV mySourceItem in this.wj)
            {
                if (!mySourceItem.ZL)
                {
                    ESV myDestItem = mySourceItem as ESV;
                    if (myDestItem != null)
                    {
                        if (!string.IsNullOrEmpty(mySourceItem.YV))
                        {
                            FRX item = new FRX();

                            item_filter.Add(item);
                            item.I(DAV.I(24475), string.Format(DAV.I(24565), mySourceItem.YV));
                            item[DAV.I(24519)] = (long)mySourceItem.YV;
                        }
                    }
                }
            }
        }
    }

    internal class ESV : RMV
    {
        protected Stream sourceStream;

        protected bool ownsSource = false;

        private string fileName;
        private string title;
        private FRX metadata;

        protected JVL connection;

        public ESV(string fileName, string title, ZALRELIN.Device.SyncCompletedHandler handler, object userData)
            : base(VIV.adk(), null, null, handler, userData, null, SRN.AddFile)
        {
            this.fileName = fileName;
            // A stream built from fileName is opened later by SourceStream, and this object
            // disposes it.
            this.ownsSource = true;
            this.title = title;
            base.YV = DAV.I(15689);
        }

        public ESV(Stream source, bool ownsSource, string title, ZALRELIN.Device.SyncCompletedHandler handler, object userData)
            : base(VIV.adk(), null, null, handler, userData, null, SRN.AddFile)
        {
            this.sourceStream = source;
            this.ownsSource = ownsSource;
            this.title = title;
            base.YV = DAV.I(15689);
        }

        protected void CloseSource()
        {
            if (this.sourceStream != null)
            {
                // A stream the caller still owns is left open and still referenced.
                if (this.ownsSource)
                {
                    this.sourceStream.Dispose();
                    this.sourceStream = null;
                }
            }
        }

        internal bool Transfer(JVL myConnection, System.ComponentModel.ProgressChangedEventHandler progressDelegate)
        {
            // Returns false at once when ZL is set, without subscribing the handler or touching
            // the source.
            if (this.ZL)
                return false;

            this.UB += progressDelegate;

            bool result = false;
            try
            {
                this.connection = myConnection;
                result = this.I(base.YV);
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.Write(ex.StackTrace);
                this.YV(false, ex);
            }
            finally
            {
                // The handler is unsubscribed and the owned source is closed even after an
                // exception, so repeated calls do not stack handlers.
                this.connection = null;
                this.UB -= progressDelegate;
                this.CloseSource();
            }

            return result;
        }

        protected override bool I(object I)
        {
            bool result = false;
            if (this.connection != null)
            {
                // srcPath is the device-side destination: BL opens it for writing the copy, and QL
                // is called on the same path when the copy fails.
                string srcPath = this.DevicePath;
                RVL myConn = this.connection.I;
                if (!this.ZL)
                {
                    using (Stream source = myConn.BL(srcPath))
                    {
                        result = this.CopyStream(this.SourceStream, source);
                    }
                }

                if (!result)
                    myConn.QL(srcPath);
            }

            // Compound &= always evaluates base.I(I), so the base step runs even when the copy
            // failed or was skipped.
            result &= base.I(I);

            return result;
        }

        protected bool CopyStream(Stream source, Stream dest)
        {
            // A seekable source uses a twentieth of its length, rounded down to a multiple of 4096
            // and kept between 1 MB and 2 MB. For example, 30 MB gives 1,572,864 bytes, 100 MB is
            // capped at 2 MB, and 10 MB is raised to 1 MB.
            int bufSize = 1024 * 1024;      // 1 MB
            if (source.CanSeek)
                bufSize = Math.Max(bufSize, Math.Min(2 * 1024 * 1024, (int)(source.Length / 20 / 4096) * 4096));

            XJN job = (XJN)QDN.I(source, dest, bufSize);
            // NB runs the copy job returned by QDN.I. Its bool result is what Transfer reports.
            bool result = this.NB(job, 1.0);

            return result;
        }

        private FRX BuildMetadata()
        {
            // Builds a dictionary holding four empty-or-filled nested dictionaries, a fixed string
            // entry, the item id, and a few constant values. It is called at most once per item
            // through Metadata.
            FRX result = new FRX();

            FRX album_payload_info_dict = new FRX();
            FRX itunes_metadata_dict = new FRX();
            FRX itunes_purchaser_account_dict = new FRX();
            FRX itunes_purchaser_name_dict = new FRX();

            result[DAV.I(25221)] = album_payload_info_dict;
            result[DAV.I(25248)] = itunes_metadata_dict;
            result[DAV.I(25257)] = itunes_purchaser_account_dict;
            result[DAV.I(25278)] = itunes_purchaser_name_dict;
            result.I(DAV.I(24475), DAV.I(25295));
            result[DAV.I(24519)] = this.ItemId;
            itunes_metadata_dict[DAV.I(25475)] = true;
            itunes_metadata_dict[DAV.I(25858)] = 0;
            // DateTime.Now is captured when Metadata is first read, not when the item is
            // transferred.
            itunes_metadata_dict[DAV.I(24661)] = DateTime.Now;
            itunes_metadata_dict.I(DAV.I(26055), DAV.I(55064));
            itunes_purchaser_name_dict.I(DAV.I(26482), DAV.I(22942));

            return result;
        }

        /// <summary>
        /// Tag information that is written into the sync plist
        /// </summary>
        public FRX Metadata
        {
            get
            {
                // Built lazily and cached, so every read returns the same FRX instance and changes
                // to it persist.
                if (this.metadata == null)
                    this.metadata = this.BuildMetadata();

                return this.metadata;
            }
        }

        public Stream SourceStream
        {
            get
            {
                if (this.sourceStream == null)
                {
                    // When fileName is empty and no stream was given, this returns null.
                    if (!string.IsNullOrEmpty(this.fileName))
                    {
                        // The file is opened read-only, but with ReadWrite sharing, so other
                        // processes may keep writing to it.
                        this.sourceStream = new System.IO.FileStream(this.fileName, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        this.ownsSource = true;
                    }
                }
                return this.sourceStream;
            }
        }

        public long ItemId
        {
            get
            {
                return base.YV;
            }
        }

        public string DevicePath
        {
            get
            {
                // Uses the same folder prefix that TransferFiles creates, followed by the item id
                // in decimal.
                return DAV.I(54990) + this.ItemId.ToString();
            }
        }

        public string Title
        {
            get
            {
                return this.title;
            }
        }
    }

    internal class KSV : ESV
    {
        public KSV(string directory, ZALRELIN.Device.SyncCompletedHandler handler, object userData)
            : base(string.Empty, directory, handler, userData)
        {
            // Stream.Null makes the copy write zero bytes. Because the base constructor set
            // ownsSource to true, CloseSource later disposes this stream.
            this.sourceStream = Stream.Null;
        }
    }

    internal class USV
    {
        public int msg_id;
        public int id;
        public string guid;
        public string name;
        public string filename;
        public string mime_type;
        public long created_date;
        public long start_date;
        public int transfer_state;
        public long total_bytes;

        public USV()
        {
        }

        public USV(string name)
        {
            // The id comes from a Random seeded by one new Guid's hash. The guid field comes from
            // a second, separate new Guid, upper-cased.
            this.id = new Random(System.Guid.NewGuid().GetHashCode()).Next();
            this.guid = System.Guid.NewGuid().ToString().ToUpper();
            this.mime_type = DAV.I(55103);
            this.name = name;
        }
    }
}
