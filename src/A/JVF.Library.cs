/*
 * Loads one device's media database into six fixed categories and the artist, album and genre
 * lists, and writes pending changes back. Z starts a load and LoadMedia rebuilds everything,
 * keeping items flagged local-only (8) or queued (32) across the rebuild. XB chains a reload
 * before SaveAll, which commits through the per-category tasks built in AF. Load state lives in
 * rn: 1 while loading, 2 once loaded or saved, 4 on failure. YB chooses among these paths by mode.
 */
using System;
using MediaData;
using ZALRELIN.Device;
using VirtualFS;
using VirtualFS.Collections;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Extensions;
using ZALRELIN.Device.IOS.Protocols;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Utilities.Localization;
using ZALRELIN.Core.Connections;

namespace A
{
	internal class JVF : SRF, ADI, RXH, NBI, DBI, EHK, CHK, VGK, BHK, VXH
	{
		internal static string[] I;
		// Starts with flag 2 set; LoadMedia sets or clears it from this device's state on every
		// load.
		private AHK capabilities = (AHK)3;
		private MVF categories;
		private RVF artists = new RVF();
		private RVF albums = new RVF();
		private RVF genres = new RVF();

		static JVF()
		{
			var strArray = new string[5];
			strArray[0] = VZF.I(35002);
			strArray[1] = VZF.I(35009);
			strArray[2] = VZF.I(35016);
			strArray[3] = VZF.I(35023);
			strArray[4] = VZF.I(35030);
			I = strArray;
		}

		public JVF(NYF connection) : base(connection)
		{
			categories = new MVF(this);
		}

		public override HXF VDB
		{
			get { return null; }
		}

		/// <summary>
		/// Sets rn to 1 before the task starts, so state already reads as loading when this
		/// returns.
		/// </summary>
		public AGK Z(SyncCompletedHandler completed, object state)
		{
			ITK task = CreateLoadTask(completed, state);
			rn = (ZGK)1;
			task.IB();
			return task;
		}

		/// <summary>
		/// The task is registered with rl.ajv but not started, so XB can queue it ahead of SaveAll.
		/// </summary>
		private ITK CreateLoadTask(SyncCompletedHandler completed, object state)
		{
			ITK task = new ITK(LoadMedia, null, completed, state);
			rl.ajv.I(task);
			return task;
		}

