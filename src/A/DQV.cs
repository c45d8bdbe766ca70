/*
 * Makes sure a local copy of the calendar database exists. It downloads the file when forced, when
 * it is missing, or when its age checks fail. It succeeds only if the file then holds at least
 * 1024 bytes.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
namespace A
{
	internal class DQV : UWV
	{
		private bool forceDownload;
		public DQV(AWV owner, bool forceDownload, ZALRELIN.Device.SyncCompletedHandler callback, object state) : base(owner, callback, state)
		{
			this.forceDownload = forceDownload;
		}
		protected override bool I(object state)
		{
			bool download = forceDownload;
			System.IO.FileInfo
				
				file = new System.IO.FileInfo(DatabasePath);

			if (!forceDownload)
			{
				if (file.Exists)
				{
					TimeSpan
						
						maxAge = new TimeSpan(0, 10, 0);

					DateTime
						
						now = DateTime.Now;

					// An existing file is reused when either QTV check passes: one on its age
					// since creation, one on its age since last write, each against the ten-minute
					// limit. Otherwise it is downloaded again.
					download = !(QTV.I(WTV.I(now, file.CreationTime), maxAge) || QTV.I(WTV.I(now, file.LastWriteTime), maxAge));
				}
				else
				{
					download = true;
				}
			}
			
			if (download)
			{
				JVL
					
					connection = Owner.Device.ZW;

				string
					
					target = KEN.I(BIV.I, connection.I);

				KWL
					
					transfer = new KWL(connection, AMDeviceResKey.Download, target, null, OAV.I);

				NB(transfer, (string) null, IAN.EstimatingRemainTime, 1d);
				// FileInfo caches Exists and Length from before the transfer, so it must be
				// refreshed before the size check.
				file.Refresh();
			}
				
			// Requiring at least 1024 bytes makes an empty or truncated download count as failure.
			return file.Exists && file.Length >= 1024;
		}
	}
}
