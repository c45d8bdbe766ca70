using System.Collections.Generic;
using System.Threading;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Protocols;

namespace A
{
	internal sealed class JUF : ITK
	{
		private VXF library;

		private bool forceReload;

		public JUF(VXF library, bool forceReload, ZALRELIN.Device.SyncCompletedHandler completed, object state)
			: base(completed, state)
		{
			this.library = library;
			this.forceReload = forceReload;
			library.SyncState = (ZGK)1;
		}

		protected override bool I(object state)
		{
			bool result = false;
			NYF device = library.IGB.PS;
			XYE connection = device.VC;
			object syncRoot = device.KB.DBB.SyncRoot;
			Monitor.Enter(syncRoot);
			try
			{
				if (library.SyncState == (ZGK)2)
				{
					return true;
				}
				library.ListClear();
				SLF session = device.EC;
				result = session.NHB(this, (YGK)0, 0.7);
				if (!result)
				{
					library.SyncState = (ZGK)4;
					return false;
				}
				bool loaded = true;
				HUF loader = new HUF(library.IGB, forceReload, true, null, WZF.I);
				loaded = base.UE(loader, null, (NHK)0, base.XF - 0.2);
				result = loaded;
				if (loaded)
				{
					string databasePath = loader.VF;
					string mediaRoot = loader.WF;
					result = ReadLibrary(connection, mediaRoot, databasePath, base.XF);
				}
				library.SyncState = ((!result) ? ((ZGK)4) : ((ZGK)2));
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
			// The base step runs only after a successful load; the early return for state 2 skips
			// it.
			return result && base.I(state);
		}

		private bool ReadLibrary(XYE connection, string mediaRoot, string databasePath, double progress)
		{
			bool result = false;
			connection.I(AMDeviceResKey.AFCDocumentRoot);
			try
			{
				using (BTF reader = SUF.I(connection, databasePath, false))
				{
					if (reader.I)
					{
						bool isNewCache = false;
						IList<string> pathCache = library.IGB.ahc;
						if (pathCache == null)
						{
							isNewCache = true;
							pathCache = new List<string>();
						}
						else
						{
							isNewCache = (pathCache.Count == 0);
						}
						int itemCount = reader.Z();
						long totalSize = reader.IB();
						DYF statistics = library.WO;
						statistics.Z = itemCount;
						statistics.I = totalSize;
						statistics.CB = false;
						// Two reports of 0.05 times progress come first. Then 0.1 is taken off,
						// and the step share is computed over one unit per item plus two per
						// group. With progress 0.5, 100 items and 5 groups, 0.025 is reported
						// twice and step is 0.4 / 110, about 0.0036.
						base.IC(0.05 * progress);
						IList<AWB> groupRecords = reader.AB();
						base.IC(0.05 * progress);
						progress -= 0.1;
						double step = progress / (itemCount + groupRecords.Count * 2);
						foreach (AWB groupRecord in groupRecords)
						{
							AYF group = new AYF(library.IGB, groupRecord);
							IList<ZVB> collectionRecords = reader.BB(group);
							base.IC(step);
							foreach (ZVB collectionRecord in collectionRecords)
							{
								XXF collection = new XXF(group, collectionRecord);
								IList<YVB> itemRecords = reader.CB(collection, mediaRoot, true);
								using (IEnumerator<YVB> enumerator = itemRecords.GetEnumerator())
								{
									while (enumerator.MoveNext())
									{
										YVB itemRecord = enumerator.Current;
										YXF item = new YXF(collection, itemRecord);
										// Items go into the collection before the collection joins
										// its group, and each child list is marked state 2 once it
										// is filled.
										collection.FBB.ListAdd(item);
										item.AU();
										if (isNewCache)
										{
											pathCache.Add(item.LB);
										}
									}
								}
								group.HBB.ListAdd(collection);
								collection.AU();
								collection.FBB.SyncState = (ZGK)2;
								base.IC(step);
							}
							library.ListAdd(group);
							group.AU();
							group.HBB.SyncState = (ZGK)2;
							base.IC(step);
						}
						if (isNewCache)
						{
							library.IGB.ahc = pathCache;
						}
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