		/// <summary>
		/// Synchronized, so two loads never rebuild the shared lists at the same time.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private bool LoadMedia(ITK task, object state)
		{
			rn = (ZGK)1;
			task.VF = 5;
			if (rl.VC.I.EB)
			{
				capabilities = capabilities | (AHK)2;
			}
			else
			{
				capabilities = capabilities & ~(AHK)2;
			}
			task.VE(rm.Z(null, WZF.I));
			BQF query = new BQF(this, null, WZF.I);
			// When the query fails, every existing category and item stays in place and rn becomes
			// 4.
			if (!task.UE(query))
			{
				VPK.I(ZAG.I(rl.SC.DisplayName, VZF.I(146089)), (UPK)1);
				rn = (ZGK)4;
				return false;
			}
			task.ZF();
			VPK.I(ZAG.I(rl.SC.DisplayName, VZF.I(145936)), (UPK)1);
			// Local-only and queued items exist only in memory, so they are collected by id before
			// the lists are cleared and added back after the database pass. An item with both
			// flags goes into both maps.
			var localItems = new Dictionary<long, LVF>();
			var queuedItems = new Dictionary<long, LVF>();
			foreach (KVF category in categories)
			{
				for (int i = category.HBB.Count - 1; i >= 0; i--)
				{
					LVF item = category.HBB[i] as LVF;
					if ((item.OB & (QXH)8) == (QXH)8)
					{
						// Dictionary.Add throws if two items share an id, and that aborts the load
						// before anything is cleared.
						localItems.Add(item.TB, item);
					}
					if ((item.OB & (QXH)32) == (QXH)32)
					{
						queuedItems.Add(item.TB, item);
					}
				}
			}
			// Everything is cleared only after the surviving items are captured, because clearing
			// first would lose them.
			categories.ListClear();
			task.ZF();
			albums.ListClear();
			artists.ListClear();
			genres.ListClear();
			NHB();
			// Resource key 8 is held for the whole rebuild and released in the finally block, even
			// on an exception.
			rl.VC.I((AMDeviceResKey)8);
			try
			{
				using (XPF database = query.VF)
				{
					var artistIds = new Dictionary<long, string>();
					var albumIds = new Dictionary<long, string>();
					var genreIds = new Dictionary<long, string>();
					MediaCategoryType mediaCategoryType = (MediaCategoryType)6018;
					var records = database.AB(mediaCategoryType);
					ro = database.GB();
					task.ZF();
					var categoriesByType = new Dictionary<MediaCategoryType, KVF>();
					KVF defaultCategory = CreateCategories(categoriesByType);
					foreach (APF.MediaRecord record in records)
					{
						// A record is kept if its media type is 2 or its category is 2 or 4096;
						// every other record is skipped.
						if (record.MediaType != (MediaType)2 && record.Category != (MediaCategoryType)2 && record.Category != (MediaCategoryType)4096)
						{
							continue;
						}
						// Records whose ids match a kept in-memory item are skipped, so the
						// in-memory copy replaces the database row.
						if (queuedItems.ContainsKey(record.Id))
						{
							continue;
						}
						if (localItems.ContainsKey(record.Id))
						{
							continue;
						}
						KVF recordCategory;
						// Category types with no matching built-in category fall back to the first
						// one, of type 2.
						if (!categoriesByType.TryGetValue(record.Category, out recordCategory))
						{
							recordCategory = defaultCategory;
						}
						// The item is built with the category it is listed under as its owner.
						LVF recordItem = new LVF(recordCategory, record);
						recordCategory.HBB.ListAdd(recordItem);
						recordItem.AU();
						// The id maps are filled anew on each load, so within one load each
						// artist, album and genre is listed once.
						AddMetadataItem(record.ArtistId, record.Artist, string.Empty, artistIds, artists, UVF.Z);
						AddMetadataItem(record.AlbumId, record.Album, record.FeedURL, albumIds, albums, UVF.I);
						AddMetadataItem(record.GenreId, record.Genre, string.Empty, genreIds, genres, UVF.AB);
					}
					task.ZF();
					foreach (LVF localItem in localItems.Values)
					{
						// Kept items whose FAB is 1 are dropped instead of re-added.
						if (localItem.FAB == (IWH)1)
						{
							continue;
						}
						KVF localCategory;
						if (!categoriesByType.TryGetValue(localItem.RM, out localCategory))
						{
							localCategory = defaultCategory;
						}
						localCategory.HBB.ListAdd(localItem);
					}
					foreach (LVF queuedItem in queuedItems.Values)
					{
						// An item flagged both local and queued was already added back by the
						// local loop, so it is skipped here to avoid a duplicate.
						if (queuedItem.FAB == (IWH)1 || localItems.ContainsKey(queuedItem.TB))
						{
							continue;
						}
						KVF queuedCategory;
						if (!categoriesByType.TryGetValue(queuedItem.RM, out queuedCategory))
						{
							queuedCategory = defaultCategory;
						}
						queuedCategory.HBB.ListAdd(queuedItem);
					}
					// Accepting changes here marks the freshly loaded tree as unchanged, so a
					// later GetChanges returns only edits made after the load.
					categories.AcceptChanges();
					rn = (ZGK)2;
					((FTB)categories).NHB();
				}
			}
			catch (Exception)
			{
				// The exception is rethrown after marking failure; the finally block still
				// releases the resource and calls OHB.
				rn = (ZGK)4;
				throw;
			}
			finally
			{
				rl.VC.Z((AMDeviceResKey)8);
				OHB();
				if (VPK.I((UPK)2))
				{
					VPK.I(string.Format(VZF.I(145983), rl.SC.DisplayName, NM), (UPK)2);
				}
				VPK.I(ZAG.I(rl.SC.DisplayName, VZF.I(146046)), (UPK)1);
			}
			// True only if the try block reached rn = 2.
			return rn == (ZGK)2;
		}

