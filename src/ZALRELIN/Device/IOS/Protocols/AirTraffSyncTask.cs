using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Medias;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// A sync of one data class over the device's AirTraffic connection (ATC). The subclass runs
    /// the sync in OnWork with the steps given here: SendSyncRequest ("RequestingSync", answered
    /// by "ReadyForSync"), the metadata written into the device's file system (SendPlist), then
    /// SendMetadataSyncFinished ("FinishedSyncingMetadata"); the device then asks for the files
    /// it wants in "AssetManifest" messages (assetWaiter), each file is uploaded and answered with
    /// "FileComplete" or "FileError", until the device ends the sync with "SyncFinished" (or
    /// "SyncFailed"). While the sync runs a reader thread takes the device's messages; the
    /// connection is taken for the whole task and stopped at its end, which ends the reader.
    /// </summary>
    internal abstract class AirTraffSyncTask : AsyncTask
    {
        public const string RequestingSyncCommand = "RequestingSync";
        public const string ReadyForSyncCommand = "ReadyForSync";
        public const string SyncAllowedCommand = "SyncAllowed";
        public const string FinishedSyncingMetadataCommand = "FinishedSyncingMetadata";
        public const string AssetManifestCommand = "AssetManifest";
        public const string SyncFinishedCommand = "SyncFinished";
        public const string SyncFailedCommand = "SyncFailed";
        public const string FileBeginCommand = "FileBegin";
        public const string FileProgressCommand = "FileProgress";
        public const string FileCompleteCommand = "FileComplete";
        public const string FileErrorCommand = "FileError";
        public const string PowerAssertionCommand = "PowerAssertion";
        public const string StatusMessageCommand = "StatusMessage";

        /// <summary>How long SendSyncRequest waits for "ReadyForSync".</summary>
        private const int ReadyForSyncTimeout = 30000;
        /// <summary>How often a power assertion is renewed while the device's end of the sync is awaited.</summary>
        private const int PowerAssertionInterval = 10000;
        /// <summary>
        /// How long "SyncAllowed" is awaited once the device has ended the sync, or once it has
        /// sent nothing for that long.
        /// </summary>
        private const int SyncAllowedGrace = 10000;
        private const int IdleLimit = 30000;

        protected readonly AMDevice device;
        protected readonly ICollection<TransactionTask> tasks;
        protected readonly string dataClass;
        protected readonly AFCFileService fileSystem;
        protected readonly AssetWaiter assetWaiter = new AssetWaiter();
        /// <summary>The device's connection; null until the task runs (or when the device has none).</summary>
        protected AirTraff airTraff;
        /// <summary>The revision of the sync, sent as the anchor of the data class.</summary>
        protected int syncRevision;

        private readonly List<MessageWaiter> waiters = new List<MessageWaiter>();
        private Thread reader;
        private volatile bool ending;
        private bool gateTaken;
        private NSDictionary deviceAnchors;
        private int lastProgress = -1;
        private volatile bool syncAllowed;
        private long lastMessageTicks;
        private long syncCompletedTicks;

        protected AirTraffSyncTask(AMDevice device, ICollection<TransactionTask> tasks, string dataClass, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.device = device;
            this.tasks = tasks ?? new List<TransactionTask>();
            this.dataClass = dataClass;
            this.fileSystem = device.FileService;
            this.Canceling += delegate (object sender, EventArgs e) { OnCanceling(e); };
        }

        /// <summary>The anchors of the data classes the device sent with "ReadyForSync".</summary>
        protected NSDictionary DeviceAnchors
        {
            get { return deviceAnchors; }
        }

        /// <summary>Called when the task is asked to stop.</summary>
        protected virtual void OnCanceling(EventArgs e)
        {
        }

        /// <summary>
        /// Takes the device's connection for this sync (waiting while another sync of the device
        /// has it).
        /// </summary>
        protected override void OnPreExecute()
        {
            base.OnPreExecute();
            try
            {
                airTraff = device.AirTraff;
            }
            catch (NotSupportedException ex)
            {
                Loger.Write("AirTraff is not supported", ex);
                airTraff = null;
                return;
            }
            while (!IsCancelled)
            {
                if (airTraff.SyncGate.Wait(500))
                {
                    gateTaken = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Ends the sync: the connection is stopped (the next use starts it again), which ends the
        /// reader, and given to the next sync.
        /// </summary>
        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            ending = true;
            AirTraff traff = airTraff;
            if (traff != null && reader != null)
            {
                traff.Stop();
            }
            assetWaiter.End();
            ReleaseWaiters();
            if (gateTaken)
            {
                gateTaken = false;
                traff.SyncGate.Release();
            }
            base.OnCompleted(e);
        }

        #region Device database

        /// <summary>
        /// Repairs the device's media library files when they are damaged (an empty media
        /// database or iTunesPrefs), since the device syncs nothing without them. False when the
        /// repair is needed and did not succeed.
        /// </summary>
        protected bool AutoRepairDB()
        {
            try
            {
                MediaDBRepairHelper helper = new MediaDBRepairHelper(device);
                if (helper.NeedRepair)
                {
                    helper.AutoRepair();
                    return !helper.NeedRepair;
                }
                return true;
            }
            catch (Exception ex)
            {
                Loger.Write("AutoRepairDB error", ex);
                return false;
            }
        }

        #endregion

        #region Messages to the device

        /// <summary>
        /// Starts the connection and the reader, and asks the device for a sync of the data
        /// class; true once the device answers "ReadyForSync" (its anchors are kept in
        /// DeviceAnchors). False when there is no connection, the device refuses or does not
        /// answer in time, or the task is cancelled.
        /// </summary>
        protected bool SendSyncRequest()
        {
            if (airTraff == null || IsCancelled)
            {
                return false;
            }
            try
            {
                if (!airTraff.Started && !airTraff.Start())
                {
                    return false;
                }
            }
            catch (ServiceStartException ex)
            {
                Loger.Write("AirTraff start error", ex);
                return false;
            }
            StartReader();

            NSDictionary hostInfo = new NSDictionary();
            hostInfo.Add("LibraryID", airTraff.LibraryUUID);
            hostInfo.Add("SyncHostName", Environment.MachineName);
            hostInfo.Add("SyncedDataclasses", new NSArray());
            NSDictionary parameters = new NSDictionary();
            parameters.Add("Dataclasses", new NSArray(new string[] { dataClass, "Keybag" }));
            parameters.Add("HostInfo", hostInfo);

            MessageWaiter waiter = Register(ReadyForSyncCommand, SyncFailedCommand);
            try
            {
                if (!airTraff.SendCommand(RequestingSyncCommand, parameters))
                {
                    return false;
                }
                NSDictionary answer = Wait(waiter, ReadyForSyncTimeout);
                if (answer == null || AirTrafficService.GetCommand(answer) != ReadyForSyncCommand)
                {
                    Loger.WriteLine(string.Format("AirTraff sync of {0} not allowed", dataClass), LogLevel.Error);
                    return false;
                }
                NSDictionary p = GetParams(answer);
                deviceAnchors = p == null ? null : p.TryGetDict("DataclassAnchors");
                return true;
            }
            finally
            {
                Unregister(waiter);
            }
        }

        /// <summary>
        /// Tells the device the metadata of the sync is written (anchor: the sync revision); it
        /// then asks for the assets it wants.
        /// </summary>
        protected bool SendMetadataSyncFinished()
        {
            NSDictionary syncTypes = new NSDictionary();
            syncTypes.Add(dataClass, 1);
            NSDictionary anchors = new NSDictionary();
            anchors.Add(dataClass, syncRevision.ToString(System.Globalization.CultureInfo.InvariantCulture));
            NSDictionary parameters = new NSDictionary();
            parameters.Add("SyncTypes", syncTypes);
            parameters.Add("DataclassAnchors", anchors);
            return Send(FinishedSyncingMetadataCommand, parameters);
        }

        /// <summary>Asks the device to stay awake for the sync.</summary>
        protected bool SendPowerAssertion()
        {
            NSDictionary parameters = new NSDictionary();
            parameters.Add("Enabled", true);
            return Send(PowerAssertionCommand, parameters);
        }

        protected bool SendPing()
        {
            return Send(AirTrafficService.PingCommand, null);
        }

        /// <summary>A line of text the device shows while it syncs.</summary>
        protected bool SendStatusMessage(string message)
        {
            NSDictionary parameters = new NSDictionary();
            parameters.Add("Dataclass", dataClass);
            parameters.Add("Message", message ?? string.Empty);
            return Send(StatusMessageCommand, parameters);
        }

        /// <summary>Ends the sync on the device as failed, with the error code.</summary>
        protected bool SendSyncFailed(int errorCode)
        {
            NSDictionary parameters = new NSDictionary();
            parameters.Add("Dataclass", dataClass);
            parameters.Add("ErrorCode", errorCode);
            return Send(SyncFailedCommand, parameters);
        }

        /// <summary>
        /// Tells the device the asset is on it at <paramref name="path"/> (the part is sent when
        /// the manifest gave one).
        /// </summary>
        protected bool SendAssetCompleted(string assetID, int assetParts, string path)
        {
            NSDictionary parameters = AssetParams(assetID, assetParts);
            parameters.Add("AssetPath", path ?? string.Empty);
            return Send(FileCompleteCommand, parameters);
        }

        /// <summary>Tells the device the asset could not be sent.</summary>
        protected bool SendFileError(string assetID, int assetParts, int errorCode)
        {
            NSDictionary parameters = AssetParams(assetID, assetParts);
            parameters.Add("ErrorCode", errorCode);
            return Send(FileErrorCommand, parameters);
        }

        /// <summary>Tells the device how far the upload of the asset is (0..1).</summary>
        protected bool SendFileProgress(string assetID, double progress)
        {
            NSDictionary parameters = AssetParams(assetID, -1);
            parameters.Add("AssetProgress", progress);
            parameters.Add("OverallProgress", progress);
            return Send(FileProgressCommand, parameters);
        }

        private NSDictionary AssetParams(string assetID, int assetParts)
        {
            NSDictionary parameters = new NSDictionary();
            parameters.Add("AssetID", assetID ?? string.Empty);
            parameters.Add("Dataclass", dataClass);
            if (assetParts >= 0)
            {
                parameters.Add("AssetParts", assetParts);
            }
            return parameters;
        }

        private bool Send(string command, NSDictionary parameters)
        {
            AirTraff traff = airTraff;
            if (traff == null || !traff.Started)
            {
                return false;
            }
            try
            {
                return traff.SendCommand(command, parameters);
            }
            catch (Exception ex)
            {
                Loger.Write("AirTraff send " + command + " error", ex);
                return false;
            }
        }

        /// <summary>
        /// Writes a file of the sync into the device's file system (the folder must exist).
        /// </summary>
        protected void SendPlist(AFCFileService fs, string path, byte[] data)
        {
            using (Stream stream = fs.Create(path))
            {
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>Writes the plist, binary, into the device's file system.</summary>
        protected void SendPlist(AFCFileService fs, string path, NSDictionary plist)
        {
            SendPlist(fs, path, plist.ToPlist());
        }

        /// <summary>
        /// Progress of the upload task that raises it: it becomes this task's progress and is
        /// told to the device (FileProgress of the task's asset) whenever the percentage changes.
        /// </summary>
        protected void OnUploadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int percent = Math.Max(0, Math.Min(100, e.ProgressPercentage));
            if (percent == lastProgress)
            {
                return;
            }
            lastProgress = percent;
            TransactionTask task = sender as TransactionTask;
            if (task != null)
            {
                SendFileProgress(task.SyncId, percent / 100d);
            }
        }

        #endregion

        #region Answers of the device

        /// <summary>
        /// A task, started, that completes successfully once the device has allowed syncs
        /// ("SyncAllowed", counted from the start of the connection, since the device may send it
        /// before it is asked for). It fails when the connection ends, when the device ended the
        /// sync some time ago without sending it, or when the device has sent nothing for a long
        /// time, so that waiting for it never blocks the end of the sync for long.
        /// </summary>
        protected IAsyncTask SyncAllowedResponse()
        {
            AsyncTask task = new AsyncTask("SyncAllowed", delegate (AsyncTask t, object state)
            {
                while (!t.IsCancelled)
                {
                    if (syncAllowed)
                    {
                        return true;
                    }
                    if (ending || reader == null || !reader.IsAlive)
                    {
                        return false;
                    }
                    long now = DateTime.UtcNow.Ticks;
                    long completedAt = Interlocked.Read(ref syncCompletedTicks);
                    if (completedAt != 0 && TimeSpan.FromTicks(now - completedAt).TotalMilliseconds > SyncAllowedGrace)
                    {
                        return false;
                    }
                    if (TimeSpan.FromTicks(now - Interlocked.Read(ref lastMessageTicks)).TotalMilliseconds > IdleLimit)
                    {
                        return false;
                    }
                    t.Sleep(200);
                }
                return false;
            }, null, null, null);
            task.Start();
            return task;
        }

        protected IAsyncTask SyncFinishedResponse(SyncCompletedHandler completed)
        {
            return SyncFinishedResponse(completed, null);
        }

        /// <summary>
        /// A task, started, that waits for the device to end the sync: it succeeds on
        /// "SyncFinished", fails on "SyncFailed" (with the device's error code) or when the
        /// connection ends, and is cancelled when cancelled first. While it waits it renews the
        /// power assertion, so the device stays awake for the sync.
        /// </summary>
        protected IAsyncTask SyncFinishedResponse(SyncCompletedHandler completed, object userState)
        {
            MessageWaiter waiter = Register(SyncFinishedCommand, SyncFailedCommand);
            AsyncTask task = new AsyncTask("SyncFinished", delegate (AsyncTask t, object state)
            {
                try
                {
                    NSDictionary message = null;
                    while (message == null && !t.IsCancelled && !waiter.Ended)
                    {
                        message = Wait(waiter, PowerAssertionInterval, t);
                        if (message == null && !t.IsCancelled && !waiter.Ended)
                        {
                            SendPowerAssertion();
                        }
                    }
                    if (message == null)
                    {
                        return false;
                    }
                    if (AirTrafficService.GetCommand(message) == SyncFailedCommand)
                    {
                        NSDictionary p = GetParams(message);
                        t.ErrorCode = p == null ? -1 : p.TryGetValue("ErrorCode", -1);
                        t.ErrorText = "The device failed the sync";
                        return false;
                    }
                    return true;
                }
                finally
                {
                    Unregister(waiter);
                }
            }, null, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// The assets of this data class an "AssetManifest" message asks for, by asset id.
        /// </summary>
        protected Dictionary<string, MediaAssetPart> ParseMediaAssetManifest(NSDictionary assetManifest)
        {
            Dictionary<string, MediaAssetPart> result = new Dictionary<string, MediaAssetPart>();
            NSDictionary p = GetParams(assetManifest);
            NSDictionary manifest = p == null ? null : p.TryGetDict("AssetManifest");
            NSArray assets = manifest == null ? null : manifest.TryGetArray(dataClass, null);
            if (assets != null)
            {
                foreach (object obj in assets)
                {
                    NSDictionary asset = obj as NSDictionary;
                    if (asset == null)
                    {
                        continue;
                    }
                    string assetID = asset.TryGetValue("AssetID", string.Empty);
                    if (string.IsNullOrEmpty(assetID))
                    {
                        continue;
                    }
                    string assetType = asset.TryGetValue("AssetType", string.Empty);
                    bool isDownloadable = asset.TryGetValue("IsDownload", false);
                    int parts = asset.TryGetValue("Variant/AssetParts", -1);
                    result[assetID] = new MediaAssetPart(assetID, assetType, isDownloadable, parts);
                }
            }
            return result;
        }

        /// <summary>The parameters of a message of the device ("Params", or "params").</summary>
        protected static NSDictionary GetParams(NSDictionary message)
        {
            if (message == null)
            {
                return null;
            }
            return message.TryGetDict("Params") ?? message.TryGetDict("params");
        }

        #endregion

        #region Reader

        private void StartReader()
        {
            if (reader != null)
            {
                return;
            }
            ending = false;
            syncAllowed = false;
            Interlocked.Exchange(ref lastMessageTicks, DateTime.UtcNow.Ticks);
            reader = new Thread(ReadMessages);
            reader.IsBackground = true;
            reader.Name = "AirTraff " + dataClass;
            reader.Start();
        }

        /// <summary>
        /// Takes the device's messages until the connection ends: manifests and the end of the
        /// sync go to the asset waiter, and every message to the waiters registered for it.
        /// </summary>
        private void ReadMessages()
        {
            AirTraff traff = airTraff;
            try
            {
                while (!ending && traff.Started)
                {
                    NSDictionary message;
                    if (!traff.ReceiveMessage(out message))
                    {
                        break;
                    }
                    if (message == null)
                    {
                        continue;
                    }
                    Interlocked.Exchange(ref lastMessageTicks, DateTime.UtcNow.Ticks);
                    string command = AirTrafficService.GetCommand(message);
                    if (command == AssetManifestCommand)
                    {
                        assetWaiter.Add(message);
                    }
                    else if (command == SyncFinishedCommand || command == SyncFailedCommand)
                    {
                        assetWaiter.Finish(command == SyncFinishedCommand);
                        Interlocked.Exchange(ref syncCompletedTicks, DateTime.UtcNow.Ticks);
                    }
                    else if (command == SyncAllowedCommand)
                    {
                        syncAllowed = true;
                    }
                    lock (waiters)
                    {
                        foreach (MessageWaiter waiter in waiters)
                        {
                            waiter.Offer(command, message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!ending)
                {
                    Loger.Write("AirTraff read error", ex);
                }
            }
            if (!ending)
            {
                // The connection ended under the sync: it is stopped, so Started tells the
                // sync's loops that nothing more can be sent.
                traff.Stop();
            }
            assetWaiter.End();
            ReleaseWaiters();
        }

        private MessageWaiter Register(params string[] commands)
        {
            MessageWaiter waiter = new MessageWaiter(commands);
            lock (waiters)
            {
                if (ending || (reader != null && !reader.IsAlive))
                {
                    waiter.End();
                }
                waiters.Add(waiter);
            }
            return waiter;
        }

        private void Unregister(MessageWaiter waiter)
        {
            lock (waiters)
            {
                waiters.Remove(waiter);
            }
        }

        private void ReleaseWaiters()
        {
            lock (waiters)
            {
                foreach (MessageWaiter waiter in waiters)
                {
                    waiter.End();
                }
            }
        }

        private NSDictionary Wait(MessageWaiter waiter, int timeout)
        {
            int waited = 0;
            while (!IsCancelled && waited < timeout)
            {
                int slice = Math.Min(500, timeout - waited);
                NSDictionary message = Wait(waiter, slice, this);
                if (message != null || waiter.Ended)
                {
                    return message;
                }
                waited += slice;
            }
            return null;
        }

        private static NSDictionary Wait(MessageWaiter waiter, int timeout, AsyncTask task)
        {
            if (task.IsCancelled)
            {
                return null;
            }
            return waiter.Wait(timeout);
        }

        /// <summary>
        /// Waits for the first message of one of its commands.
        /// </summary>
        private sealed class MessageWaiter
        {
            private readonly string[] commands;
            private readonly ManualResetEvent signal = new ManualResetEvent(false);
            private NSDictionary message;
            private volatile bool ended;

            public MessageWaiter(string[] commands)
            {
                this.commands = commands;
            }

            /// <summary>The connection ended before the message came.</summary>
            public bool Ended
            {
                get { return ended && message == null; }
            }

            public void Offer(string command, NSDictionary received)
            {
                if (message != null)
                {
                    return;
                }
                if (Array.IndexOf(commands, command) >= 0)
                {
                    message = received;
                    signal.Set();
                }
            }

            public void End()
            {
                ended = true;
                signal.Set();
            }

            /// <summary>The message, or null when it did not come in time or the connection ended.</summary>
            public NSDictionary Wait(int timeout)
            {
                signal.WaitOne(timeout);
                return message;
            }
        }

        #endregion

        /// <summary>
        /// The "AssetManifest" messages of the device, in order, and the end of the sync.
        /// </summary>
        protected internal sealed class AssetWaiter
        {
            /// <summary>How long WaitOneAssetManifest waits, so that its callers see a cancel soon.</summary>
            private const int WaitSlice = 1000;

            private readonly Queue<NSDictionary> manifests = new Queue<NSDictionary>();
            private readonly object syncRoot = new object();
            private bool completed;
            private bool finished;

            /// <summary>
            /// The sync is over: the device ended it (finished or failed) or the connection ended;
            /// manifests already received can still be taken.
            /// </summary>
            public bool SyncCompleted
            {
                get
                {
                    lock (syncRoot)
                    {
                        return completed && manifests.Count == 0;
                    }
                }
            }

            /// <summary>The device ended the sync with "SyncFinished".</summary>
            public bool SyncFinished
            {
                get
                {
                    lock (syncRoot)
                    {
                        return finished;
                    }
                }
            }

            internal void Add(NSDictionary manifest)
            {
                lock (syncRoot)
                {
                    manifests.Enqueue(manifest);
                    Monitor.PulseAll(syncRoot);
                }
            }

            internal void Finish(bool success)
            {
                lock (syncRoot)
                {
                    finished = success;
                    completed = true;
                    Monitor.PulseAll(syncRoot);
                }
            }

            internal void End()
            {
                lock (syncRoot)
                {
                    completed = true;
                    Monitor.PulseAll(syncRoot);
                }
            }

            /// <summary>
            /// The next manifest; null when none came within a second or the sync is over.
            /// </summary>
            public NSDictionary WaitOneAssetManifest()
            {
                lock (syncRoot)
                {
                    if (manifests.Count == 0 && !completed)
                    {
                        Monitor.Wait(syncRoot, WaitSlice);
                    }
                    return manifests.Count > 0 ? manifests.Dequeue() : null;
                }
            }
        }
    }
}
