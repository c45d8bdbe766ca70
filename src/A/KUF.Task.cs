/*
 * Reloads the collections of one group into collectionList, marking it state 1 while loading and
 * state 2 or 4 afterwards. After the session step and a HUF loader, ReadCollections reads either
 * every collection or only the group's collections, depending on collectionList.NHB. It then fills
 * each collection with its items.
 */
using System.Collections.Generic;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Protocols;

namespace A
{
	internal sealed class KUF : ITK
	{
		private WXF collectionList;

		private bool forceReload;

		public KUF(WXF collectionList, bool forceReload, ZALRELIN.Device.SyncCompletedHandler completed, object state)
			: base(completed, state)
		{
			this.collectionList = collectionList;
			this.forceReload = forceReload;
			collectionList.SyncState = (ZGK)1;
		}

		protected override bool I(object state)
		{
			bool result = false;
			base.VF = 2;
			// The list is emptied before any other work, so a failed reload leaves it empty.
			collectionList.ListClear();
			NYF device = collectionList.IGB.IGB.PS;
			XYE connection = device.VC;
			AYF group = collectionList.IGB;
			SLF session = device.EC;
			result = session.NHB(this, (YGK)0, 0.9);
			base.ZF();
			HUF loader = new HUF(group.IGB, forceReload, true, null, WZF.I);
			bool loaded = base.UE(loader);
			// If the loader fails, result still holds the session step's value, and that value
			// decides the final state and the return value.
			if (loaded)
			{
				string databasePath = loader.VF;
				string mediaRoot = loader.WF;
				result = ReadCollections(connection, session, group, mediaRoot, databasePath);
			}
			collectionList.SyncState = ((!result) ? ((ZGK)4) : ((ZGK)2));
			return result && base.I(state);
		}

		private bool ReadCollections(XYE connection, SLF session, AYF group, string mediaRoot, string databasePath)
		{
			bool result = false;
			// The AFCDocumentRoot resource is held while reading and released in finally on every
			// path.
			connection.I(AMDeviceResKey.AFCDocumentRoot);
			try
			{
				using (BTF reader = SUF.I(connection, databasePath, false))
				{
					if (reader.I)
					{
						IList<ZVB> collectionRecords;
						if (collectionList.NHB)
						{
							collectionRecords = reader.BB();
						}
						else
						{
							collectionRecords = reader.BB(group);
						}
						using (IEnumerator<ZVB> enumerator = collectionRecords.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								ZVB collectionRecord = enumerator.Current;
								int infoValue = 0;
								// RP takes TB from the session's KQ lookup for the record's AB,
								// and stays 0 when the lookup returns null.
								PZH info = session.KQ.NHB(((WVB)collectionRecord).AB);
								if (info != null)
								{
									infoValue = ((RBI)info).TB;
								}
								XXF collection = new XXF(group, collectionRecord);
								collection.RP = infoValue;
								IList<YVB> itemRecords = reader.CB(collection, mediaRoot, true);
								using (IEnumerator<YVB> itemEnumerator = itemRecords.GetEnumerator())
								{
									while (itemEnumerator.MoveNext())
									{
										YVB itemRecord = itemEnumerator.Current;
										YXF item = new YXF(collection, itemRecord);
										collection.FBB.ListAdd(item);
										item.AU();
									}
								}
								collectionList.ListAdd(collection);
								collection.AU();
								collection.FBB.SyncState = (ZGK)2;
							}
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
