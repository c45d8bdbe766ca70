using System;
using System.Collections.Generic;

using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The installation_proxy service: lists, looks up, installs, uninstalls and archives apps.
    /// Each command is one plist request; the device answers with plists until one carries
    /// "Status" = "Complete" or an "Error". One command at a time on a connection.
    /// </summary>
    public class InstallationProxyService : Service
    {
        public const string ServiceName = "com.apple.mobile.installation_proxy";

        /// <summary>
        /// Where an .ipa is put over AFC before Install, relative to the AFC root.
        /// </summary>
        public const string StagingDirectory = "/PublicStaging";

        private string lastError;

        public InstallationProxyService(AMDevice device)
            : base(device, ServiceName)
        {
        }

        /// <summary>
        /// The "Error" (and "ErrorDescription") of the last command that failed, or null.
        /// </summary>
        public string LastError
        {
            get { return lastError; }
        }

        /// <summary>
        /// Sends the lookup of one app; the reply, read with ReceivePacket, holds its attributes
        /// under "LookupResult/&lt;appId&gt;" when it is installed.
        /// </summary>
        public bool LookupApp(string appId)
        {
            NSDictionary options = new NSDictionary();
            options.Add("ApplicationType", "Any");
            NSArray ids = new NSArray();
            ids.Add(appId);
            options.Add("BundleIDs", ids);
            return SendCommand("Lookup", null, null, options);
        }

        /// <summary>
        /// Lists the installed apps of one type ("User", "System" or "Any"); apps gets the
        /// attribute dictionary of each. False (with LastError) when the device refused.
        /// </summary>
        public bool Browse(string applicationType, out List<NSDictionary> apps)
        {
            apps = new List<NSDictionary>();
            NSDictionary options = new NSDictionary();
            options.Add("ApplicationType", applicationType);
            if (!SendCommand("Browse", null, null, options))
            {
                return false;
            }

            NSDictionary reply;
            while (ReceiveReply(out reply))
            {
                NSArray list = reply.TryGetArray("CurrentList", null);
                if (list != null)
                {
                    foreach (object app in list)
                    {
                        NSDictionary dict = app as NSDictionary;
                        if (dict != null)
                        {
                            apps.Add(dict);
                        }
                    }
                }

                if (IsComplete(reply))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Installs the package already put at packagePath (under StagingDirectory); progress
        /// gets the device's percentages. True when the device reports it complete.
        /// </summary>
        public bool Install(string packagePath, Action<int> progress)
        {
            return SendCommand("Install", "PackagePath", packagePath, new NSDictionary()) && WaitComplete(progress);
        }

        public bool Uninstall(string appId, Action<int> progress)
        {
            return SendCommand("Uninstall", "ApplicationIdentifier", appId, new NSDictionary()) && WaitComplete(progress);
        }

        /// <summary>
        /// Archives the app (its bundle only) to /ApplicationArchives/&lt;appId&gt;.zip under
        /// the AFC root.
        /// </summary>
        public bool Archive(string appId, Action<int> progress)
        {
            NSDictionary options = new NSDictionary();
            options.Add("ArchiveType", "ApplicationOnly");
            return SendCommand("Archive", "ApplicationIdentifier", appId, options) && WaitComplete(progress);
        }

        private bool SendCommand(string command, string key, string value, NSDictionary options)
        {
            lastError = null;
            NSDictionary request = new NSDictionary();
            request.Add("Command", command);
            if (key != null)
            {
                request.Add(key, value);
            }
            if (options != null)
            {
                request.Add("ClientOptions", options);
            }
            return SendPacket(request);
        }

        /// <summary>
        /// Reads one reply; false when none came or it carries an error.
        /// </summary>
        private bool ReceiveReply(out NSDictionary reply)
        {
            if (!ReceivePacket(out reply) || reply == null)
            {
                lastError = "No reply from " + Name;
                return false;
            }

            string error = reply.TryGetString("Error");
            if (!string.IsNullOrEmpty(error))
            {
                string description = reply.TryGetString("ErrorDescription");
                lastError = string.IsNullOrEmpty(description) ? error : error + ": " + description;
                Loger.WriteLine(string.Format("{0}: {1}", Name, lastError), LogLevel.Error);
                return false;
            }
            return true;
        }

        private static bool IsComplete(NSDictionary reply)
        {
            return string.Equals(reply.TryGetString("Status"), "Complete", StringComparison.Ordinal);
        }

        private bool WaitComplete(Action<int> progress)
        {
            NSDictionary reply;
            while (ReceiveReply(out reply))
            {
                if (IsComplete(reply))
                {
                    return true;
                }

                int percent = reply.TryGetValue("PercentComplete", -1);
                if (percent >= 0 && progress != null)
                {
                    progress(percent);
                }
            }
            return false;
        }
    }
}
