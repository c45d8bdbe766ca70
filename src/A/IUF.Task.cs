/*
 * Fills in only the library statistics. After the session step, a HUF subtask makes the database
 * available, and ReadStatistics then stores the item count and total size in library.WO.
 */
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Protocols;

namespace A
{
	internal sealed class IUF : ITK
	{
		private VXF library;

		private bool forceReload;

		public IUF(VXF library, bool forceReload, ZALRELIN.Device.SyncCompletedHandler completed, object state)
			: base(completed, state)
		{
			this.library = library;
			this.forceReload = forceReload;
		}

		protected override bool I(object state)
		{
			bool result = false;
			NYF device = library.IGB.PS;
			XYE connection = device.VC;
			SLF session = device.EC;
			result = session.NHB(this, (YGK)0, 0.9);
			if (!result)
			{
				return false;
			}
			bool loaded = true;
			HUF loader = new HUF(library.IGB, forceReload, false, null, WZF.I);
			// The loader runs with base.XF minus 0.1, and ReadStatistics later reports base.XF
			// through IC.
			loaded = base.UE(loader, null, (NHK)0, base.XF - 0.1);
			if (loaded)
			{
				string databasePath = loader.VF;
				string mediaRoot = loader.WF;
				result = ReadStatistics(connection, mediaRoot, databasePath, base.XF);
			}
			return result;
		}

		private bool ReadStatistics(XYE connection, string mediaRoot, string databasePath, double progress)
		{
			bool result = false;
			// The AFCDocumentRoot resource taken here is released in the finally block, so it is
			// released even when reading throws.
			connection.I(AMDeviceResKey.AFCDocumentRoot);
			try
			{
				using (BTF reader = SUF.I(connection, databasePath, false))
				{
					if (reader.I)
					{
						int itemCount = reader.Z();
						long totalSize = reader.IB();
						DYF statistics = library.WO;
						statistics.Z = itemCount;
						statistics.I = totalSize;
						statistics.CB = false;
						base.IC(progress);
						result = true;
					}
				}
				return result;
			}
			finally
			{
				connection.Z(AMDeviceResKey.AFCDocumentRoot);
			}
		}
	}
}
