/*
 * Loads a device's media library into memory and writes changes back to it. Load rebuilds the
 * media-item list and three group lists from records read through BQF and XPF, and keeps items
 * from the previous list whose OB flags carry bit 8 or 32. AF removes groups no live item points
 * to, then passes each changed item, playlist and group to rm.I and finishes with VE. XB chains a
 * load with Rebuild, which calls GF on everything before sending it and, on success, accepts
 * changes and empties the group lists. The rn field moves to Loading, then to Loaded or Failed,
 * and callers read it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using ZALRELIN = WPTab.Multimedia;

namespace A
{
	internal class TRF : SRF, UXH, NBI, DBI, EHK, CHK, VGK, BHK, SXH, RXH, VXH
	{
		/// <summary>
		/// Created on first read of PK and reused after that.
		/// </summary>
		private URF categories;

		private BPF mediaItems;

		private HXF playlists;

		/// <summary>
		/// Read stays set, but each Load adds or removes Artwork according to rl.VC.I.EB.
		/// </summary>
		private AHK capabilities = AHK.Read | AHK.Artwork;

		/// <summary>
		/// Filled from the CB records with an empty detail, and from preserved items' OHB ids;
		/// cleared on every load.
		/// </summary>
		private RVF firstGroups = new RVF();

		/// <summary>
		/// Filled from the BB records, whose Z becomes the detail, and from preserved items' NHB
		/// ids.
		/// </summary>
		private RVF secondGroups = new RVF();

		/// <summary>
		/// Only newly built items and preserved items add genres; AF never sends these groups back.
		/// </summary>
		private RVF genres = new RVF();

		/// <summary>
		/// The twelve labels returned by GC, and by QK for both podcast categories.
		/// </summary>
		internal static string[] I = new string[12]
		{
			VZF.I(35002),
			VZF.I(35009),
			VZF.I(35016),
			VZF.I(35023),
			VZF.I(35030),
			VZF.I(33431),
			VZF.I(35037),
			VZF.I(35044),
			VZF.I(35051),
			VZF.I(35058),
			VZF.I(35065),
			VZF.I(35072)
		};

		public TRF(NYF device)
			: base(device)
		{
			mediaItems = new BPF(this);
			// The mask has eight category flags; unlike the load mask it leaves out MusicAll and
			// System.
			playlists = new HXF(this, ZALRELIN.Device.MediaType.All, ZALRELIN.Device.MediaCategoryType.Music | ZALRELIN.Device.MediaCategoryType.TV | ZALRELIN.Device.MediaCategoryType.MusicPodcasts | ZALRELIN.Device.MediaCategoryType.VideoPodcasts | ZALRELIN.Device.MediaCategoryType.MusicRingtones | ZALRELIN.Device.MediaCategoryType.VideoMovies | ZALRELIN.Device.MediaCategoryType.VideoTVShows | ZALRELIN.Device.MediaCategoryType.MusicPlaylists);
		}

		public AGK Z(ZALRELIN.Device.SyncCompletedHandler completed, object state)
		{
			ITK iTK = CreateLoadTask(completed, state);
			// The state reads Loading before IB runs, so a caller sees it even before the task
			// body starts.
			rn = ZGK.Loading;
			bool result = iTK.IB();
			return iTK;
		}

		private ITK CreateLoadTask(ZALRELIN.Device.SyncCompletedHandler completed, object state)
		{
			// Wraps Load as the task body and registers the task with rl.ajv.I, so XB can put the
			// same kind of task at the head of its chain.
			ITK iTK = new ITK(new USK(Load), null, completed, state);
			bool result = rl.ajv.I(iTK);
			return iTK;
		}

		/// <summary>
		/// Synchronized locks on this instance, so a Load and a Rebuild on the same object never
		/// overlap.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private bool Load(ITK task, object state)
		{
			rn = ZGK.Loading;
			task.VF = 6;
			if (rl.VC.I.EB)
			{
				capabilities |= AHK.Artwork;
			}
			else
			{
				capabilities &= ~AHK.Artwork;
			}
			bool result = task.VE(rm.Z(null, WZF.I));
			BQF bQF = new BQF(this, null, WZF.I);
			// Records are rebuilt only if UE accepts bQF; otherwise the state becomes Failed and
			// nothing is cleared.
			if (task.UE(bQF))
			{
				task.ZF();
				VPK.I(ZAG.I(rl.SC.DisplayName, VZF.I(34802)), UPK.Info);
				// Items are set aside by TB. One with OB = 40 goes into both maps, since 40 & 8 =
				// 8 and 40 & 32 = 32; a TB repeated within one map makes Add throw.
				Dictionary<long, APF> dictionary = new Dictionary<long, APF>();
				Dictionary<long, APF> dictionary2 = new Dictionary<long, APF>();
				for (int num = mediaItems.Count - 1; num >= 0; num--)
				{
					APF aPF = (APF)mediaItems[num];
					if (((int)aPF.OB & 8) == 8)
					{
						dictionary.Add(aPF.TB, aPF);
					}
					if (((int)aPF.OB & 32) == 32)
					{
						dictionary2.Add(aPF.TB, aPF);
					}
				}
				// The list is cleared under the same SyncRoot lock that guards the refill below.
				lock (mediaItems.SyncRoot)
				{
					mediaItems.ListClear();
				}
				secondGroups.ListClear();
				firstGroups.ListClear();
				genres.ListClear();
				task.ZF();
				// One seen-id map per group list; AddGroup uses them so each id is listed once per
				// load, whether it comes from a record or from a preserved item.
				Dictionary<long, string> dictionary3 = new Dictionary<long, string>();
				Dictionary<long, string> dictionary4 = new Dictionary<long, string>();
				Dictionary<long, string> dictionary5 = new Dictionary<long, string>();
				base.NHB();
				// The resource key is released with rl.VC.Z in the finally block, which runs
				// whether loading succeeds or throws.
				rl.VC.I(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.AfcAssetsMetaDataCache);
				try
				{
					using (XPF xPF = bQF.VF)
					{
						// When xPF.I is false no records are read, yet playlists still load and
						// the state can still become Loaded.
						if (xPF.I)
						{
							ZALRELIN.Device.MediaCategoryType category = ZALRELIN.Device.MediaCategoryType.Music | ZALRELIN.Device.MediaCategoryType.TV | ZALRELIN.Device.MediaCategoryType.MusicAll | ZALRELIN.Device.MediaCategoryType.System | ZALRELIN.Device.MediaCategoryType.MusicPodcasts | ZALRELIN.Device.MediaCategoryType.VideoPodcasts | ZALRELIN.Device.MediaCategoryType.MusicRingtones | ZALRELIN.Device.MediaCategoryType.VideoMovies | ZALRELIN.Device.MediaCategoryType.VideoTVShows | ZALRELIN.Device.MediaCategoryType.MusicPlaylists;
							ICollection<APF.MediaRecord> collection = xPF.AB(category);
							ICollection<TVF.SVF> collection2 = xPF.BB();
							ICollection<TVF.SVF> collection3 = xPF.CB();
							ro = xPF.GB();
							task.ZF();
							lock (mediaItems.SyncRoot)
							{
								// Groups are added before items, first from CB and then from BB.
								foreach (TVF.SVF item in collection3)
								{
									AddGroup(item.I, item.zn, string.Empty, dictionary3, firstGroups, UVF.Z);
								}
								foreach (TVF.SVF item2 in collection2)
								{
									AddGroup(item2.I, item2.zn, item2.Z, dictionary4, secondGroups, UVF.I);
								}
								foreach (APF.MediaRecord item3 in collection)
								{
									// A record whose Id matches a set-aside item is skipped, so
									// the preserved object is kept in place of a fresh one.
									if (!dictionary2.ContainsKey(item3.Id) && !dictionary.ContainsKey(item3.Id))
									{
										APF aPF2 = new APF(this, item3);
										mediaItems.ListAdd(aPF2);
										aPF2.AU();
										AddGroup(item3.GenreId, item3.Genre, item3.FeedURL, dictionary5, genres, UVF.AB);
									}
								}
							}
							task.ZF();
							lock (mediaItems.SyncRoot)
							{
								// Set-aside items go back in after the phone records, unless
								// marked Removed, and their groups are added with the same seen-id
								// maps so no group is listed twice. An item in both maps is added
								// once.
								foreach (KeyValuePair<long, APF> item4 in dictionary)
								{
									if (item4.Value.FAB != IWH.Removed)
									{
										mediaItems.ListAdd(item4.Value);
										AddGroup(item4.Value.OHB, item4.Value.SM, item4.Value.XHB, dictionary3, firstGroups, UVF.Z);
										AddGroup(item4.Value.NHB, item4.Value.TM, item4.Value.XHB, dictionary4, secondGroups, UVF.I);
										AddGroup(item4.Value.PHB, item4.Value.UM, item4.Value.XHB, dictionary5, genres, UVF.AB);
									}
								}
								foreach (KeyValuePair<long, APF> item5 in dictionary2)
								{
									// An item found in both maps was already added by the loop
									// above.
									if (item5.Value.FAB != IWH.Removed && !dictionary.ContainsKey(item5.Key))
									{
										mediaItems.ListAdd(item5.Value);
										AddGroup(item5.Value.OHB, item5.Value.SM, item5.Value.XHB, dictionary3, firstGroups, UVF.Z);
										AddGroup(item5.Value.NHB, item5.Value.TM, item5.Value.XHB, dictionary4, secondGroups, UVF.I);
										AddGroup(item5.Value.PHB, item5.Value.UM, item5.Value.XHB, dictionary5, genres, UVF.AB);
									}
								}
							}
						}
						task.ZF();
						// Playlists load inside the using block, after all items are in place.
						bool flag = task.UE(playlists.NHB(YGK.Load));
					}
					// Loaded is set only when nothing above threw.
					rn = ZGK.Loaded;
					((FTB)mediaItems).NHB();
				}
				catch (Exception)
				{
					// The state becomes Failed and a message is logged; the bare throw rethrows
					// the original exception.
					rn = ZGK.Failed;
					VPK.I(ZAG.I(rl.SC.DisplayName, VZF.I(34849)), UPK.Info);
					throw;
				}
				finally
				{
					rl.VC.Z(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.AfcAssetsMetaDataCache);
					OHB();
					// The debug message is formatted only when debug logging is on.
					if (VPK.I(UPK.Debug))
					{
						VPK.I(string.Format(VZF.I(34896), rl.SC.DisplayName, mediaItems.Count), UPK.Debug);
					}
					VPK.I(ZAG.I(rl.SC.DisplayName, VZF.I(34959)), UPK.Info);
				}
			}
			else
			{
				rn = ZGK.Failed;
				VPK.I(ZAG.I(rl.SC.DisplayName, VZF.I(34849)), UPK.Info);
			}
			// Returns true only when the state reached Loaded.
			return rn == ZGK.Loaded;
		}

		/// <summary>
		/// Skips null or empty names and ids already in added, so duplicates are found by id and
		/// not by name: two records with genre id 7 give one group, but the same name under ids 7
		/// and 9 gives two. Each new group has parent 0 and gets AU once it is in the list.
		/// </summary>
		private void AddGroup(long id, string name, string detail, Dictionary<long, string> added, RVF list, UVF kind)
		{
			if (!string.IsNullOrEmpty(name))
			{
				if (!added.ContainsKey(id))
				{
					added.Add(id, null);
					AQF parent_id = ((AQF)0);
					TVF tVF = new TVF(id, name, kind, parent_id, detail);
					list.Add(tVF);
					tVF.AU();
				}
			}
		}

		public AGK AB(ZALRELIN.Device.SyncCompletedHandler completed, object state)
		{
			return AB(completed, null, state);
		}

		/// <summary>
		/// Both overloads end in AF; the shorter one passes no per-item handler.
		/// </summary>
		public AGK AB(ZALRELIN.Device.SyncCompletedHandler completed, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state)
		{
			AGK result = AF(completed, itemCompleted, state);
			return result;
		}

		/// <summary>
		/// Only media items get itemCompleted. Groups are pruned before anything is sent, then
		/// items, playlists, second groups and first groups are passed to rm.I in that order.
		/// </summary>
		public AGK AF(ZALRELIN.Device.SyncCompletedHandler completed, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state)
		{
			bool flag = TE();
			RemoveUnusedGroups();
			APF[] changes = mediaItems.GetChanges();
			int i = 0;
			while (changes.Length > i)
			{
				APF aPF = changes[i];
				rm.I(aPF.AF(itemCompleted, state));
				i++;
			}
			JXF[] changes2 = playlists.GetChanges();
			int num = 0;
			while (changes2.Length > num)
			{
				JXF jXF = changes2[num];
				rm.I(jXF.AF(null, WZF.I));
				num++;
			}
			TVF[] changes3 = secondGroups.GetChanges();
			int num2 = 0;
			while (changes3.Length > num2)
			{
				TVF tVF = changes3[num2];
				rm.I(tVF.AF(null, WZF.I));
				num2++;
			}
			TVF[] changes4 = firstGroups.GetChanges();
			foreach (TVF tVF2 in changes4)
			{
				rm.I(tVF2.AF(null, WZF.I));
			}
			return VE(-1, completed, state);
		}

		/// <summary>
		/// Resets each group's NHB count to 0, taking second groups before first, so when both
		/// lists hold the same TB the second-list group is the one counted. It then counts every
		/// item not marked Deleted once for its NHB id and once for its OHB id, and calls GF on
		/// each group left at 0. Example: group 5 used by one live item and one Deleted item ends
		/// at 1 and is kept. Genres are not checked.
		/// </summary>
		private void RemoveUnusedGroups()
		{
			Dictionary<long, TVF> dictionary = new Dictionary<long, TVF>();
			foreach (KDI item in secondGroups)
			{
				TVF tVF = (TVF)item;
				if (!dictionary.ContainsKey(tVF.TB))
				{
					tVF.NHB = 0;
					dictionary.Add(tVF.TB, tVF);
				}
			}
			foreach (KDI item2 in firstGroups)
			{
				TVF tVF2 = (TVF)item2;
				if (!dictionary.ContainsKey(tVF2.TB))
				{
					tVF2.NHB = 0;
					dictionary.Add(tVF2.TB, tVF2);
				}
			}
			foreach (MXH item3 in mediaItems)
			{
				APF aPF = (APF)item3;
				if (aPF.FAB != IWH.Deleted)
				{
					TVF group;
					if (dictionary.TryGetValue(aPF.NHB, out group))
					{
						group.NHB += 1;
					}
					if (dictionary.TryGetValue(aPF.OHB, out group))
					{
						group.NHB += 1;
					}
				}
			}
			foreach (TVF current3 in dictionary.Values)
			{
				if (current3.NHB == 0)
				{
					current3.GF();
				}
			}
		}

		/// <summary>
		/// The load task gets no completion handler of its own; completed and state belong to the
		/// chain, which runs Rebuild after the load.
		/// </summary>
		public AGK XB(ZALRELIN.Device.SyncCompletedHandler completed, object state)
		{
			RUK rUK = new RUK(completed, state);
			rUK.VF(CreateLoadTask(null, WZF.I));
			rUK.VF(new ITK(new USK(Rebuild), WZF.I));
			bool result = rUK.IB();
			return rUK;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		private bool Rebuild(ITK task, object state)
		{
			foreach (MXH item in mediaItems)
			{
				((APF)item).GF();
			}
			foreach (LCI item2 in playlists)
			{
				JXF jXF = (JXF)item2;
				jXF.GF();
				foreach (OCI item3 in jXF.HBB)
				{
					((MXF)item3).GF();
				}
			}
			foreach (KDI item4 in secondGroups)
			{
				((TVF)item4).GF();
			}
			foreach (KDI item5 in firstGroups)
			{
				((TVF)item5).GF();
			}
			bool flag = TE();
			foreach (TVF item6 in secondGroups.GetChanges())
			{
				rm.I(item6.AF(null, WZF.I));
			}
			foreach (TVF item7 in firstGroups.GetChanges())
			{
				rm.I(item7.AF(null, WZF.I));
			}
			foreach (APF item8 in mediaItems.GetChanges())
			{
				rm.I(item8.AF(null, WZF.I));
			}
			foreach (JXF item9 in playlists.GetChanges())
			{
				rm.I(item9.AF(null, WZF.I));
			}
			return task.VE(VE(new ZALRELIN.Device.SyncCompletedHandler(OnRebuildCompleted), WZF.I));
		}

		/// <summary>
		/// On success, changes are accepted and all three group lists are emptied; NHB runs on
		/// items and playlists either way.
		/// </summary>
		private void OnRebuildCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			if (e.Result == IHK.Success)
			{
				mediaItems.AcceptChanges();
				playlists.AcceptChanges();
				firstGroups.Clear();
				secondGroups.Clear();
				genres.Clear();
				rn = ZGK.Loaded;
			}
			else
			{
				rn = ZGK.Failed;
			}
			((FTB)mediaItems).NHB();
			((FTB)playlists).NHB();
		}

		/// <summary>
		/// None, and Load on an already loaded library, return a TTK built with true and start no
		/// load; Reload always takes the full XB chain; any other value throws.
		/// </summary>
		public AGK YB(OBI mode, ZALRELIN.Device.SyncCompletedHandler completed, object state)
		{
			switch (mode)
			{
			case OBI.None:
				return new TTK(true, completed, state);
			case OBI.Load:
				if (rn == ZGK.Loaded)
				{
					return new TTK(true, completed, state);
				}
				return Z(completed, state);
			case OBI.Reload:
				return XB(completed, state);
			default:
				throw new ArgumentOutOfRangeException(VZF.I(4948));
			}
		}

		public AGK ZB(OBI mode, ZALRELIN.Device.SyncCompletedHandler completed, object state)
		{
			return null;
		}

		public override APF TDB(long id)
		{
			return mediaItems.OD(id);
		}

		public override IEnumerable UDB()
		{
			return mediaItems;
		}

		/// <summary>
		/// The switch matches single flags only, so a combined value such as Music | TV falls to
		/// the default and gets an empty array.
		/// </summary>
		public string[] QK(ZALRELIN.Device.MediaCategoryType category)
		{
			switch (category)
			{
			case ZALRELIN.Device.MediaCategoryType.Music:
			case ZALRELIN.Device.MediaCategoryType.VideoTVShows:
				return OVF.I;
			case ZALRELIN.Device.MediaCategoryType.MusicPodcasts:
			case ZALRELIN.Device.MediaCategoryType.VideoPodcasts:
				return TRF.I;
			case ZALRELIN.Device.MediaCategoryType.TV:
			case ZALRELIN.Device.MediaCategoryType.MusicRingtones:
			case ZALRELIN.Device.MediaCategoryType.VideoMovies:
			case ZALRELIN.Device.MediaCategoryType.MusicPlaylists:
				return JVF.I;
			default:
				return new string[0];
			}
		}

		/// <summary>
		/// The screen type starts as Video; podcast categories switch to Music only for Music
		/// media, and categories not listed stay Video.
		/// </summary>
		public AXH RK(ZALRELIN.Device.MediaType mediaType, ZALRELIN.Device.MediaCategoryType category)
		{
			ZALRELIN.Device.MediaType screenType = ZALRELIN.Device.MediaType.Video;
			switch (category)
			{
			case ZALRELIN.Device.MediaCategoryType.TV:
			case ZALRELIN.Device.MediaCategoryType.MusicRingtones:
			case ZALRELIN.Device.MediaCategoryType.VideoMovies:
			case ZALRELIN.Device.MediaCategoryType.MusicPlaylists:
				screenType = ZALRELIN.Device.MediaType.Video;
				break;
			case ZALRELIN.Device.MediaCategoryType.Music:
			case ZALRELIN.Device.MediaCategoryType.VideoTVShows:
				screenType = ZALRELIN.Device.MediaType.Music;
				break;
			case ZALRELIN.Device.MediaCategoryType.MusicPodcasts:
			case ZALRELIN.Device.MediaCategoryType.VideoPodcasts:
				if (mediaType == ZALRELIN.Device.MediaType.Music)
				{
					screenType = ZALRELIN.Device.MediaType.Music;
				}
				break;
			}
			return RQI.AB(rl.SC.ScreenSize, screenType, TUD.Thumbnail);
		}

		/// <summary>
		/// Gives the same result as RK for a Video category.
		/// </summary>
		public AXH HC
		{
			get
			{
				return RQI.AB(rl.SC.ScreenSize, ZALRELIN.Device.MediaType.Video, TUD.Thumbnail);
			}
		}

		public string[] GC
		{
			get
			{
				return I;
			}
		}

		internal URF PK
		{
			get
			{
				if (categories == null)
				{
					categories = new URF(this);
				}
				return categories;
			}
		}

		YXH UXH.PK
		{
			get
			{
				return PK;
			}
		}

		public XXH NK
		{
			get
			{
				return mediaItems;
			}
		}

		public KCI SK
		{
			get
			{
				return playlists;
			}
		}

		public override HXF VDB
		{
			get
			{
				return playlists;
			}
		}

		public JDI TK
		{
			get
			{
				return firstGroups;
			}
		}

		public JDI UK
		{
			get
			{
				return secondGroups;
			}
		}

		public JDI VK
		{
			get
			{
				return genres;
			}
		}

		/// <summary>
		/// Taken from the media-item collection.
		/// </summary>
		public int SyncVersion
		{
			get
			{
				return ((FTB)mediaItems).SyncVersion;
			}
		}

		public AHK CB
		{
			get
			{
				return capabilities;
			}
		}
	}
}