		/// <summary>
		/// Builds six categories with ids 1 to 6 and media types 2, 128, 256, 512, 1024 and 4096,
		/// all with flags 900. Each one is indexed by type for lookup, and the first, type 2, is
		/// returned as the fallback.
		/// </summary>
		private KVF CreateCategories(Dictionary<MediaCategoryType, KVF> categoriesByType)
		{
			KVF defaultCategory;
			QXH flags = (QXH)900;
			long id = 0L;
			id++;
			string title = BJN.I(VZF.I(146136), VZF.I(35160));
			MediaCategoryType mediaCategoryType = (MediaCategoryType)2;
			KVF category = new KVF(this, id, title, (EYH)1, mediaCategoryType, flags);
			categories.ListAdd(category);
			categoriesByType.Add(category.PEB, category);
			defaultCategory = category;
			id++;
			title = BJN.I(VZF.I(146157), VZF.I(35212));
			mediaCategoryType = (MediaCategoryType)128;
			category = new KVF(this, id, title, (EYH)1, mediaCategoryType, flags);
			categories.ListAdd(category);
			categoriesByType.Add(category.PEB, category);
			id++;
			title = BJN.I(VZF.I(146182), VZF.I(146219));
			mediaCategoryType = (MediaCategoryType)256;
			category = new KVF(this, id, title, (EYH)1, mediaCategoryType, flags);
			categories.ListAdd(category);
			categoriesByType.Add(category.PEB, category);
			id++;
			title = BJN.I(VZF.I(146252), VZF.I(35394));
			mediaCategoryType = (MediaCategoryType)512;
			category = new KVF(this, id, title, (EYH)1, mediaCategoryType, flags);
			categories.ListAdd(category);
			categoriesByType.Add(category.PEB, category);
			id++;
			title = BJN.I(VZF.I(146283), VZF.I(35456));
			mediaCategoryType = (MediaCategoryType)1024;
			category = new KVF(this, id, title, (EYH)1, mediaCategoryType, flags);
			categories.ListAdd(category);
			categoriesByType.Add(category.PEB, category);
			id++;
			title = BJN.I(VZF.I(146306), VZF.I(35518));
			mediaCategoryType = (MediaCategoryType)4096;
			category = new KVF(this, id, title, (EYH)1, mediaCategoryType, flags);
			categories.ListAdd(category);
			categoriesByType.Add(category.PEB, category);
			return defaultCategory;
		}

		/// <summary>
		/// Records with an empty or null name add nothing. The map works as a set (its values stay
		/// null), so only the first name and url seen for an id are kept: two records with artist
		/// id 7 produce one artist entry.
		/// </summary>
		private void AddMetadataItem(long id, string name, string url, Dictionary<long, string> knownIds, RVF list, UVF kind)
		{
			if (!string.IsNullOrEmpty(name))
			{
				if (!knownIds.ContainsKey(id))
				{
					knownIds.Add(id, null);
					AQF aQF = (AQF)0;
					TVF item = new TVF(id, name, kind, aQF, url);
					list.Add(item);
					item.AU();
				}
			}
		}

		public AGK AB(SyncCompletedHandler completed, object state)
		{
			return AB(completed, null, state);
		}

		public AGK AB(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object state)
		{
			ITK task = AF(completed, itemCompleted, state);
			task.IB();
			return task;
		}

		/// <summary>
		/// Groups one sync task per changed category. Nothing is started here; AB and SaveAll
		/// decide when it runs.
		/// </summary>
		public ITK AF(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object state)
		{
			RUK rUK = new RUK(completed, state);
			KVF[] changes = categories.GetChanges();
			for (int i = 0; i < changes.Length; i++)
			{
				KVF category = changes[i];
				rUK.GE.Add(category.AF(itemCompleted, state));
			}
			return rUK;
		}

