/*
 * Drives a backup-service session with an iOS device over the mobile-sync channel of its base
 * class. Starting the service sends a Hello packet that offers protocol versions, then waits for a
 * reply. Each Start method then builds a property-list request and sends it with
 * SendBinaryPacketV2, returning the bool that call gives. Every outgoing request is a two-element
 * array: the "DLMessageProcessMessage" tag and a dictionary whose MessageName picks the operation.
 * Status replies use a four-element "DLMessageStatusResponse" array built by the GetStatusResponse
 * overloads, and static helpers derive backup file names and build a manifest from device
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    public class BackupService : MobileSyncService
    {
        /// <summary>
        /// Service name passed to the base constructor to open the device-side backup service.
        /// </summary>
        public static readonly string ServiceName = "com.apple.mobilebackup2";

        public BackupService(AMDevice device)
            : base(device, ServiceName)
        {
            versionOk = 300;//IOS10 ok
        }

        protected override void OnStarted()
        {
            base.OnStarted();

            // Because && short-circuits, the receive is attempted only after the Hello packet was
            // sent, and ReceiveBinaryPacket is given the same DLMessageProcessMessage tag the
            // Hello packet uses. If either step fails, the service is stopped at once instead of
            // staying started without the exchange.
            var success = SendBinaryPacket(GetHelloPacket()) && ReceiveBinaryPacket("DLMessageProcessMessage");
            if (!success)
            {
                Stop();
            }
        }

        public bool StartBackup(AppleBackupOptions options)
        {
            // The target is the connected device's own UDID, and GetBackupRequestPacket turns the
            // options into a dictionary of flags.
            var requestPacket = GetBackupRequestPacket(this.device.UDID, options);
            return this.SendBinaryPacketV2(requestPacket);
        }

        public bool StartRestore(string password, AppleRestoreOptions options)
        {
            // An empty or null password leaves the Password key out of the request instead of
            // sending an empty value.
            var requestPacket = GetRestoreRequestPacket(this.device.UDID, password, options);
            return this.SendBinaryPacketV2(requestPacket);
        }

        public bool StartChangePassword(string oldPassword, string newPassword)
        {
            var requestPacket = GetChangePasswordRequestPacket(this.device.UDID, oldPassword, newPassword);
            return this.SendBinaryPacketV2(requestPacket);
        }

        public bool StartClearPassword(string password)
        {
            // Clearing is a change to an empty new password, so GetChangePasswordRequestPacket
            // omits NewPassword and sends only OldPassword. For example, StartClearPassword("abc")
            // sends OldPassword "abc" and no NewPassword.
            return StartChangePassword(password, string.Empty);
        }

        public bool StartAddPassword(string password)
        {
            // The mirror case: the empty old password drops OldPassword, so only NewPassword and
            // TargetIdentifier go with the ChangePassword message.
            return StartChangePassword(string.Empty, password);
        }

        public static string GetBackupFileName(string domain, string filePath)
        {
            // Joins domain and path with a single hyphen, encodes the result as UTF-8 and hashes
            // it with SHA-1, passing false for upperCase. Changing the separator or the encoding
            // changes every derived name.
            return HashHelper.ComputeSHA1(domain + "-" + filePath, Encoding.UTF8, false);
        }

        /// <summary>
        /// The backup file id of a device file: the SHA-1 of "domain-relativePath", e.g.
        /// ("HomeDomain", "Library/SMS/sms.db") gives "3d0d7e5fb2ce288813306e4d4636395e047a3d28".
        /// </summary>
        public static string GetBackupFileId(string domain, string relativePath)
        {
            return GetBackupFileName(domain, relativePath);
        }

        private NSPropertyList GetHelloPacket()
        {
            // The offered protocol versions are added as the double values 2.0 and 2.1.
            var versionArray = new NSArray();
            versionArray.Add(2.0);
            versionArray.Add(2.1);

            var messageDictionary = new NSDictionary();
            messageDictionary.Add("MessageName", "Hello");
            messageDictionary.Add("SupportedProtocolVersions", versionArray);

            var packet = new NSArray();
            packet.Add("DLMessageProcessMessage");
            packet.Add(messageDictionary);
            return new NSPropertyList(packet);
        }

        private NSPropertyList GetBackupRequestPacket(string uuid, AppleBackupOptions options)
        {
            var messageOptions = new NSDictionary();
            // Each flag is tested by masking it out of options and comparing the result with the
            // flag itself, which gives one bool per key. All five keys are written, true or false,
            // on every request.
            messageOptions["BackupRestoreSystemFiles"] = (options & AppleBackupOptions.BackupRestoreSystemFiles) == AppleBackupOptions.BackupRestoreSystemFiles;
            messageOptions["BackupPreserveSettings"] = !((options & AppleBackupOptions.BackupPreserveSettings) == AppleBackupOptions.BackupPreserveSettings);
            messageOptions["BackupPreserveCameraRoll"] = (options & AppleBackupOptions.BackupPreserveCameraRoll) == AppleBackupOptions.BackupPreserveCameraRoll;
            messageOptions["ForceFullBackup"] = (options & AppleBackupOptions.ForceFullBackup) == AppleBackupOptions.ForceFullBackup;
            messageOptions["BackupNotifySpringBoard"] = (options & AppleBackupOptions.BackupNotifySpringBoard) == AppleBackupOptions.BackupNotifySpringBoard;

            var messageDictionary = new NSDictionary();
            messageDictionary.Add("MessageName", "Backup");
            if (messageOptions.Count > 0)
            {
                messageDictionary.Add("Options", messageOptions);
            }
            messageDictionary.Add("TargetIdentifier", uuid);

            var packet = new NSArray();
            packet.Add("DLMessageProcessMessage");
            packet.Add(messageDictionary);
            return new NSPropertyList(packet);
        }

        private NSPropertyList GetRestoreRequestPacket(string uuid, string password, AppleRestoreOptions options)
        {
            var messageOptions = new NSDictionary();
            if (!string.IsNullOrEmpty(password))
            {
                messageOptions.Add("Password", password);
            }
            // Two keys are stored inverted: RestoreDontCopyBackup is true when RestoreCopyBackup
            // is not set, and RestorePreserveSettings is true when RestoreSettings is not set. So
            // options with no flags set yield both of these as true and the other four as false.
            messageOptions.Add("RestoreSystemFiles", (options & AppleRestoreOptions.RestoreSystemFiles) == AppleRestoreOptions.RestoreSystemFiles);
            messageOptions.Add("RestoreShouldReboot", (options & AppleRestoreOptions.RestoreShouldReboot) == AppleRestoreOptions.RestoreShouldReboot);
            messageOptions.Add("RestoreDontCopyBackup", !((options & AppleRestoreOptions.RestoreCopyBackup) == AppleRestoreOptions.RestoreCopyBackup));
            messageOptions.Add("RestorePreserveSettings", !((options & AppleRestoreOptions.RestoreSettings) == AppleRestoreOptions.RestoreSettings));
            messageOptions.Add("RemoveItemsNotRestored", (options & AppleRestoreOptions.RemoveItemsNotRestored) == AppleRestoreOptions.RemoveItemsNotRestored);
            messageOptions.Add("RestorePreserveCameraRoll", (options & AppleRestoreOptions.RestorePreserveCameraRoll) == AppleRestoreOptions.RestorePreserveCameraRoll);

            var messageDictionary = new NSDictionary();
            messageDictionary.Add("MessageName", "Restore");
            if (messageOptions.Count > 0)
            {
                messageDictionary.Add("Options", messageOptions);
            }
            // Source and target identifiers are both set to the same UDID passed in from
            // StartRestore.
            messageDictionary.Add("SourceIdentifier", uuid);
            messageDictionary.Add("TargetIdentifier", uuid);

            var packet = new NSArray();
            packet.Add("DLMessageProcessMessage");
            packet.Add(messageDictionary);
            return new NSPropertyList(packet);
        }

        private NSPropertyList GetChangePasswordRequestPacket(string uuid, string oldPassword, string newPassword)
        {
            var messageDictionary = new NSDictionary();
            messageDictionary.Add("MessageName", "ChangePassword");
            // Each password key is added only when its string is non-empty, which is how the add
            // and clear helpers differ from a full change that sends both keys.
            if (!string.IsNullOrEmpty(newPassword))
            {
                messageDictionary.Add("NewPassword", newPassword);
            }
            if(!string.IsNullOrEmpty(oldPassword))
            {
                messageDictionary.Add("OldPassword", oldPassword);
            }
            messageDictionary.Add("TargetIdentifier", uuid);

            var packet = new NSArray();
            packet.Add("DLMessageProcessMessage");
            packet.Add(messageDictionary);
            return new NSPropertyList(packet);
        }

        /// <summary>
        /// Builds the metadata entry for one regular file: its modification time, its byte length
        /// and the fixed type DLFileTypeRegular.
        /// </summary>
        private NSDictionary GetFileDicInfo(DateTime modifytime, long length)
        {
            var entry = new NSDictionary();
            entry.Add("DLFileModificationDate", modifytime);
            entry.Add("DLFileSize", length);
            entry.Add("DLFileType", "DLFileTypeRegular");
            return entry;
        }

        public NSPropertyList GetErrorPacket(System.Collections.Generic.ICollection<string> fileNames, int errorCode, string errorText)
        {
            var entry = new NSDictionary();
            // A zero errorCode is replaced with -6, and an empty or null errorText with "No such
            // file or directory". So GetErrorPacket(names, 0, null) reports -6 with that text for
            // each file.
            entry.Add("DLFileErrorCode", errorCode == 0 ? -6 : errorCode);
            entry.Add("DLFileErrorString",
                !String.IsNullOrEmpty(errorText) ? errorText : "No such file or directory");

            var fileDic = new NSDictionary();
            // Every file name maps to the same entry dictionary instance. A null fileNames makes
            // the foreach throw NullReferenceException.
            foreach (var fileName in fileNames)
            {
                fileDic.Add(fileName, entry);
            }
            // The per-file map becomes the argument of a status response with code -13 and the
            // text "Multi status".
            return GetStatusResponse(-13, "Multi status", fileDic);
        }

        public NSPropertyList GetStatusResponse(int errorCode, string statusText, object argument1)
        {
            var packet = new NSArray();
            packet.Add("DLMessageStatusResponse");
            packet.Add(errorCode);
            // An empty or null statusText is replaced with the "___EmptyParameterString___"
            // placeholder, so the third element is never empty. The result is
            // [DLMessageStatusResponse, errorCode, statusText, argument1].
            if (string.IsNullOrEmpty(statusText))
            {
                statusText = "___EmptyParameterString___";
            }
            packet.Add(statusText);
            packet.Add(argument1);
            return new NSPropertyList(packet);
        }

        public NSPropertyList GetStatusResponse(bool result)
        {
            // true maps to code 0 with the placeholder text and an empty dictionary. false maps to
            // code -1 with the text "Error" and an empty dictionary.
            if (result)
            {
                return GetStatusResponse();
            }
            else
            {
                return GetStatusResponse(-1, "Error", new NSDictionary());
            }
        }

        public NSPropertyList GetStatusResponse(object argument1)
        {
            return GetStatusResponse(0, "___EmptyParameterString___", argument1);
        }

        public NSPropertyList GetStatusResponse()
        {
            return GetStatusResponse(new NSDictionary());
        }

        /// <summary>
        /// Static because it reads only the passed device's properties and never uses the service
        /// connection.
        /// </summary>
        public static NSPropertyList GetManifestPlist(AMDevice device)
        {
            // This Base64 text is decoded by Convert.FromBase64String further down and stored as
            // raw bytes under BackupKeyBag on every call.
            string emptyKeyBagText = "VkVSUwAAAAQAAAADVFlQRQAAAAQAAAABVVVJRAAAABA3inHV9cdF3IvQHNRXYGWwSE1DSwAAACgAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAV1JBUAAAAAQAAAAAU0FMVAAAABQlcERi6tJpifVFj0kF9CHEpa61RklURVIAAAAEAAAnEFVVSUQAAAAQM304zYbSTmyv6+q1OzQKXkNMQVMAAAAEAAAAC1dSQVAAAAAEAAAAA0tUWVAAAAAEAAAAAFdQS1kAAAAoVkEkJkpH1gU6UACDhsZyvwAFVAMHJrpE8oTzYJ8wz+gWwFA0Qi1TFFVVSUQAAAAQBySNuI3OS8uUmXC1OweJiUNMQVMAAAAEAAAACldSQVAAAAAEAAAAA0tUWVAAAAAEAAAAAFdQS1kAAAAovT15SeSvXLhHZ0G/dIswGk68WjbL5qm1Tq5gxYcNY8YNWNYwoBtFT1VVSUQAAAAQCXNFRRtRTIu4AvWgs4DXVENMQVMAAAAEAAAACVdSQVAAAAAEAAAAA0tUWVAAAAAEAAAAAFdQS1kAAAAogpfe0FNVV02SWH21P7t/K3EKtde/zcliy0AhOdaUuwM4xOE3HsbQG1VVSUQAAAAQjth+7XsbTtqOEOOaAmB2UUNMQVMAAAAEAAAACFdSQVAAAAAEAAAAA0tUWVAAAAAEAAAAAFdQS1kAAAAoX+QmShPZUGn9EeakfiYNLSd0fTZKiTQ+0BNbd5Lm2qi4A+n89e8ncFVVSUQAAAAQzIJAaF87SY6mVfgXSL7dUkNMQVMAAAAEAAAAB1dSQVAAAAAEAAAAA0tUWVAAAAAEAAAAAFdQS1kAAAAo7HkdWdEvgvgNfm7hVjncZJHJSFVyKPXfkz9nZKpB6IodmvkURrBw8lVVSUQAAAAQRJwq/oevQPm30SGJSMg8JUNMQVMAAAAEAAAABldSQVAAAAAEAAAAA0tUWVAAAAAEAAAAAFdQS1kAAAAoRFKLUVKWM5oFimCR/fc0rK+oQCniuP/ubg0T/OuGQt47t83gHMWb4FVVSUQAAAAQuZ4e7mwYSaqESNr5RFZg10NMQVMAAAAEAAAABVdSQVAAAAAEAAAAA0tUWVAAAAAEAAAAAFdQS1kAAAAosG+sKCJMVQNPb65BG3cSEtLankhg6ZKNvluQ/xQ1an59OkN1EA5JDlVVSUQAAAAQQVc69M4SQOKhY0YW8pJ2LENMQVMAAAAEAAAABFdSQVAAAAAEAAAAAktUWVAAAAAEAAAAAFdQS1kAAAAodfjViaYeYP6ATsyNQZ2kAnq0VuFZoOIFiiz+Y9mUaAB+GPAbDNtM31VVSUQAAAAQUNVQg1WgRGO3+9wkNpkblkNMQVMAAAAEAAAAA1dSQVAAAAAEAAAAAktUWVAAAAAEAAAAAFdQS1kAAAAoB2WgXif6XPOmqf76Zv0lYrJ9CSIsrAUM00Wo2stYGVMEuUF8aY83ClVVSUQAAAAQp8mg/NjzTl+N4RTN2Js6TkNMQVMAAAAEAAAAAldSQVAAAAAEAAAAAktUWVAAAAAEAAAAAFdQS1kAAAAo9uqlzbojfNDoT1gU7rpbPLj7+xycZ+IJiFqwyWa9R6e54HvMOqznUFVVSUQAAAAQlT2QXhW+R3uwu0/fcjX22kNMQVMAAAAEAAAAAVdSQVAAAAAEAAAAAktUWVAAAAAEAAAAAFdQS1kAAAAo1ckh/fHntDXbmX9tN6O0r7MVNKth2HtWCTY+R9cFGI4Y4IGoUQeuSQ==";
            // All six accessibility flags are written as false.
            var accessibilityDic = new NSDictionary();
            accessibilityDic.Add("ClosedCaptioningEnabledByiTunes", false);
            accessibilityDic.Add("InvertDisplayEnabledByiTunes", false);
            accessibilityDic.Add("MonoAudioEnabledByiTunes", false);
            accessibilityDic.Add("SpeakAutoCorrectionsEnabledByiTunes", false);
            accessibilityDic.Add("VoiceOverTouchEnabledByiTunes", false);
            accessibilityDic.Add("ZoomTouchEnabledByiTunes", false);

            var noteDic = new NSDictionary();
            noteDic.Add("AccountNames", new NSArray());
            noteDic.Add("Sources", new NSArray());
            var calendarsDic = new NSDictionary();
            calendarsDic.Add("AccountNames", new NSArray());
            calendarsDic.Add("Sources", new NSArray());
            var dataSyncDic = new NSDictionary();
            dataSyncDic.Add("Calendars", calendarsDic);
            dataSyncDic.Add("Notes", noteDic);

            // These four dictionaries stay empty and are stored under their Lockdown keys as empty
            // entries.
            var mobileDeviceCrashCopyDic = new NSDictionary();
            var terminalFlashrDic = new NSDictionary();
            var iTunesAccessoriesDic = new NSDictionary();
            var wirelessLockdownDic = new NSDictionary();

            var lockdownDic = new NSDictionary();
            // BuildVersion comes from device.OSVersion, while ProductVersion is the string form of
            // device.ProductVersion, so the two values come from separate device properties.
            lockdownDic.Add("BuildVersion", device.OSVersion.Build);
            lockdownDic.Add("DeviceName", device.DeviceName);
            lockdownDic.Add("ProductType", device.ProductType);
            lockdownDic.Add("ProductVersion", device.ProductVersion.ToString());
            lockdownDic.Add("SerialNumber", device.SerialNumber);
            lockdownDic.Add("UniqueDeviceID", device.UDID);
            lockdownDic.Add("com.apple.Accessibility", accessibilityDic);
            lockdownDic.Add("com.apple.MobileDeviceCrashCopy", mobileDeviceCrashCopyDic);
            lockdownDic.Add("com.apple.TerminalFlashr", terminalFlashrDic);
            lockdownDic.Add("com.apple.mobile.data_sync", dataSyncDic);
            lockdownDic.Add("com.apple.mobile.iTunes.accessories", iTunesAccessoriesDic);
            lockdownDic.Add("com.apple.mobile.wireless_lockdown", wirelessLockdownDic);

            var manifestPlist = new NSDictionary();
            manifestPlist.Add("BackupKeyBag", Convert.FromBase64String(emptyKeyBagText));
            // Date uses the local time at the moment of the call, so two manifests built for the
            // same device differ in this field.
            manifestPlist.Add("Date", DateTime.Now);
            manifestPlist.Add("IsEncrypted", false);
            manifestPlist.Add("Lockdown", lockdownDic);
            manifestPlist.Add("SystemDomainsVersion", "12.0");
            manifestPlist.Add("Version", "9.0");
            // IsEncrypted is fixed to false while WasPasscodeSet follows device.PasswordProtected,
            // so a passcode-protected device still yields IsEncrypted false.
            manifestPlist.Add("WasPasscodeSet", device.PasswordProtected);
            return new NSPropertyList(manifestPlist);
        }
    }
}
