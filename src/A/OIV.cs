/*
 * Loads a device's video library into playlists and into artist, album and genre lists, and sends
 * local changes back. A load runs as a synchronized task: it sets aside items flagged Pending or
 * Local, clears every list, rebuilds one Library playlist from the device records, then appends
 * the kept items that are not Detached. A refresh chains a load with ResyncAll and accepts changes
 * only on success. The field kl carries the Loading, Loaded or Failed state between these paths.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;

namespace A
{
	internal class OIV : LSV, UJP, VNP, PJP, DRN, CIN, HIN, FIN, XNP
	{
		public OIV(OJV device) : base(device)
		{
			playlists = new XIV(this);
		}

		public XJN I(SyncCompletedHandler completed, object state)
		{
			YMN ymn = this.CreateLoadTask(completed, state);
			this.kl = EIN.Loading;
			bool flag = ymn.PL();
			return ymn;
		}

		private YMN CreateLoadTask(SyncCompletedHandler completed, object state)
		{
			YMN ymn = new YMN(new OMN(this.LoadLibrary), (object)null, completed, state);
			this.kj.zn.LL(ymn);
			return ymn;
		}

		/// <summary>
		/// Synchronized locks on this instance, so two loads of the same library cannot overlap.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private bool LoadLibrary(YMN task, object state)
		{
			this.kl = EIN.Loading;
			task.YV = 5;
			if (!this.kj.ZW.I.BL)
			{
				// Write access follows the device state at each load; capabilities is per instance, so
				// this change applies to this library only.
				capabilities &= ~KIN.Write;
			}
			else
			{
				capabilities |= KIN.Write;
			}
			task.BB(this.kk.DL((SyncCompletedHandler)null, OAV.I));
			NOV nov = new NOV(this, true, null, OAV.I);
			// Everything below runs only if task.NB accepts nov; otherwise the state becomes
			// Failed and false is returned.
			if (task.NB(nov))
			{
				task.CV();
				JKN.I(BTV.I(this.kj.AW.DisplayName, DAV.I(125702)), MKN.Info);
				// Pending and Local items are set aside by id before the lists are cleared.
				// Pending is tested first, so an item with both flags lands only in pendingItems.
				// A repeated id across playlists makes Dictionary.Add throw.
				Dictionary<long, SIV> pendingItems = new Dictionary<long, SIV>();
				Dictionary<long, SIV> localItems = new Dictionary<long, SIV>();
				foreach (LAP lap in this.playlists)
				{
					for (int i = lap.IG.Count - 1; i >= 0; i--)
					{
						SIV item = NEV.I(lap.IG[i]);
						if ((item.GL & BNP.Pending) == BNP.Pending)
						{
							pendingItems.Add(item.NL, item);
						}
						else if ((item.GL & BNP.Local) == BNP.Local)
						{
							localItems.Add(item.NL, item);
						}
					}
				}
				this.playlists.ListClear();
				task.CV();
				this.albums.ListClear();
				this.artists.ListClear();
				this.genres.ListClear();
				this.JU();
				// The matching ZW.Z call sits in the finally block, so it runs even when reading
				// the records throws.
				this.kj.ZW.I(AMDeviceResKey.MediaLibrary);
				try
				{
					using (OOV oov = nov.YV)
					{
						// Each map remembers ids already turned into a category, so an artist,
						// album or genre shared by many records is added once.
						Dictionary<long, string> artistIds = new Dictionary<long, string>();
						Dictionary<long, string> albumIds = new Dictionary<long, string>();
						Dictionary<long, string> genreIds = new Dictionary<long, string>();
						MediaCategoryType mediaCategoryType = MediaCategoryType.Videos | MediaCategoryType.Movies | MediaCategoryType.TVShows | MediaCategoryType.MusicVideos | MediaCategoryType.VideoPodcasts | MediaCategoryType.HomeVideos;
						ICollection<NVV.MediaRecord> collection = oov.DL(mediaCategoryType);
						this.km = oov.OL();
						task.CV();
						string title = RCR.I(DAV.I(125749), DAV.I(125782));
						// All device records go into one playlist with id 0 and category Library.
						// It is editable and visible but lacks the rename, delete and reorder
						// rights that XIV.Z gives new playlists.
						PIV piv = new PIV(this, 0L, title, HNP.Library, BNP.CanEdit | BNP.Visible);
						this.playlists.ListAdd(piv);
						foreach (NVV.MediaRecord record in collection)
						{
							// A record is kept when its media type is Video, its category is
							// Videos, or its raw category value is 4096. Ids held in localItems or
							// pendingItems are skipped, so the kept objects stand in for the
							// device copies.
							if (record.MediaType == MediaType.Video || record.Category == MediaCategoryType.Videos || 4096 == (int)record.Category)
							{
								if (!localItems.ContainsKey(record.Id))
								{
									if (!pendingItems.ContainsKey(record.Id))
									{
										SIV item = new SIV(piv, record);
										piv.IG.ListAdd(item);
										item.DH();
										this.AddCategory(record.ArtistId, record.Artist, string.Empty, artistIds, this.artists, HIV.Z);
										this.AddCategory(record.AlbumId, record.Album, record.FeedURL, albumIds, this.albums, HIV.I);
										this.AddCategory(record.GenreId, record.Genre, string.Empty, genreIds, this.genres, HIV.DL);
									}
								}
							}
						}
						piv.DH();
						task.CV();
						// Kept items follow the device records, pending ones before local ones,
						// and any whose WY is Detached are dropped.
						foreach (KeyValuePair<long, SIV> keyValuePair in pendingItems)
						{
							if (keyValuePair.Value.WY != RKQ.Detached)
							{
								piv.IG.ListAdd(keyValuePair.Value);
							}
						}
						foreach (KeyValuePair<long, SIV> keyValuePair2 in localItems)
						{
							if (keyValuePair2.Value.WY != RKQ.Detached)
							{
								piv.IG.ListAdd(keyValuePair2.Value);
							}
						}
						this.kl = EIN.Loaded;
						((PKQ)this.playlists).JU();
					}
				}
				finally
				{
					this.kj.ZW.Z(AMDeviceResKey.MediaLibrary);
					this.AU();
					// The level check avoids computing EN, which walks every playlist, when debug
					// logging is off.
					if (JKN.I(MKN.Debug))
					{
						JKN.I(string.Format(DAV.I(125803), this.kj.AW.DisplayName, this.EN), MKN.Debug);
					}
					JKN.I(BTV.I(this.kj.AW.DisplayName, DAV.I(125866)), MKN.Info);
				}
			}
			else
			{
				JKN.I(BTV.I(this.kj.AW.DisplayName, DAV.I(125909)), MKN.Info);
				this.kl = EIN.Failed;
			}
			return this.kl == EIN.Loaded;
		}

		/// <summary>
		/// Adds one TIV per id and skips null or empty names; only the keys of seen matter.
		/// Example: two records with ArtistId 7 yield one artist entry, named from the first
		/// record.
		/// </summary>
		private void AddCategory(long id, string name, string feedUrl, Dictionary<long, string> seen, JIV list, HIV kind)
		{
			if (!string.IsNullOrEmpty(name) && !seen.ContainsKey(id))
			{
				seen.Add(id, null);
				TIV tiv = new TIV(id, name, kind, XOV.None, feedUrl);
				list.Add(tiv);
				tiv.DH();
			}
		}

		public XJN LL(SyncCompletedHandler completed, object state)
		{
			return this.LL(completed, null, state);
		}

		public XJN LL(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object state)
		{
			return this.JU(completed, itemCompleted, state);
		}

		/// <summary>
		/// OM runs first. Then each changed playlist's task, which also covers its changed items,
		/// goes to kk.I in GetChanges order, and SM's task is returned last.
		/// </summary>
		public XJN JU(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object state)
		{
			this.OM();
			PIV[] changes = this.playlists.GetChanges();
			for (int i = 0; i < changes.Length; ++i)
			{
				PIV piv = changes[i];
				this.kk.I(piv.JU(itemCompleted, state));
			}
			return this.SM(completed, state);
		}

		public XJN SW(SyncCompletedHandler completed, object state)
		{
			QAN qan = new QAN(completed, state);
			qan.YV(this.CreateLoadTask(null, OAV.I));
			qan.YV(new YMN(new OMN(this.ResyncAll), OAV.I));
			bool flag = qan.PL();
			return qan;
		}

		/// <summary>
		/// FG is called on every playlist, each of its items, and every album and artist before the
		/// save, whose completion goes to OnResyncCompleted.
		/// </summary>
		private bool ResyncAll(YMN task, object state)
		{
			foreach (LAP lap in this.playlists)
			{
				PIV piv = SEV.I(lap);
				piv.FG();
				foreach (DAP dap in piv.IG)
				{
					((IKQ)dap).FG();
				}
			}
			foreach (SAP sap in this.albums)
			{
				TIV album = ZGV.I(sap);
				album.FG();
			}
			foreach (SAP sap2 in this.artists)
			{
				TIV artist = ZGV.I(sap2);
				artist.FG();
			}
			return task.BB(this.JU(new SyncCompletedHandler(this.OnResyncCompleted), null, OAV.I));
		}

		/// <summary>
		/// On success all four lists accept their changes and the state becomes Loaded, otherwise
		/// Failed; the playlists' JU runs in both cases.
		/// </summary>
		private void OnResyncCompleted(object sender, SyncCompletedEventArgs e)
		{
			if (e.Result == PRN.Success)
			{
				this.playlists.AcceptChanges();
				this.artists.AcceptChanges();
				this.albums.AcceptChanges();
				this.genres.AcceptChanges();
				this.kl = EIN.Loaded;
			}
			else
			{
				this.kl = EIN.Failed;
			}
			((PKQ)this.playlists).JU();
		}

		public XJN XW(SJP mode, SyncCompletedHandler completed, object state)
		{
			// Skip, and Load on a library already Loaded, finish at once with a VJN. Otherwise
			// Load starts I, Refresh runs SW, and any other mode throws.
			switch (mode)
			{
			case SJP.Skip:
				return new VJN(true, completed, state);
			case SJP.Load:
				if (this.kl == EIN.Loaded)
				{
					return new VJN(true, completed, state);
				}
				return this.I(completed, state);
			case SJP.Refresh:
				return this.SW(completed, state);
			default:
				throw new ArgumentOutOfRangeException(DAV.I(4555));
			}
		}

		public XJN NW(SJP mode, SyncCompletedHandler completed, object state)
		{
			return null;
		}

		public override NVV VF(long id)
		{
			foreach (LAP lap in this.playlists)
			{
				PIV piv = SEV.I(lap);
				NVV nvv = piv.IG.UQ(id);
				if (null != nvv)
				{
					return nvv;
				}
			}
			return null;
		}

		public QAP HZ
		{
			get
			{
				return this.playlists;
			}
		}

		public override QMV PF
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Items of every playlist except Smart ones are summed, so an item in two counted
		/// playlists counts twice. Example: a Library with 10 items plus a Smart playlist with 4
		/// gives 10.
		/// </summary>
		public int EN
		{
			get
			{
				int num = 0;
				foreach (LAP lap in this.playlists)
				{
					PIV piv = SEV.I(lap);
					if (piv.Category != HNP.Smart)
					{
						num += piv.IG.Count;
					}
				}
				return num;
			}
		}

		public int SyncVersion
		{
			get
			{
				return ((PKQ)this.playlists).AU;
			}
		}

		public KIN DL
		{
			get
			{
				return capabilities;
			}
		}

		public string[] JW
		{
			get
			{
				return OIV.qe;
			}
		}

		public JXP AW
		{
			get
			{
				return MNS.DL(this.kj.AW.ScreenSize, MediaType.Video, HOB.High);
			}
		}

		public JIV LX
		{
			get
			{
				return this.artists;
			}
		}

		PAP VNP.LX
		{
			get
			{
				return this.artists;
			}
		}

		public JIV WX
		{
			get
			{
				return this.albums;
			}
		}

		PAP VNP.WX
		{
			get
			{
				return this.albums;
			}
		}

		public JIV QX
		{
			get
			{
				return this.genres;
			}
		}

		PAP VNP.QX
		{
			get
			{
				return this.genres;
			}
		}

		public override int BM
		{
			get
			{
				return 20;
			}
		}

		internal static string[] qe = new string[]
		{
			DAV.I(23484),
			DAV.I(23491),
			DAV.I(23498),
			DAV.I(23505),
			DAV.I(23512)
		};

		/// <summary>
		/// Starts with Read and Write; LoadLibrary clears or restores Write on each load.
		/// </summary>
		private KIN capabilities = KIN.Read | KIN.Write;

		private XIV playlists;

		private JIV artists = new JIV();

		private JIV albums = new JIV();

		private JIV genres = new JIV();
	}
}
