using System;
using System.IO;
using System.Threading;
using ZALRELIN.Device.IOS.Protocols;

namespace A
{
	internal sealed class HUF : ITK
	{
		private UXF owner;

		private string mediaRoot;

		private string databasePath;

		private bool forceReload;

		private bool fullLoad;

		public string VF => databasePath;

		public string WF => mediaRoot;

		public HUF(UXF owner, bool forceReload, bool fullLoad, ZALRELIN.Device.SyncCompletedHandler completed, object state)
			: base(completed, state)
		{
			this.owner = owner;
			this.forceReload = forceReload;
			this.fullLoad = fullLoad;
		}

		protected override bool I(object state)
		{
			bool result = false;
			object syncRoot = owner.DBB.SyncRoot;
			Monitor.Enter(syncRoot);
			try
			{
				base.VF = 1;
				NYF device = owner.PS;
				XYE connection = device.VC;
				string documentsFolder = VZF.I(5221);
				string remoteFolder;
				SUF.I(connection, documentsFolder, out remoteFolder, out mediaRoot, out databasePath);
				bool isCached = false;
				FileInfo databaseFile = new FileInfo(databasePath);
				if (!forceReload)
				{
					DateTime now = DateTime.Now;
					TimeSpan maxAge = TimeSpan.FromMinutes(10.0);
					isCached = databaseFile.Exists && databaseFile.Length >= 1024 && (OAG.I(NAG.I(now, databaseFile.CreationTime), maxAge) || OAG.I(NAG.I(now, databaseFile.LastWriteTime), maxAge));
				}
				if (!isCached)
				{
					string remotePath = ZOK.I(HVF.I, connection.I);
					TNF download = new TNF(owner.PS, AMDeviceResKey.AFCDocumentRoot, remotePath, null, WZF.I);
					base.UE(download, null, (NHK)0, 1.0);
					owner.ahc = download.VF;
					// Refresh makes the FileInfo re-read the file, so the size check below sees
					// the downloaded copy.
					databaseFile.Refresh();
				}
				result = (databaseFile.Exists && databaseFile.Length >= 1024);
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
			return result;
		}

		private void DeleteDirectory(string path)
		{
			try
			{
				DirectoryInfo directory = new DirectoryInfo(path);
				if (directory.Exists)
				{
					directory.Delete(recursive: true);
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
