using System;
using System.Collections.Generic;
namespace A
{
	internal class UQV : List<CRP>, NRP, ICollection<CRP>, IEnumerable<CRP>, System.Collections.IEnumerable, HIN
	{
		private OJV service;
		private EIN syncState;
		private int syncVersion;
		private KBV musicFolder;

		internal UQV(OJV deviceService)
		{
			this.service = deviceService;
		}
		public XJN I(ZALRELIN.Device.SyncCompletedHandler handler, object syncTag)
		{
			YMN task = JU(handler, syncTag);
			task.PL();
			return task;
		}
		internal YMN JU(ZALRELIN.Device.SyncCompletedHandler handler, object syncTag)
		{
			return new YMN(DAV.I(7561), new OMN(LoadMusicFolder), null, handler, syncTag);
		}
		private bool LoadMusicFolder(YMN task, object state)
		{
			// Clearing first means repeated loads leave exactly one item, while syncVersion keeps
			// counting: after two loads it is 2.
			Clear();
			var item = new KBV(0, DAV.I(7584), RCR.I(DAV.I(7595), DAV.I(7628)), URP.MusicFolder);
			base.Add(item);
			musicFolder = item;
			this.syncState = EIN.Synced;
			this.syncVersion++;
			return true;
		}
		public CRP Z()
		{
			// Items cannot be created through this list.
			throw new NotSupportedException();
		}
		public CRP Z(string itemID)
		{
			throw new NotSupportedException();
		}
		/// <summary>
		/// Matching ignores case, the first match wins, and null is returned when nothing matches.
		/// </summary>
		public CRP UQ(string itemID)
		{
			foreach (CRP current in this)
			{
				if (string.Compare(current.IB, itemID, true) == 0)
				{
					return current;
				}
			}
			return null;
		}
		#region implement DataItemList
		public KBV MusicFolder
		{
			get
			{
				return this.musicFolder;
			}
		}

		public UIN WL
		{
			get
			{
				return UIN.FileList;
			}
		}

		public EIN SyncState
		{
			get
			{
				return this.syncState;
			}
		}

		internal void JU(EIN state)
		{
			this.syncState = state;
		}

		public int SyncVersion
		{
			get
			{
				return this.syncVersion;
			}
		}

		public KIN DL
		{
			get
			{
				return KIN.Folder;
			}
		}
		void NRP.RemoveAt(int index)
		{
			RemoveAt(index);
		}
		CRP NRP.this[int index]
		{
			get
			{
				return base[index];
			}
		}
		#endregion
	}
}
