/*
 * Keeps a device media library as one group of items plus artist, album and genre tag lists,
 * rebuilt from the device database on each load. KB and BB start a task that runs LoadLibrary, and
 * AB chains that load with ClearLibrary, which calls WT on groups, items, albums and artists and
 * then saves. Saving goes through GZ, which queues each changed group's own save task and ends
 * with DN. The value left in jr decides whether BB reloads: RJK.pj after a finished load or
 * accepted save, RJK.pl after a failure.
 */
using System;
using System.Collections.Generic;
using AXM;
using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Protocols;

namespace A
{
	internal class DKF : ZGF, QNH, EJH, YMH, WJK, UJK, QJK, TJK, IJH
	{
		/// <summary>
		/// jr is set to RJK.Z before FB, so until LoadLibrary finishes, BB with ZMH.Z sees no
		/// completed load and calls KB again.
		/// </summary>
		public MMK KB(BKK completed, object state)
		{
			RLK task = CreateLoadTask(completed, state);
			jr = RJK.Z;
			task.FB();
			return task;
		}

		private RLK CreateLoadTask(BKK completed, object state)
		{
			RLK task = new RLK(new DLK(LoadLibrary), null, completed, state);
			jp.xy.BB(task);
			return task;
		}

		/// <summary>
		/// Synchronized locks on this instance, so one DKF never runs two loads at once. Returns
		/// true only when jr ends as RJK.pj; a throw inside the database block leaves jr at RJK.Z.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		private bool LoadLibrary(RLK task, object state)
		{
			jr = RJK.Z;
			task.UF = 5;
			// syncFlags is static, so this SJK.Z update shows through PB of every DKF instance.
			if (jp.PC.I.EB)
			{
				syncFlags |= SJK.Z;
			}
			else
			{
				syncFlags &= ~SJK.Z;
			}
			task.EE(jq.AB(null, DOF.I));
			IFF readTask = new IFF(this, true, null, DOF.I);
			if (task.KE(readTask))
			{
				task.YF();
				OUK.I(CPF.I(jp.NC.DisplayName, XNF.I(105322)), NUK.I);
				// Items flagged DJH.pj or DJH.pl are kept as the same objects and put back after
				// the rebuild. An item with both flags lands in both maps, and Dictionary.Add
				// throws if two kept items share a WC.
				Dictionary<long, FKF> newItems = new Dictionary<long, FKF>();
				Dictionary<long, FKF> markedItems = new Dictionary<long, FKF>();
				foreach (SNH existingGroup in groups)
				{
					for (int i = ((System.Collections.ICollection)existingGroup.IT).Count - 1; i >= 0; i--)
					{
						FKF item = HUF.I(existingGroup.IT.get_VL(i));
						if ((item.XC & DJH.pj) == DJH.pj)
						{
							newItems.Add(item.WC, item);
						}
						if ((item.XC & DJH.pl) == DJH.pl)
						{
							markedItems.Add(item.WC, item);
						}
					}
				}
				groups.ListClear();
				task.YF();
				albums.ListClear();
				artists.ListClear();
				genres.ListClear();
				GZ();
				// jp.PC.Z on the same key in the finally block matches this call, as HZ() matches
				// GZ(), so the closing calls run even when reading records throws.
				jp.PC.I(AMDeviceResKey.pj);
				try
				{
					using (EFF database = readTask.UF)
					{
						Dictionary<long, string> artistIds = new Dictionary<long, string>();
						Dictionary<long, string> albumIds = new Dictionary<long, string>();
						Dictionary<long, string> genreIds = new Dictionary<long, string>();
						MediaCategoryType categories = MediaCategoryType.pj | MediaCategoryType.pk | MediaCategoryType.pn | MediaCategoryType.PB | MediaCategoryType.po | MediaCategoryType.pl;
						System.Collections.Generic.ICollection<JEF.MediaRecord> records = database.AB(categories);
						js = database.GB();
						task.YF();
						string title = AWM.I(XNF.I(105369), XNF.I(105402));
						EKF group = new EKF(this, 0L, title, QJH.I, DJH.AB | DJH.pn);
						groups.ListAdd(group);
						foreach (JEF.MediaRecord record in records)
						{
							// Ids held in either kept map are skipped, so a kept object is not
							// doubled by a new one; every new item goes into the single group with
							// id 0.
							if (record.MediaType == MediaType.pj || record.Category == MediaCategoryType.pj || record.Category == MediaCategoryType.pl)
							{
								if (!markedItems.ContainsKey(record.Id) && !newItems.ContainsKey(record.Id))
								{
									FKF item = new FKF(group, record);
									group.IT.ListAdd(item);
									item.YQ();
									AddTag(record.ArtistId, record.Artist, string.Empty, artistIds, artists, OKF.Z);
									AddTag(record.AlbumId, record.Album, record.FeedURL, albumIds, albums, OKF.I);
									AddTag(record.GenreId, record.Genre, string.Empty, genreIds, genres, OKF.AB);
								}
							}
						}
						group.YQ();
						task.YF();
						using (Dictionary<long, FKF>.Enumerator enumerator = newItems.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								System.Collections.Generic.KeyValuePair<long, FKF> entry = enumerator.Current;
								if (entry.Value.BU != YVD.I)
								{
									group.IT.ListAdd(entry.Value);
								}
							}
						}
						// Skipping keys already in newItems means an item flagged both ways, say
						// with WC 12, is added only once, by the first loop.
						using (Dictionary<long, FKF>.Enumerator enumerator = markedItems.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								System.Collections.Generic.KeyValuePair<long, FKF> entry = enumerator.Current;
								if (entry.Value.BU != YVD.I && !newItems.ContainsKey(entry.Key))
								{
									group.IT.ListAdd(entry.Value);
								}
							}
						}
						jr = RJK.pj;
						((TVD)groups).GZ();
					}
				}
				finally
				{
					jp.PC.Z(AMDeviceResKey.pj);
					HZ();
					if (OUK.I(NUK.pj))
					{
						OUK.I(string.Format(XNF.I(105423), jp.NC.DisplayName, PK), NUK.pj);
					}
					OUK.I(CPF.I(jp.NC.DisplayName, XNF.I(105486)), NUK.I);
				}
			}
			else
			{
				// A failed read leaves the groups and tag lists as they were.
				OUK.I(CPF.I(jp.NC.DisplayName, XNF.I(105529)), NUK.I);
				jr = RJK.pl;
			}
			return jr == RJK.pj;
		}

		/// <summary>
		/// Adds a tag only for a non-empty name whose id is not yet in knownIds. Two records with
		/// ArtistId 7 therefore yield one artist carrying the first record's name, and an empty
		/// name reserves nothing.
		/// </summary>
		private void AddTag(long id, string name, string feedUrl, Dictionary<long, string> knownIds, LKF tags, OKF kind)
		{
			if (!string.IsNullOrEmpty(name))
			{
				if (!knownIds.ContainsKey(id))
				{
					knownIds.Add(id, null);
					HFF plistType = default(HFF);
					NKF item = new NKF(id, name, kind, plistType, feedUrl);
					tags.Add(item);
					item.YQ();
				}
			}
		}

		public MMK LB(BKK completed, object state)
		{
			return LB(completed, null, state);
		}

		public MMK LB(BKK completed, DKK itemCallback, object state)
		{
			MMK result = GZ(completed, itemCallback, state);
			return result;
		}

		/// <summary>
		/// Queues one save task per group from groups.GetChanges, each given itemCallback, then
		/// returns DN with the caller's completion.
		/// </summary>
		public MMK GZ(BKK completed, DKK itemCallback, object state)
		{
			bool hasChanges = AN();
			foreach (EKF changedGroup in groups.GetChanges())
			{
				jq.I(changedGroup.CreateSaveTask(itemCallback, state));
			}
			return DN(completed, state);
		}

		public MMK AB(BKK completed, object state)
		{
			GNK task = new GNK(completed, state);
			task.UF(CreateLoadTask(null, DOF.I));
			task.UF(new RLK(new DLK(ClearLibrary), DOF.I));
			((RLK)task).FB();
			return task;
		}

		/// <summary>
		/// Genres get no WT call here; they are emptied, along with the album and artist lists,
		/// only when OnSaveCompleted sees AKK.I.
		/// </summary>
		private bool ClearLibrary(RLK task, object state)
		{
			foreach (SNH entry in groups)
			{
				EKF group = FUF.I(entry);
				group.WT();
				foreach (RNH item in group.IT)
				{
					((XVD)item).WT();
				}
			}
			foreach (ZNH entry in albums)
			{
				NKF album = SSF.I(entry);
				album.WT();
			}
			foreach (ZNH entry in artists)
			{
				NKF artist = SSF.I(entry);
				artist.WT();
			}
			return task.EE(GZ(new BKK(OnSaveCompleted), null, DOF.I));
		}

		private void OnSaveCompleted(object sender, CKK e)
		{
			if (e.IB == AKK.I)
			{
				groups.AcceptChanges();
				artists.Clear();
				albums.Clear();
				genres.Clear();
				jr = RJK.pj;
			}
			else
			{
				jr = RJK.pl;
			}
			((TVD)groups).GZ();
		}

		/// <summary>
		/// ZMH.I never loads, ZMH.Z loads only while jr is not RJK.pj, ZMH.pj loads and then
		/// clears, and any other value throws.
		/// </summary>
		public MMK BB(ZMH action, BKK completed, object state)
		{
			return action switch
			{
				ZMH.I => new GMK(continueLoading: true, completed, state), 
				ZMH.Z => (jr != RJK.pj) ? KB(completed, state) : new GMK(continueLoading: true, completed, state), 
				ZMH.pj => AB(completed, state), 
				_ => throw new ArgumentOutOfRangeException(XNF.I(4555)), 
			};
		}

		public MMK CB(ZMH action, BKK completed, object state)
		{
			return null;
		}

		/// <summary>
		/// Scans groups and their items in list order; the first item with the id wins, and null
		/// means no group holds it.
		/// </summary>
		public override JEF EX(long id)
		{
			using (IEnumerator<SNH> enumerator = ((IEnumerable<SNH>)groups).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					EKF group = FUF.I(enumerator.Current);
					JEF item = group.IT.UD(id);
					if (item != null)
					{
						return item;
					}
				}
			}
			return null;
		}

		public UNH PS => groups;
		public override ZLF GX => null;
		public int PK
		{
			get
			{
				int count = 0;
				foreach (SNH entry in groups)
				{
					EKF group = FUF.I(entry);
					if (group.Category != QJH.pj)
					{
						count += group.IT.Count;
					}
				}
				return count;
			}
		}
		public int SyncVersion => ((TVD)groups).HZ;
		public SJK PB => syncFlags;
		public string[] GB => FileTypes;
		public OIH HB => MYH.AB(jp.NC.ScreenSize, MediaType.pj, UFE.pj);
		public LKF UI => artists;
		YNH EJH.UI => artists;
		public LKF VI => albums;
		YNH EJH.VI => albums;
		public LKF WI => genres;
		YNH EJH.WI => genres;
		public override int ZM => 20;
		static DKF()
		{
			string[] array = YNF.I(5);
			array[0] = XNF.I(21759);
			array[1] = XNF.I(21766);
			array[2] = XNF.I(21773);
			array[3] = XNF.I(21780);
			array[4] = XNF.I(21787);
			FileTypes = array;
			syncFlags = SJK.I | SJK.Z;
		}

		public DKF(CNF device) : base(device)
		{
			groups = new GKF(this);
		}

		internal static string[] FileTypes;

		private static SJK syncFlags;

		private GKF groups;

		private LKF artists = new LKF();

		private LKF albums = new LKF();

		private LKF genres = new LKF();
	}
}
