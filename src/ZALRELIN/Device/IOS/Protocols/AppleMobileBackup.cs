/*
 * Starts the AppleMobileBackup.exe helper from the mobile device folder and drives it over a named
 * pipe to back up, restore or change the backup password of one device. Each public method builds
 * a property-list request dictionary, including a signature array that names the keys the request
 * carries, and hands it to Execute. Execute creates and starts an AsyncExecuteBackupTask. That
 * task launches the helper with the pipe name, waits for it to connect and writes the request as
 * one length-prefixed packet. It then reads length-prefixed reply dictionaries until one completes
 * the task or the task is cancelled, passing progress, error code and completion to the caller's
 * handler.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Interop;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    internal static class AppleMobileBackup
    {
        /// <summary>
        /// Asks the helper to back up the device identified by uuid into savepath. The request key
        /// is AMSBackupRequest, and the options dictionary holds only RootDirectory.
        /// </summary>
        public static IAsyncTask2 Backup(string uuid, string savepath, SyncCompletedHandler completed, object userState)
        {
            NSDictionary plist = new NSDictionary();
            // Backup and Restore both send AMSDeviceIdentifierKey as the string "-1". The device
            // itself is named by AMSTargetIdentifierKey.
            plist.Add("AMSDeviceIdentifierKey", "-1");
            NSArray message = new NSArray();
            plist.Add("AMSMessageSignatureKey", message);
            message.Add("AMSDeviceIdentifierKey");
            message.Add("AMSTargetIdentifierKey");
            message.Add("AMSBackupBackupOptionsKey");

            plist.Add("AMSRequestKey", "AMSBackupRequest");
            NSDictionary option = new NSDictionary();
            plist.Add("AMSBackupBackupOptionsKey", option);
            option.Add("RootDirectory", savepath);
            plist.Add("AMSTargetIdentifierKey", uuid);
            return Execute(plist, completed, userState);
        }

        /// <summary>
        /// Restores the backup in savepath onto the same device, because uuid is sent as both the
        /// source and the target identifier. The Password option is added only for a non-empty
        /// password, so a null or empty one sends options with RootDirectory alone.
        /// </summary>
        public static IAsyncTask2 Restore(string uuid, string savepath, string password, SyncCompletedHandler completed, object userState)
        {
            NSDictionary plist = new NSDictionary();
            plist.Add("AMSDeviceIdentifierKey", "-1");
            NSArray message = new NSArray();
            plist.Add("AMSMessageSignatureKey", message);
            message.Add("AMSDeviceIdentifierKey");
            message.Add("AMSTargetIdentifierKey");
            message.Add("AMSSourceTargetIdentifierKey");
            message.Add("AMSBackupApplicationsKey");
            message.Add("AMSRestoreRestoreOptionsKey");

            NSDictionary option = new NSDictionary();
            
            plist.Add("AMSRequestKey", "AMSRestoreWithApplicationsRequest");
            plist.Add("AMSRestoreRestoreOptionsKey", option);
            if (!string.IsNullOrEmpty(password))
            {
                option.Add("Password", password);
            }
            option.Add("RootDirectory", savepath);
            plist.Add("AMSSourceTargetIdentifierKey", uuid);
            plist.Add("AMSTargetIdentifierKey", uuid);
            return Execute(plist, completed, userState);
        }

        /// <summary>
        /// ChangePassword, ClearPassword and AddPassword all send the same AMSChangeBackupPassword
        /// request with an identical signature array. They differ only in which of AMSOldPassword
        /// and AMSPassword they put into the dictionary; this one sets both.
        /// </summary>
        public static IAsyncTask2 ChangePassword(string uuid, string Oldpass, string Newpass, SyncCompletedHandler completed, object userState)
        {
            NSDictionary plist = new NSDictionary();
            NSArray message = new NSArray();
            plist.Add("AMSMessageSignatureKey", message);
            message.Add("AMSTargetIdentifierKey");
            message.Add("AMSOldPassword");
            message.Add("AMSPassword");
            plist.Add("AMSOldPassword", Oldpass);
            plist.Add("AMSPassword", Newpass);
            plist.Add("AMSRequestKey", "AMSChangeBackupPassword");
            plist.Add("AMSTargetIdentifierKey", uuid);
            return Execute(plist, completed, userState);
        }

        /// <summary>
        /// Sets only AMSOldPassword, so the dictionary carries no AMSPassword entry.
        /// </summary>
        public static IAsyncTask2 ClearPassword(string uuid, string Oldpass, SyncCompletedHandler completed, object userState)
        {
            NSDictionary plist = new NSDictionary();
            NSArray message = new NSArray();
            plist.Add("AMSMessageSignatureKey", message);
            message.Add("AMSTargetIdentifierKey");
            message.Add("AMSOldPassword");
            message.Add("AMSPassword");
            plist.Add("AMSOldPassword", Oldpass);
            plist.Add("AMSRequestKey", "AMSChangeBackupPassword");
            plist.Add("AMSTargetIdentifierKey", uuid);
            return Execute(plist, completed, userState);
        }

        /// <summary>
        /// Sets only AMSPassword, so the dictionary carries no AMSOldPassword entry.
        /// </summary>
        public static IAsyncTask2 AddPassword(string uuid, string Newpass, SyncCompletedHandler completed, object userState)
        {
            NSDictionary plist = new NSDictionary();
            NSArray message = new NSArray();
            plist.Add("AMSMessageSignatureKey", message);
            message.Add("AMSTargetIdentifierKey");
            message.Add("AMSOldPassword");
            message.Add("AMSPassword");
            plist.Add("AMSPassword", Newpass);
            plist.Add("AMSRequestKey", "AMSChangeBackupPassword");
            plist.Add("AMSTargetIdentifierKey", uuid);
            return Execute(plist, completed, userState);
        }

        /// <summary>
        /// The returned task is already running, so callers follow it through the completed handler
        /// or the IAsyncTask2 they get back.
        /// </summary>
        static IAsyncTask2 Execute(NSDictionary plist, SyncCompletedHandler completed, object userState)
        {
            AsyncExecuteBackupTask task = new AsyncExecuteBackupTask(plist, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Runs one request against one helper process. The completed handler is attached to the
        /// Completed event here, and the base constructor receives null in its place.
        /// </summary>
        class AsyncExecuteBackupTask : AsyncExecuteProcessTask
        {
            public AsyncExecuteBackupTask(NSDictionary plist, SyncCompletedHandler completed, object userState)
                : base(null, userState)
            {
                this.Completed += completed;
                this.plist = plist;
                // This flag is cleared here; in this class, DoComplete in OnReceivePacket is what
                // ends the task.
                CompletedOnProcessExited = false;
            }

            public void Start()
            {
                // The pipe is created before the process starts, so it exists when the helper
                // tries to connect. The helper is given the pipe's FullName on the command line,
                // not the generated digits.
                pipeName = GenerateRandomPipe();
                stream = new PipeStream(pipeName,
                    PipeDirection.InOut,
                    1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous,
                    1024, 1024);
                pipeName = stream.FullName;
                ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(AppleMobileDevice.MobileDevicePath, "AppleMobileBackup.exe"));
                startInfo.UseShellExecute = false;
                startInfo.Arguments = " --pipe " + pipeName;
                startInfo.CreateNoWindow = true;
                startInfo.WorkingDirectory = AppleMobileDevice.MobileDevicePath;

                // The exchange over the pipe is carried out in OnExecuted below.
                Start(false, startInfo);
            }

            protected override void OnExecuted()
            {
                base.OnExecuted();
                try
                {
                    // Blocks until the helper opens its end of the pipe.
                    stream.WaitForConnection();
                    using (writer = new BinaryWriter(stream))
                    {
                        string data = plist.SaveToXml();
                        ZALRELIN.Common.Loger.Write("Send Packet " + plist.TryGetValue("AMSRequestKey", string.Empty), LogLevel.Verbose);
                        // The packet is a 4-byte little-endian length written by BinaryWriter,
                        // followed by the UTF-8 XML plist and one terminating zero byte. For
                        // example, 250 bytes of XML give a prefix of 251 and 255 bytes sent in
                        // total.
                        int byteCount = Encoding.UTF8.GetByteCount(data);
                        byte[] packet = new byte[byteCount + 1];
                        Encoding.UTF8.GetBytes(data, 0, data.Length, packet, 0);
                        packet[byteCount] = 0;

                        writer.Write(packet.Length);
                        writer.Write(packet, 0, packet.Length);
                        writer.Flush();
                        // Replies are read inside the writer's using block because disposing a
                        // BinaryWriter closes its underlying stream.
                        OnReadPipe();
                    }
                }
                finally
                {
                    // Runs whether reading ended by completion, by cancellation or by an exception
                    // from the reader. In each case the helper gets up to 60 seconds to exit
                    // before CloseProcess(true) is called.
                    stream.Close();
                    stream = null;
                    DelayCloseProcess();
                }
            }

            private void DelayCloseProcess()
            {
                if (!WaitProcessExit(60 * 1000))
                {
                    CloseProcess(true);
                }
            }

            /// <summary>
            /// Handles one reply. An AMSBackupPercentageKey entry reports progress and keeps the
            /// read loop going. An errorCode entry stores the code and completes with failure. Any
            /// other dictionary completes with success. Both values are unboxed as int, so each
            /// must arrive as an integer.
            /// </summary>
            void OnReceivePacket(NSDictionary dict)
            {
                object value;
                if (dict.TryGetValue("AMSBackupPercentageKey", out value))
                {
                    OnProgress((int)value);
                }
                else if (dict.TryGetValue("errorCode", out value))
                {
                    ErrorCode = (int)value;
                    DoComplete(false);
                }
                else
                {
                    DoComplete(true);
                }
            }

            /// <summary>
            /// Each frame is a 4-byte length followed by that many bytes of plist, and frames with
            /// a length of zero or less are skipped. The loop stops only on cancellation or
            /// completion. If the helper closes the pipe first, ReadInt32 throws
            /// EndOfStreamException, which propagates out through OnExecuted's finally block.
            /// </summary>
            void OnReadPipe()
            {
                BinaryReader reader = new BinaryReader(stream);
                while (!IsCancelled && !IsCompleted)
                {
                    int length = reader.ReadInt32();
                    if (length > 0)
                    {
                        byte[] buffer = reader.ReadBytes(length);
                        using (var memory = new MemoryStream(buffer))
                        {
                            NSDictionary dict = NSDictionary.FromStream(memory);
                            ZALRELIN.Common.Loger.Write("Receive Packet " + dict, LogLevel.Verbose);
                            OnReceivePacket(dict);
                        }
                    }
                }
            }

            /// <summary>
            /// Builds a 20-character string of decimal digits from a Random seeded with a new
            /// Guid's hash, so tasks created at the same instant do not share a seed.
            /// </summary>
            string GenerateRandomPipe()
            {
                StringBuilder builder = new StringBuilder(22);
                // Setting Length fills the builder with 20 placeholder characters, which the loop
                // then overwrites by index.
                builder.Length = 20;
                Random r = new Random(Guid.NewGuid().GetHashCode());
                for (int i = 0; i < 20; i++)
                {
                    builder[i] = (char)('0' + r.Next(9));
                }
                return builder.ToString();
            }
                        
            string pipeName;
            NSDictionary plist;
            PipeStream stream;
            /// <summary>
            /// Only used while the request is written; the using block in OnExecuted disposes it.
            /// </summary>
            BinaryWriter writer;
        }
        
    }
}
