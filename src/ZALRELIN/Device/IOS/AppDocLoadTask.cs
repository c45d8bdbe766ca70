/*
 * Builds the list of apps that hold document files, reading them from a device backup. OnWork sets
 * owner.Apps to Syncing and registers an AppDocBackupHandler with the backup manager between
 * BeginUpdate and EndUpdate. It then waits for that handler and runs ParseBackup, and marks the
 * list Synced or Failed from the result. ParseBackup reloads the installed apps for their titles
 * and sandbox names, searches the manifest for AppDomain and AppDomainGroup records, and groups
 * the files that exist into one AppDocumentItem per app id. ParseAppId turns a backup domain into
 * that app id.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
	internal class AppDocLoadTask : AsyncTask
	{
		private AppDocumentManager owner;
		private static readonly string appDomainPrefix = "AppDomain-";
		private static readonly string appDomainGrouipPrefix = "AppDomainGroup-group.";
		private static readonly string appsSandboxPath = "/var/mobile/Containers/Data/Application/";

		/// <summary>
		/// Maps shared group containers, and some app domains, to the bundle id of the app that
		/// owns them. The lookup uses the dictionary's default comparer, so it is case-sensitive
		/// even though the prefix tests in ParseAppId ignore case.
		/// </summary>
		private static readonly Dictionary<string, string> appDomainGroupDict = new Dictionary<string, string>() {
			{ "AppDomainGroup-group.net.whatsapp.WhatsApp.shared", "net.whatsapp.WhatsApp" },
			{ "AppDomainGroup-group.viber.share.container", "com.viber" },
			{ "AppDomainGroup-group.com.linecorp.line", "jp.naver.line" },
			{ "AppDomainGroup-group.com.kik.chat", "com.kik.chat" },
			{ "AppDomain-com.tencent.xin", "com.tencent.xin" },
			{ "AppDomainGroup-group.com.tencent.xin", "com.tencent.xin" },
			{ "AppDomain-com.tencent.mqq", "com.tencent.mqq" },
			{ "AppDomainGroup-group.com.tencent.mqq", "com.tencent.mqq" },
			{ "AppDomain-com.microsoft.Office", "com.microsoft.Office" },
			{ "AppDomainGroup-group.com.microsoft.Office", "com.microsoft.Office" },
			{ "AppDomain-com.adobe.Adobe", "com.adobe.Adobe" },
			{ "AppDomainGroup-group.com.adobe.Adobe", "com.adobe.Adobe" },
		};

		public AppDocLoadTask(AppDocumentManager owner, SyncCompletedHandler completed,
			object userState)
			: base(completed, userState)
		{
			this.owner = owner;
		}

		protected override bool OnWork(object workUserState)
		{
			IOSDevice device = this.owner.Device;

			owner.Apps.SyncState = SyncState.Syncing;

			bool bOk = false;
			AMDevice baseDevice = device.BaseDevice;
			BackupHandler handler = null;
			device.BackupManager.BeginUpdate();
			try
			{
				handler = new AppDocBackupHandler(baseDevice,  owner);
				// The handler returned by CheckAddHandler is the one that is waited on and parsed,
				// not necessarily the instance just created.
				handler = device.BackupManager.CheckAddHandler(handler);
			}
			finally
			{
				device.BackupManager.EndUpdate();
				// Waiting and parsing happen after EndUpdate has closed the update batch.
				bOk = WaitTaskDone(handler, 1d);
				// ParseBackup runs only if the handler finished within the wait, and its result
				// alone then decides success.
				if (bOk) bOk = ParseBackup(baseDevice, handler);
			}

			if (bOk)
			{
				owner.Apps.SyncState = SyncState.Synced;
			} 
			else
			{
				owner.Apps.SyncState = SyncState.Failed;
			}

			return bOk;
		}

		private bool ParseBackup(AMDevice baseDevice, BackupHandler handler)
		{
			// The list is emptied first and rebuilt wholly from the backup, so apps from an
			// earlier run do not linger.
			owner.Apps.ListClear();
			IAsyncTask loadAppTask = owner.Device.AppManager.Applications.Load();
			// Installed apps are loaded inside this task so that titles and sandbox names are
			// available before records are grouped.
			ExecuteTask(loadAppTask, 0.2);

			Dictionary<string, AppDocumentItem> itemDict = new Dictionary<string, AppDocumentItem>();
			Dictionary<string, iOSAppItem> appDict = new Dictionary<string, iOSAppItem>();
			// Apps are keyed by exact package name; apps with an empty name are skipped, and a
			// later app with the same name replaces an earlier one.
			foreach (iOSAppItem item in owner.Device.AppManager.Applications)
			{
				if (!string.IsNullOrEmpty(item.PackageName))
					appDict[item.PackageName] = item;
			}

			Dictionary<string, BackupedFileInfo> backupedFiles = handler.BackupedFiles;
			DeviceBackupStore backup = owner.Device.BackupInfo;
			using (IBackupManifestDB manifestDB = backup.GetManifestDB())
			{
				BackupSearchRole[] backupSearchRoles = new BackupSearchRole[] {
					new BackupSearchRole("AppDomainGroup-", BackupPathMatchType.Prefix, owner.SupportFileExtensions),
					new BackupSearchRole("AppDomain-", BackupPathMatchType.Prefix, owner.SupportFileExtensions)
				};
				foreach (MBFileRecord fileRecord in manifestDB.SearchItems(backupSearchRoles))
				{
					// Records with no length, domains that give no app id, and records whose
					// backup file is missing on disk are all skipped.
					if (fileRecord.FileLength <= 0) continue;
					string appId = ParseAppId(fileRecord.Domain);
					if (string.IsNullOrEmpty(appId)) continue;
					IMutableFileInfo fi = backup.GetBackupFile(fileRecord.FileId);
					if (!fi.Exists) continue;
					AppDocumentItem item;
					// The first kept file of an app creates its item. Title and sandbox come from
					// the installed app if there is one, and the sandbox is then replaced by one
					// taken from the backed-up path when that path lies under the container root.
					if (!itemDict.TryGetValue(appId, out item))
					{
						string sandboxName = string.Empty;
						string appTitle = string.Empty;
						iOSAppItem installedApp;
						if (appDict.TryGetValue(appId, out installedApp))
						{
							appTitle = installedApp.DisplayName;
							sandboxName = installedApp.SandboxName;
						}

						BackupedFileInfo bfi;
						if (backupedFiles.TryGetValue(fileRecord.FileId, out bfi))
						{
							string path = bfi.FileName;
							if (!string.IsNullOrEmpty(path) && path.StartsWith(appsSandboxPath, StringComparison.Ordinal))
							{
								// For "/var/mobile/Containers/Data/Application/" followed by a
								// 36-character folder and "/Documents/a.pdf", this takes exactly
								// those 36 characters as the sandbox name.
								string sandbox = path.Substring(appsSandboxPath.Length, 36);

								// Sandbox GUID 36字节
								sandboxName = sandbox;
							}
						}


						item = new AppDocumentItem(owner, appId, appTitle, sandboxName);
						owner.Apps.Add(item);
						itemDict[appId] = item;
						item.AcceptChanges();
					}
					// Each file keeps its device path from the manifest and the local path of its
					// backed-up copy, with size and times taken from the manifest record.
					AppDocumentFile doc = new AppDocumentFile(item, fileRecord.Path, fi.FullName);
					doc.Size = fileRecord.FileLength;
					doc.AddedTime = fileRecord.TimeCreated;
					doc.ModifiedTime = fileRecord.TimeModified;
					item.Documents.Add(doc);
					doc.AcceptChanges();
				}
			}

			// Apps left with no documents are deleted before the list's changes are accepted.
			foreach (IAppDocumentItem item in owner.Apps)
			{
				if (item.Documents.Count == 0)
				{
					item.Delete();
				}
			}

			owner.Apps.AcceptChanges();

			return true;
		}

		/// <summary>
		/// "AppDomain-com.x.y" gives "com.x.y". A group domain is first looked up in the table, so
		/// "AppDomainGroup-group.com.kik.chat" gives "com.kik.chat"; an unlisted one such as
		/// "AppDomainGroup-group.foo.bar" has the prefix stripped and gives "foo.bar". Any other
		/// domain gives an empty string, which the caller skips.
		/// </summary>
		private string ParseAppId(string domain)
		{
			string appId = string.Empty;
			if (domain.StartsWith(appDomainPrefix, StringComparison.OrdinalIgnoreCase))
			{
				appId = domain.Substring(appDomainPrefix.Length);
			} 
			else if (domain.StartsWith(appDomainGrouipPrefix, StringComparison.OrdinalIgnoreCase))
			{
				string appid;
				if (appDomainGroupDict.TryGetValue(domain, out appid))
				{
					appId = appid;
				}
				else
				{
					appId = domain.Substring(appDomainGrouipPrefix.Length);
				}
			}
			return appId;
		}
	}
}
