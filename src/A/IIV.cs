/*
 * Keeps a device's media library in memory and syncs it in both directions. A load runs SyncThread
 * on a YMN queued through kj.zn.LL. It keeps existing entries whose GL has bit 8 or 32 set and
 * clears every list. It then reads audio records from the loader's stream into MIV items, fills
 * deduplicated artist, album and genre lists, and re-adds the kept entries. Pushing changes hands
 * each changed item's JU result to kk.I and ends with SM. A full clear chains a reload and
 * SyncClearThread in one QAN, and kl holds the state that XW reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;

namespace A
{
    internal partial class IIV : LSV, BAP, PJP, DRN, CIN, HIN, FIN, ONP, VNP, XNP
    {
        /// <summary>
        /// Each path is relative and starts with a backslash; JW returns this same static array to
        /// every caller and every instance.
        /// </summary>
        internal static readonly string[] TemporaryFolders =
		{
			@"\ApplicationArchives",
			@"\ApplicationStubs",
			@"\Downloads",
			@"\PhotoData\Caches",
			@"\Staging",
			@"\ThumbLibrary\Caches",
			@"\Library\Caches",
		};

		/// <summary>
		/// Held per instance, so the ClearPlaylist bit set or cleared by one sync is seen by this
		/// instance only.
		/// </summary>
		private KIN mRuleOptions = KIN.LoadMedia | KIN.ClearPlaylist;

		/// <summary>
		/// Holds MIV media items, including the kept entries flagged by GL bits 8 or 32. SyncThread
		/// empties and refills it on each load that passes NB, and SyncClearThread empties it
		/// through Clear.
		/// </summary>
		private RIV mMediaItemList;
		private QMV mPlaylists;

		/// <summary>
		/// Filled by AddData during SyncThread with one TIV per distinct id that has a non-empty
		/// name, and emptied at the start of each load; SyncClearThread marks albums and artists
		/// with FG but not genres.
		/// </summary>
		private JIV mArtistList = new JIV();
		private JIV mAlbumList = new JIV();
		private JIV mGenreList = new JIV();

        /// <summary>
        /// Both collections receive this instance as their device, so they exist from construction
        /// and stay empty until a sync fills them.
        /// </summary>
        public IIV(OJV devImple)
            : base(devImple)
        {
			// create media item list
			mMediaItemList = new RIV(this);

			// create playlist list
			mPlaylists = new QMV(this);
        }


        #region implementation

		/// <summary>
		/// BeginSync creates and queues the YMN, kl is set to Starting, PL is called on that
		/// result, and the same result is returned.
		/// </summary>
		public XJN I(SyncCompletedHandler Sync_Completed, object userState)
		{
			YMN syncResult = BeginSync(Sync_Completed, userState);
			kl = EIN.Starting;

			syncResult.PL();

			// return
			return syncResult;
		}

		private YMN BeginSync(SyncCompletedHandler Sync_Completed, object userState)
		{
			YMN syncResult = new YMN(new OMN(SyncThread), null, Sync_Completed, userState);
			kj.zn.LL(syncResult);

			return syncResult;
		}

		/// <summary>
		/// Synchronized locks on this instance, so two SyncThread runs on one IIV never overlap; a
		/// second run waits until the first returns.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		private bool SyncThread(YMN syncResult, object userState)
		{
			// The ClearPlaylist bit is recomputed on every run from kj.ZW.I.BL (false clears it,
			// true sets it), and the other bits of mRuleOptions stay as they are.
			if (!kj.ZW.I.BL)
			{
				mRuleOptions &= ~KIN.ClearPlaylist;
			}
			else
			{
				mRuleOptions |= KIN.ClearPlaylist;
			}
			kl = EIN.Starting;
			syncResult.YV = 6;

			// begin sync
			syncResult.BB(kk.DL((SyncCompletedHandler)null, OAV.I));
			NOV loader = new NOV(this, true, null, OAV.I);

			// When NB rejects the loader, nothing is cleared or read and the run ends with kl set
			// to Canceled, so the lists from the previous load stay in place.
			if (syncResult.NB(loader))
			{
				syncResult.CV();

				JKN.I(BTV.I(kj.AW.DisplayName, DAV.I(125969)), MKN.Info);
				// clear old data
				Dictionary<long, MIV> systemPlaylistDict = new Dictionary<long, MIV>();
				Dictionary<long, MIV> customPlaylistDict = new Dictionary<long, MIV>();
				// Entries are collected before the lists are cleared, so they survive the reload.
				// Bit 8 of GL puts an entry in the system dictionary and bit 32 puts it in the
				// custom one. A GL of 40 sets both bits, so that entry goes into both. Two entries
				// with the same NL in one dictionary make Add throw.
				for (int i = mMediaItemList.Count - 1; i >= 0; i--)
				{
					MIV playlist = JEV.I(mMediaItemList[i]);
					if (((int)playlist.GL & 8) == 8)
					{
						systemPlaylistDict.Add(playlist.NL, playlist);
					}

					if (((int)playlist.GL & 32) == 32)
					{
						customPlaylistDict.Add(playlist.NL, playlist);
					}
				}

				// Everything not collected above is dropped here; until the read finishes, the
				// kept MIV objects live only in the two dictionaries.
				mMediaItemList.ListClear();
				mAlbumList.ListClear();
				mArtistList.ListClear();
				mGenreList.ListClear();

				syncResult.CV();

				JU();

				// The Mediatheca resource taken here is released in the finally block together
				// with AU. An exception while reading still releases it and then propagates to the
				// caller.
				kj.ZW.I(AMDeviceResKey.Mediatheca);
				try
				{
					using (OOV dbStream = loader.YV)
					{
						Dictionary<long, string> artistDict = new Dictionary<long, string>();
						Dictionary<long, string> albumDict = new Dictionary<long, string>();
						Dictionary<long, string> genreDict = new Dictionary<long, string>();

						// Photo, video, podcast and audiobook records are read as well, but the
						// loop below keeps only records whose MediaType or Category is Audio.
						MediaCategoryType readCategory = MediaCategoryType.Audio | MediaCategoryType.Video | MediaCategoryType.Podcast |
							MediaCategoryType.Audiobook | MediaCategoryType.Photo;

						ICollection<NVV.MediaRecord> mediaItems = dbStream.DL(readCategory);
						km = dbStream.OL();

						syncResult.CV();

						foreach (NVV.MediaRecord rec in mediaItems)
						{
							// check category
							if (rec.MediaType != MediaType.Audio
								&& rec.Category != MediaCategoryType.Audio)
							{
								continue;
							}

							// check user playlists
							if (customPlaylistDict.ContainsKey(rec.Id))
							{
								continue;
							}

							// check system playlists
							if (systemPlaylistDict.ContainsKey(rec.Id))
							{
								continue;
							}

							// Each new item is added before DH is called, and its artist, album
							// and genre are registered through AddData; only the album receives
							// the record's FeedURL.
							MIV mediaItem = new MIV(this, rec);
							mMediaItemList.ListAdd(mediaItem);
							mediaItem.DH();

							AddData(rec.ArtistId, rec.Artist, string.Empty, artistDict, mArtistList, HIV.Z);
							AddData(rec.AlbumId, rec.Album, rec.FeedURL, albumDict, mAlbumList, HIV.I);

							AddData(rec.GenreId, rec.Genre, string.Empty, genreDict, mGenreList, HIV.DL);
						}

						syncResult.CV();

						// Kept entries whose WY is Detached are dropped. The custom loop skips
						// keys already in the system dictionary, so an entry with both bits set is
						// re-added only once.
						foreach (KeyValuePair<long, MIV> p in systemPlaylistDict)
						{
							if (p.Value.WY != RKQ.Detached)
							{
								mMediaItemList.ListAdd(p.Value);
							}
						}

						foreach (KeyValuePair<long, MIV> p in customPlaylistDict)
						{
							if (p.Value.WY != RKQ.Detached && !systemPlaylistDict.ContainsKey(p.Key))
							{
								mMediaItemList.ListAdd(p.Value);
							}
						}

						// Playlists are loaded only after the media items are in place, and their
						// result goes through NB in the same way as the loader's.
						syncResult.NB(mPlaylists.I(false));

						syncResult.CV();

						// The return value is read from kl, so only a run that reaches this line
						// returns true.
						kl = EIN.Completed;

						((PKQ)mMediaItemList).JU();
					}
				}
				finally
				{
					kj.ZW.Z(AMDeviceResKey.Mediatheca);
					AU();

					// The message carrying the display name and final item count is formatted only
					// when JKN.I(MKN.Debug) returns true.
					if (JKN.I(MKN.Debug))
					{
						JKN.I(string.Format(DAV.I(126016), kj.AW.DisplayName, mMediaItemList.Count), MKN.Debug);
					}
					JKN.I(BTV.I(kj.AW.DisplayName, DAV.I(126079)), MKN.Info);
				}
			}
			else
			{
				kl = EIN.Canceled;

				JKN.I(BTV.I(kj.AW.DisplayName, DAV.I(126122)), MKN.Info);
			}

			return kl == EIN.Completed;
		}
		/// <summary>
		/// Records each distinct id once per load, using dict only as a set of seen ids with null
		/// values. A null or empty name adds nothing and does not mark the id. For example, two
		/// named records with ArtistId 5 give one TIV. A record with ArtistId 7 and an empty name
		/// gives none, so a later named record with id 7 is still added.
		/// </summary>
		private void AddData(long id, string name, string feedUrl, Dictionary<long, string> dict, JIV list, HIV type)
		{
			if (!string.IsNullOrEmpty(name))
			{
				if (!dict.ContainsKey(id))
				{
					dict.Add(id, null);
					TIV item = new TIV(id, name, type, XOV.I, feedUrl);
					list.Add(item);
					item.DH();
				}
			}
		}
		public XJN LL(SyncCompletedHandler Sync_Completed, object userState)
		{
			return LL(Sync_Completed, null, userState);
		}
		/// <summary>
		/// Both LL overloads end in JU; the two-argument form passes a null item handler.
		/// </summary>
		public XJN LL(SyncCompletedHandler Sync_Completed, SyncItemCompletedHandler itemSync_Completed, object userState)
		{
			XJN syncResult = JU(Sync_Completed, itemSync_Completed, userState);
			return syncResult;
		}
		/// <summary>
		/// OM runs first. Then every changed media item's JU result goes to kk.I with the caller's
		/// item handler. Only playlists in the Modified state are pushed, and they get no item
		/// handler. SM then builds the returned result with the caller's completion handler.
		/// </summary>
		public XJN JU(SyncCompletedHandler Sync_Completed, SyncItemCompletedHandler itemSync_Completed, object userState)
		{
			OM();

			MIV mediaItem;
			MIV[] mediaItemArray = mMediaItemList.GetChanges();
			for (int i = 0; i < mediaItemArray.Length; i++)
			{
				mediaItem = mediaItemArray[i];
				kk.I(((NVV)mediaItem).JU(itemSync_Completed, userState));
			}

			VMV plist;
			VMV[] plistItemArray = mPlaylists.GetChanges(RKQ.Modified);
			for (int i = 0; i < plistItemArray.Length; i++)
			{
				plist = plistItemArray[i];
				kk.I(plist.JU((SyncItemCompletedHandler)null, OAV.I));
			}

			return SM(Sync_Completed, userState);
		}
		/// <summary>
		/// Chains two steps in one QAN: first a reload through BeginSync with no handler, then
		/// SyncClearThread, so the clear works on freshly loaded lists. Only the QAN carries the
		/// caller's handler and state.
		/// </summary>
		public XJN SW(SyncCompletedHandler Sync_Completed, object userState)
		{
			QAN syncResult = new QAN(Sync_Completed, userState);

			syncResult.YV(BeginSync(null, OAV.I));
			syncResult.YV(new YMN(new OMN(SyncClearThread), OAV.I));

			((YMN)syncResult).PL();
			return syncResult;
		}
		/// <summary>
		/// Media items are removed through Clear, and FG is called on each playlist, each playlist
		/// item, each album and each artist. After OM, changes are pushed in the order albums,
		/// artists, media items, then playlists in any state. SyncClearComplete runs when SM
		/// finishes.
		/// </summary>
		private bool SyncClearThread(YMN syncResult, object userState)
		{
			mMediaItemList.Clear();

			foreach (VMV plist in mPlaylists)
			{
				plist.FG();
				foreach (SMV plistItem in plist.IG)
				{
					plistItem.FG();
				}
			}
			foreach (TIV albumItem in mAlbumList)
			{
				albumItem.FG();
			}
			foreach (TIV argistItem in mArtistList)
			{
				argistItem.FG();
			}

			OM();

			TIV albumItem2;
			TIV[] albumItemArray = mAlbumList.GetChanges();
			for (int i = 0; i < albumItemArray.Length; i++)
			{
				albumItem2 = albumItemArray[i];
				kk.I(albumItem2.JU(null, OAV.I));
			}

			TIV argistItem2;
			TIV[] argistItemArray = mArtistList.GetChanges();
			for (int i = 0; i < argistItemArray.Length; i++)
			{
				argistItem2 = argistItemArray[i];
				kk.I(argistItem2.JU(null, OAV.I));
			}

			MIV mediaItem;
			MIV[] mediaItemArray = mMediaItemList.GetChanges();
			for (int i = 0; i < mediaItemArray.Length; i++)
			{
				mediaItem = mediaItemArray[i];
				kk.I(((NVV)mediaItem).JU((SyncItemCompletedHandler)null, OAV.I));
			}

			VMV plist2;
			VMV[] plistItemArray = mPlaylists.GetChanges();
			for (int i = 0; i < plistItemArray.Length; i++)
			{
				plist2 = plistItemArray[i];
				kk.I(plist2.JU((SyncItemCompletedHandler)null, OAV.I));
			}

			return syncResult.BB(SM(new SyncCompletedHandler(SyncClearComplete), OAV.I));
		}
		/// <summary>
		/// Only a Passed result accepts the changes on media items and playlists, empties the
		/// artist, album and genre lists and sets kl to Completed. Any other result sets kl to
		/// Canceled and leaves those lists as they are. JU is called on both lists in either case.
		/// </summary>
		private void SyncClearComplete(object sender, SyncCompletedEventArgs e)
		{
			if (e.Result == PRN.Passed)
			{
				mMediaItemList.AcceptChanges();
				mPlaylists.AcceptChanges();

				mArtistList.Clear();
				mAlbumList.Clear();
				mGenreList.Clear();

				kl = EIN.Completed;
			}
			else
			{
				kl = EIN.Canceled;
			}

			((PKQ)mMediaItemList).JU();
			((PKQ)mPlaylists).JU();
		}
		/// <summary>
		/// Music returns a VJN at once without reading anything. PlayList does the same when kl is
		/// already Completed and otherwise starts a load through I. All runs SW, and any other SJP
		/// value throws ArgumentOutOfRangeException.
		/// </summary>
		public XJN XW(SJP DataType, SyncCompletedHandler Sync_Completed, object userState)
		{
			switch (DataType)
			{
				case SJP.Music:
					return new VJN(true, Sync_Completed, userState);
				case SJP.PlayList:
					if (kl == EIN.Completed)
					{
						return new VJN(true, Sync_Completed, userState);
					}

					return I(Sync_Completed, userState);
				case SJP.All:
					return SW(Sync_Completed, userState);
			}

			throw new ArgumentOutOfRangeException("Type");
		}
		public XJN NW(SJP DataType, SyncCompletedHandler Sync_Completed, object userState)
		{
			return null;
		}

		/// <summary>
		/// Linear scan comparing each item's NL; returns null when no item has that id.
		/// </summary>
		public override NVV VF(long id)
		{
			return mMediaItemList.UQ(id);
		}
		
		public int SyncVersion
		{
			get
			{
				return ((PKQ)mMediaItemList).AU;
			}
		}
		public KIN DL
		{
			get
			{
				return mRuleOptions;
			}
		}
		/// <summary>
		/// Returns the shared static array itself, not a copy.
		/// </summary>
		public string[] JW
		{
			get
			{
				return TemporaryFolders;
			}
		}
		public JXP AW
		{
			get
			{
				return MNS.DL(HOB.iOS);
			}
		}
		/// <summary>
		/// This property and the explicit BAP property return the same RIV object; the artist,
		/// album, genre and playlist pairs below likewise share one object each.
		/// </summary>
		public RIV HI
		{
			get
			{
				return mMediaItemList;
			}
		}
		VAP BAP.HI
		{
			get
			{
				return mMediaItemList;
			}
		}
		public JIV LX
		{
			get
			{
				return mArtistList;
			}
		}
		PAP VNP.LX
		{
			get
			{
				return mArtistList;
			}
		}
		public JIV WX
		{
			get
			{
				return mAlbumList;
			}
		}
		PAP VNP.WX
		{
			get
			{
				return mAlbumList;
			}
		}
		public JIV QX
		{
			get
			{
				return mGenreList;
			}
		}
		PAP VNP.QX
		{
			get
			{
				return mGenreList;
			}
		}
		public QMV DX
		{
			get
			{
				return mPlaylists;
			}
		}
		public override QMV PF
		{
			get
			{
				return mPlaylists;
			}
		}
		YJP ONP.DX
		{
			get
			{
				return mPlaylists;
			}
		}
		public override int BM
		{
			get
			{
				return 20;
			}
		}
        #endregion
    }
}