		/// <summary>
		/// Runs a fresh load and then SaveAll, in that order, so saving works from the state just
		/// read back from the device.
		/// </summary>
		public AGK XB(SyncCompletedHandler completed, object state)
		{
			RUK rUK = new RUK(completed, state);
			rUK.VF(CreateLoadTask(null, WZF.I));
			rUK.VF(new ITK(SaveAll, WZF.I));
			rUK.IB();
			return rUK;
		}

		/// <summary>
		/// Calls GF on every category with a nonzero id, on every item, and on albums and artists.
		/// Genres are not included. It then hands the combined change task to OHB and chains it
		/// onto this task.
		/// </summary>
		private bool SaveAll(ITK task, object state)
		{
			foreach (KVF category in categories)
			{
				if (category.TB != 0L)
				{
					category.GF();
				}
				foreach (BDI item in category.HBB)
				{
					((FWH)item).GF();
				}
			}
			foreach (TVF album in albums)
			{
				album.GF();
			}
			foreach (TVF artist in artists)
			{
				artist.GF();
			}
			ITK saveTask = AF(new SyncCompletedHandler(OnSaveCompleted), null, WZF.I);
			OHB(saveTask);
			return task.VE(saveTask);
		}

		/// <summary>
		/// Only a successful result accepts changes and clears the metadata lists; any other result
		/// sets rn to 4. The category list is notified in both cases.
		/// </summary>
		private void OnSaveCompleted(object sender, SyncCompletedEventArgs args)
		{
			if (args.Result == (IHK)1)
			{
				categories.AcceptChanges();
				artists.Clear();
				albums.Clear();
				genres.Clear();
				rn = (ZGK)2;
			}
			else
			{
				rn = (ZGK)4;
			}
			((FTB)categories).NHB();
		}

		/// <summary>
		/// Mode 1 completes at once. Mode 2 completes at once only when already loaded, and
		/// otherwise loads. Mode 3 reloads and then saves. Any other mode throws.
		/// </summary>
		public AGK YB(OBI mode, SyncCompletedHandler completed, object state)
		{
			switch (mode)
			{
				case (OBI)1:
				{
					return new TTK(true, completed, state);
				}
				case (OBI)2:
				{
					if (rn == (ZGK)2)
					{
						return new TTK(true, completed, state);
					}
					return Z(completed, state);
				}
				case (OBI)3:
				{
					return XB(completed, state);
				}
			}
			throw new ArgumentOutOfRangeException(VZF.I(4948));
		}

		public AGK ZB(OBI mode, SyncCompletedHandler completed, object state)
		{
			return null;
		}

		/// <summary>
		/// Searches the categories in order and returns the first item with that id, or null if
		/// none has it.
		/// </summary>
		public override APF TDB(long id)
		{
			foreach (KVF category in categories)
			{
				APF item = category.HBB.OD(id);
				if (item != null)
				{
					return item;
				}
			}
			return null;
		}

		public EDI MW
		{
			get { return categories; }
		}

		/// <summary>
		/// Items in categories whose Category is 4 are left out of the count.
		/// </summary>
		public int NM
		{
			get
			{
				int num = 0;
				foreach (KVF category in categories)
				{
					if (category.Category == (EYH)4)
					{
						continue;
					}
					num += category.HBB.Count;
				}
				return num;
			}
		}

		public int SyncVersion
		{
			get { return ((FTB)categories).SyncVersion; }
		}

		public AHK CB
		{
			get { return capabilities; }
		}

		public string[] GC
		{
			get { return I; }
		}

		public AXH HC
		{
			get
			{
				return RQI.AB(rl.SC.ScreenSize, (MediaType)2, (TUD)2);
			}
		}

		public RVF TK
		{
			get { return artists; }
		}

		JDI RXH.TK
		{
			get { return artists; }
		}

		public RVF UK
		{
			get { return albums; }
		}

		JDI RXH.UK
		{
			get { return albums; }
		}

		public RVF VK
		{
			get { return genres; }
		}

		JDI RXH.VK
		{
			get { return genres; }
		}

		public override int XE
		{
			get { return 20; }
		}
	}

}
