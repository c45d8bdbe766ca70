/*
 * Keeps a device media library as one flat track list plus artist, album and genre tags and a
 * playlist list, rebuilt from the device database on each load. KB, BB and AB drive LoadLibrary
 * and ClearLibrary through tasks as DKF does, and GZ queues change tasks before ending with DN.
 * Saving also queues playlists whose changes match YVD.pl, and clearing queues each changed album,
 * artist, track and playlist itself. Tracks flagged DJH.pj or DJH.pl stay the same objects across
 * a reload unless their BU is YVD.I.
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
	internal class IKF : ZGF, VNH, YMH, WJK, UJK, QJK, TJK, FJH, EJH, IJH
	{
		/// <summary>
		/// jr becomes RJK.Z before FB, so BB with ZMH.Z calls KB again until a load has ended with
		/// RJK.pj.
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
		/// Synchronized locks on this instance, so one IKF never runs two loads at once. The result
		/// is true only when the database block, playlist load included, finishes and sets RJK.pj.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		private bool LoadLibrary(RLK task, object state)
		{
			// syncFlags is static, so this SJK.Z update shows through PB of every IKF instance.
			if (jp.PC.I.EB)
			{
				syncFlags |= SJK.Z;
			}
			else
			{
				syncFlags &= ~SJK.Z;
			}
			jr = RJK.Z;
			task.UF = 6;
			task.EE(jq.AB(null, DOF.I));
			IFF readTask = new IFF(this, true, null, DOF.I);
			if (task.KE(readTask))
			{
				task.YF();
				OUK.I(CPF.I(jp.NC.DisplayName, XNF.I(105589)), NUK.I);
				// The scan runs from the end of tracks. A track with both flags lands in both
				// maps, and Dictionary.Add throws when two kept tracks share a WC.
				Dictionary<long, KKF> newItems = new Dictionary<long, KKF>();
				Dictionary<long, KKF> markedItems = new Dictionary<long, KKF>();
				for (int i = tracks.Count - 1; i >= 0; i--)
				{
					KKF track = LUF.I(tracks[i]);
					if ((track.XC & DJH.pj) == DJH.pj)
					{
						newItems.Add(track.WC, track);
					}
					if ((track.XC & DJH.pl) == DJH.pl)
					{
						markedItems.Add(track.WC, track);
					}
				}
				// Lists are emptied before the database opens, so a throw while reading leaves
				// them empty, while a failed read in the else branch keeps the old content.
				tracks.ListClear();
				albums.ListClear();
				artists.ListClear();
				genres.ListClear();
				task.YF();
				GZ();
				jp.PC.I(AMDeviceResKey.pj);
				try
				{
					using (EFF database = readTask.UF)
					{
						Dictionary<long, string> artistIds = new Dictionary<long, string>();
						Dictionary<long, string> albumIds = new Dictionary<long, string>();
						Dictionary<long, string> genreIds = new Dictionary<long, string>();
						MediaCategoryType categories = MediaCategoryType.pm | MediaCategoryType.pk | MediaCategoryType.pn | MediaCategoryType.PB | MediaCategoryType.pp;
						System.Collections.Generic.ICollection<JEF.MediaRecord> records = database.AB(categories);
						js = database.GB();
						task.YF();
						foreach (JEF.MediaRecord record in records)
						{
							// Only records with MediaType.pm or MediaCategoryType.pm become
							// tracks; ids held in either kept map are skipped so a kept object is
							// not doubled.
							if (record.MediaType == MediaType.pm || record.Category == MediaCategoryType.pm)
							{
								if (!markedItems.ContainsKey(record.Id) && !newItems.ContainsKey(record.Id))
								{
									KKF track = new KKF(this, record);
									tracks.ListAdd(track);
									track.YQ();
									AddTag(record.ArtistId, record.Artist, string.Empty, artistIds, artists, OKF.Z);
									AddTag(record.AlbumId, record.Album, record.FeedURL, albumIds, albums, OKF.I);
									AddTag(record.GenreId, record.Genre, string.Empty, genreIds, genres, OKF.AB);
								}
							}
						}
						task.YF();
						using (Dictionary<long, KKF>.Enumerator enumerator = newItems.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								System.Collections.Generic.KeyValuePair<long, KKF> entry = enumerator.Current;
								if (entry.Value.BU != YVD.I)
								{
									tracks.ListAdd(entry.Value);
								}
							}
						}
						using (Dictionary<long, KKF>.Enumerator enumerator = markedItems.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								System.Collections.Generic.KeyValuePair<long, KKF> entry = enumerator.Current;
								// Skipping keys already in newItems means a track flagged both
								// ways, say with WC 12, is added only once.
								if (entry.Value.BU != YVD.I && !newItems.ContainsKey(entry.Key))
								{
									tracks.ListAdd(entry.Value);
								}
							}
						}
						// Playlists load inside the same try, so the closing calls in finally
						// cover that load too, and jr becomes RJK.pj only after it.
						task.KE(playlists.KB(false));
						task.YF();
						jr = RJK.pj;
						((TVD)tracks).GZ();
					}
				}
				finally
				{
					jp.PC.Z(AMDeviceResKey.pj);
					HZ();
					if (OUK.I(NUK.pj))
					{
						OUK.I(string.Format(XNF.I(105636), jp.NC.DisplayName, tracks.Count), NUK.pj);
					}
					OUK.I(CPF.I(jp.NC.DisplayName, XNF.I(105699)), NUK.I);
				}
			}
			else
			{
				OUK.I(CPF.I(jp.NC.DisplayName, XNF.I(105742)), NUK.I);
				jr = RJK.pl;
			}
			return jr == RJK.pj;
		}

		/// <summary>
		/// A tag is added for a non-empty name whose id is new in knownIds, so the first record
		/// with a given id sets the name.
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
		/// Queues every changed track with itemCallback, then only playlists whose changes match
		/// YVD.pl, without a callback, and returns DN with the caller's completion.
		/// </summary>
		public MMK GZ(BKK completed, DKK itemCallback, object state)
		{
			bool hasChanges = AN();
			KKF[] changes = tracks.GetChanges();
			foreach (KKF track in changes)
			{
				jq.I(track.GZ(itemCallback, state));
			}
			BMF[] changedPlaylists = playlists.GetChanges(YVD.pl);
			foreach (BMF playlist in changedPlaylists)
			{
				jq.I(playlist.GZ(null, DOF.I));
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
		/// Empties tracks first and calls WT on each playlist, its entries, and every album and
		/// artist. It then queues changed albums, artists, tracks and playlists in that order
		/// before DN with OnSaveCompleted.
		/// </summary>
		private bool ClearLibrary(RLK task, object state)
		{
			tracks.Clear();
			foreach (MNH entry in playlists)
			{
				BMF playlist = QSF.I(entry);
				playlist.WT();
				foreach (NNH playlistEntry in playlist.IT)
				{
					EMF item = RSF.I(playlistEntry);
					item.WT();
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
			AN();
			NKF[] changedAlbums = albums.GetChanges();
			for (int j = 0; j < TSF.I(changedAlbums); j++)
			{
				NKF album = changedAlbums[j];
				jq.I(album.GZ(null, DOF.I));
			}
			NKF[] changedArtists = artists.GetChanges();
			for (int i = 0; i < TSF.I(changedArtists); i++)
			{
				NKF artist = changedArtists[i];
				jq.I(artist.GZ(null, DOF.I));
			}
			KKF[] changedTracks = tracks.GetChanges();
			for (int k = 0; k < KUF.I(changedTracks); k++)
			{
				KKF track = changedTracks[k];
				jq.I(((JEF)track).GZ(null, DOF.I));
			}
			BMF[] changedPlaylists = playlists.GetChanges();
			for (int l = 0; l < VSF.I(changedPlaylists); l++)
			{
				BMF playlist = changedPlaylists[l];
				jq.I(playlist.GZ(null, DOF.I));
			}
			return task.EE(DN(new BKK(OnSaveCompleted), DOF.I));
		}

		/// <summary>
		/// AKK.I accepts track and playlist changes, empties the tag lists and sets jr to RJK.pj;
		/// any other result sets RJK.pl. Both lists get GZ() either way.
		/// </summary>
		private void OnSaveCompleted(object sender, CKK e)
		{
			if (e.IB == AKK.I)
			{
				tracks.AcceptChanges();
				playlists.AcceptChanges();
				artists.Clear();
				albums.Clear();
				genres.Clear();
				jr = RJK.pj;
			}
			else
			{
				jr = RJK.pl;
			}
			((TVD)tracks).GZ();
			((TVD)playlists).GZ();
		}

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
		/// Searches only the track list and returns null when no track has the id.
		/// </summary>
		public override JEF EX(long id)
		{
			return tracks.UD(id);
		}

		public int SyncVersion => ((TVD)tracks).HZ;
		public SJK PB => syncFlags;
		public string[] GB => FileTypes;
		public OIH HB => MYH.AB(UFE.pj);
		public JKF KL => tracks;
		WNH VNH.KL => tracks;
		public LKF UI => artists;
		YNH EJH.UI => artists;
		public LKF VI => albums;
		YNH EJH.VI => albums;
		public LKF WI => genres;
		YNH EJH.WI => genres;
		public ZLF SI => playlists;
		public override ZLF GX => playlists;
		LNH FJH.SI => playlists;
		public override int ZM => 20;
		/// <summary>
		/// FileTypes gets seven entries; syncFlags starts with SJK.I and SJK.Z set, and LoadLibrary
		/// later changes only SJK.Z.
		/// </summary>
		static IKF()
		{
			string[] array = YNF.I(7);
			array[0] = XNF.I(20179);
			array[1] = XNF.I(21794);
			array[2] = XNF.I(21829);
			array[3] = XNF.I(21822);
			array[4] = XNF.I(21801);
			array[5] = XNF.I(21808);
			array[6] = XNF.I(21815);
			FileTypes = array;
			syncFlags = SJK.I | SJK.Z;
		}

		public IKF(CNF device) : base(device)
		{
			tracks = new JKF(this);
			playlists = new ZLF(this);
		}

		internal static string[] FileTypes;

		private static SJK syncFlags;

		private JKF tracks;

		private ZLF playlists;

		private LKF artists = new LKF();

		private LKF albums = new LKF();

		private LKF genres = new LKF();
	}
}
