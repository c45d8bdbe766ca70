/*
 * Writes a com.apple.purplebuddy.plist into the backup's HomeDomain Library/Preferences and
 * records it, only for devices at version 10 or later. OnWork first reads Language and Locale from
 * the device's international settings and derives a two-letter region. It then builds the plist
 * and registers directory and file records. The plist starts from the device's PurpleBuddy
 * dictionary with setup flags forced to true. If reading that dictionary fails before it is
 * assigned, a dictionary is built from the fields gathered earlier.
 */
using ZALRELIN.Serialization;
using System;
using ZALRELIN.Common;
using System.Globalization;
using System.IO;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The three string fields start null. They stay null when no session or no international
    /// dictionary is available, and the built plist then carries those nulls.
    /// </summary>
    internal class PurplebuddyMbdbBuildTask : MbdbBuildTask
    {
        /// <summary>
        /// TwoLetterRegionName
        /// </summary>
        private string TwoLetterRegionName;

        /// <summary>
        /// Language
        /// </summary>
        private string Language;

        /// <summary>
        /// Locale
        /// </summary>
        private string Locale;

        /// <summary>
        /// PurplebuddyMbdbBuildTask
        /// </summary>
        /// <param name="device"></param>
        /// <param name="localsource"></param>
        /// <param name="storage"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        public PurplebuddyMbdbBuildTask(IOSDevice device, IMutableDirectoryInfo localsource, IMutableDirectoryInfo storage, SyncCompletedHandler completed, object userState) : base(device, localsource, storage, completed, userState)
        {

        }

        /// <summary>
        /// OnWork
        /// </summary>
        /// <param name="workUserState"></param>
        /// <returns></returns>
        protected override bool OnWork(object workUserState)
        {
            // Versions before 10 write nothing but still report success.
            if (device.BaseDevice!.Info.ProductVersion.Major >= 10)
            {
                GetDeviceInfo();
                UpdatePurplebuddyRecord();
            }
            return true;
        }

        private void GetDeviceInfo()
        {
            NSDictionary? dict = null;
            // The session is disposed right after the read. A null session leaves dict null and
            // the fields unset.
            using (var session = device.BaseDevice.NewSession)
            {
                if (session != null)
                {
                    dict = session.GetDictValue("com.apple.international");
                }
            }

            if (dict != null)
            {
                // A missing key yields an empty string rather than null.
                Language = dict.TryGetValue("Language", String.Empty);
                Locale = dict.TryGetValue("Locale", String.Empty);

                //e.g.zh-Hans - CN;  fr - FR; zh-Hant-HK; zh-Hans-HK 这样的
                if (!string.IsNullOrEmpty(Locale))
                {
                    string? s = string.Empty;
                    try
                    {
                        // The region is taken from the text after the last '-' or '_'. For
                        // example, "fr_FR" gives "FR", and "zh-Hans-CN" gives "CN".
                        int index = Locale.LastIndexOfAny(new char[] { '-', '_' });
                        // If there is no separator, or it is the first character, s stays empty,
                        // and the region falls back to the host machine's region. A trailing
                        // separator, as in "en_", also leaves s empty.
                        if (index > 0)
                        {
                            s = Locale.Substring(index + 1, Locale.Length - index - 1);
                        }
                    }
                    catch (Exception)
                    {
                        //ignore
                    }

                    if (!string.IsNullOrEmpty(s))
                    {
                        try
                        {
                            // RegionInfo throws for names it does not recognise. The catch logs
                            // the error, and TwoLetterRegionName is left unset.
                            var r = new System.Globalization.RegionInfo(s);
                            if (r != null)
                            {
                                TwoLetterRegionName = r.TwoLetterISORegionName;
                            }
                            else
                            {
                                TwoLetterRegionName = s;
                            }
                        }
                        catch (Exception ex)
                        {
                            Loger.WriteLine("Parse RegionInfo Error: ", ex);
                        }
                    }
                    else
                    {
                        // This region comes from the machine running the code, not from the
                        // device.
                        TwoLetterRegionName = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
                    }
                }
            }
        }

        private void UpdatePurplebuddyRecord()
        {
            string domain = "HomeDomain";
            AddDirRecord(domain, string.Empty, null, MbdbProtectionClass.Unprotected, 16841);
            AddDirRecord(domain, "Library", null, MbdbProtectionClass.Unprotected, 16841);
            AddDirRecord(domain, "Library/Preferences", null, MbdbProtectionClass.Complete, 16832);

            // The file path is resolved in the local source folder through the device's backup
            // path mapping.
            var fileInfo = localsource.GetFile(device.BaseDevice.GetBackupFilePath(domain, "Library/Preferences/com.apple.purplebuddy.plist"));
            // Unlike the kvs task, the plist is always rewritten, even if it already exists.
            CreatePurplebuddyFile(fileInfo);
            // Refreshing lets AddFileRecord's Exists checks see the file just written.
            fileInfo.Refresh();
            AddFileRecord(domain, "Library/Preferences/com.apple.purplebuddy.plist", fileInfo, MbdbProtectionClass.Complete, true, 33152);
        }

        /// <summary>
        /// CreatePurplebuddyFile
        /// </summary>
        /// <param name="fileInfo"></param>
        private void CreatePurplebuddyFile(IMutableFileInfo fileInfo)
        {
            //ios13 restore missing records
            NSDictionary? buddyDict = null;
            try
            {
                // If this returns null, the indexer below throws and the catch leaves buddyDict
                // null, so the built dictionary is used. If a later line throws, the partly
                // updated device dictionary is saved instead.
                buddyDict = device.BaseDevice.GetDictValueWithSession("com.apple.PurpleBuddy");
                buddyDict["AssistantPresented"] = true;
                buddyDict["RestoreChoice"] = true;
                buddyDict["SetupDone"] = true;
                buddyDict["SetupFinishedAllSteps"] = true;
                // An existing SetupLastExit from the device is kept, and only a missing one is set
                // to the local time.
                if (!buddyDict.ContainsKey("SetupLastExit"))
                {
                    buddyDict["SetupLastExit"] = DateTime.Now;
                }
                buddyDict["SetupState"] = "SetupUsingAssistant";
                // The stored value is the major version number alone, for example 13 for 13.x.
                buddyDict["SetupVersion"] = device.BaseDevice.Info.ProductVersion.Major;
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
            }

            // The fallback is built from scratch only when reading from the device failed. Here a
            // null TwoLetterRegionName leaves the countries list empty, and a null Language or
            // Locale is added as a null value.
            if (buddyDict == null)
            {
                buddyDict = new NSDictionary();
                buddyDict.Add("AppleIDPB10Presented", true);
                buddyDict.Add("AssistantPHSOffered", true);
                buddyDict.Add("AssistantPresented", true);

                NSDictionary dict1 = new NSDictionary();
                buddyDict.Add("GuessedCountry", dict1);

                dict1.Add("at", DateTime.Now);
                NSArray list1 = new NSArray();
                dict1.Add("countries", list1);
                if (!string.IsNullOrEmpty(TwoLetterRegionName))
                {
                    // ToUpper uses the current culture.
                    list1.Add(TwoLetterRegionName.ToUpper());
                }

                buddyDict.Add("Language", Language);
                buddyDict.Add("Locale", Locale);
                buddyDict["RestoreChoice"] = true;
                buddyDict["SetupDone"] = true;
                buddyDict["SetupFinishedAllSteps"] = true;
                buddyDict["SetupLastExit"] = DateTime.Now;
                buddyDict.Add("SetupState", "SetupUsingAssistant");
                buddyDict["SetupVersion"] = device.BaseDevice.Info.ProductVersion.Major;
                buddyDict["TrueTonePresented"] = true;
                buddyDict["WebKitAcceleratedDrawingEnabled"] = false;

                NSArray list = new NSArray();
                // The sentinel array holds two elements: the current local time, then 0.
                buddyDict["lastPrepareLaunchSentinel"] = list;
                list.Add(DateTime.Now);
                list.Add(0);
            }

            // Create gives a stream for the file, and the dictionary is written to it as a binary
            // property list.
            using (var outStream = fileInfo.Create())
            {
                buddyDict.Save(outStream, NSPropertyListFormat.Binary);
            }
        }
    }
}
