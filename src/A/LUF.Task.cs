/*
 * Reloads the items of one collection into itemList, reading them from the media database after
 * the session step and a HUF loader.
 */
using System.Collections.Generic;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Protocols;

namespace A
{
	internal sealed class LUF : ITK
	{
		private ZXF itemList;

		private bool forceReload;

		public LUF(ZXF itemList, bool forceReload, ZALRELIN.Device.SyncCompletedHandler completed, object state)
			: base(completed, state)
		{
			this.itemList = itemList;
			this.forceReload = forceReload;
			itemList.SyncState = (ZGK)1;
		}

		protected override bool I(object state)
		{
			bool result = false;
			base.VF = 2;
			// The list is cleared before loading, so any failure leaves it empty.
			itemList.ListClear();
			NYF device = itemList.NHB.NHB.IGB.PS;
			XYE connection = device.VC;
			XXF collection = itemList.NHB;
			base.ZF();
			result = device.EC.NHB(this, (YGK)0, 0.9);
			HUF loader = new HUF(collection.NHB.IGB, forceReload, true, null, WZF.I);
			bool loaded = base.UE(loader);
			if (loaded)
			{
				base.ZF();
				string databasePath = loader.VF;
				string mediaRoot = loader.WF;
				using (BTF reader = SUF.I(connection, databasePath, false))
				{
					// An unreadable database sets state 4. If the loader itself fails, the state
					// stays at 1, as the constructor set it, and result keeps the session step's
					// value.
					if (reader.I)
					{
						IList<YVB> itemRecords = reader.CB(collection, mediaRoot, true);
						using (IEnumerator<YVB> enumerator = itemRecords.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								YVB itemRecord = enumerator.Current;
								YXF item = new YXF(collection, itemRecord);
								itemList.ListAdd(item);
								item.AU();
							}
						}
						itemList.SyncState = (ZGK)2;
						result = true;
					}
					else
					{
						itemList.SyncState = (ZGK)4;
					}
				}
			}
			return result && base.I(state);
		}
	}
}
