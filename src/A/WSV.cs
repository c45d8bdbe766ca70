/*
 * Keeps one device's tracks, playlists and three tag collections, rebuilding them from a database
 * read through NOV and handing each changed item's JU result to kk.I. Loading runs as a YMN task
 * around LoadFromDevice; JU recounts tag usage and sends the change lists before finishing through
 * SM; SW chains a reload with ResyncAll, which calls FG on every item before sending all changes.
 * The kl field holds the load state: (EIN)1 while loading, (EIN)2 on success, (EIN)4 on failure,
 * and XW reads it to decide whether a load is needed.
 */
using System;
using DAV = A.DAV;
using OJV = A.OJV;
using LAV = A.LAV;
using LSV = A.LSV;
using YMN = A.YMN;
using XJN = A.XJN;
using SNP = A.SNP;
using PJP = A.PJP;
using DRN = A.DRN;
using QSV = A.QSV;
using FIN = A.FIN;
using HIN = A.HIN;
using CIN = A.CIN;
using ONP = A.ONP;
using VNP = A.VNP;
using XNP = A.XNP;
using IVV = A.IVV;
using QMV = A.QMV;
using KIN = A.KIN;
using JIV = A.JIV;
using EIN = A.EIN;
using BTV = A.BTV;
using MKN = A.MKN;
using NVV = A.NVV;
using HIV = A.HIV;
using TIV = A.TIV;
using NOV = A.NOV;
using OOV = A.OOV;
using PKQ = A.PKQ;
using OMN = A.OMN;
using DNP = A.DNP;
using JKN = A.JKN;
using OAV = A.OAV;
using FHV = A.FHV;
using SAP = A.SAP;
using ZGV = A.ZGV;
using EJP = A.EJP;
using TGV = A.TGV;
using SMV = A.SMV;
using KJP = A.KJP;
using HGV = A.HGV;
using VMV = A.VMV;
using QAN = A.QAN;
using PRN = A.PRN;
using IIV = A.IIV;
using OIV = A.OIV;
using SJP = A.SJP;
using XOV = A.XOV;
using VJN = A.VJN;
using MNS = A.MNS;
using JXP = A.JXP;
using RNP = A.RNP;
using HOB = A.HOB;
using MNP = A.MNP;
using BSV = A.BSV;
using RKQ = A.RKQ;
using RCR = A.RCR;

namespace A
{
	internal class WSV : LSV, SNP, PJP, DRN, CIN, HIN, FIN, ONP, VNP, XNP
	{
		/// <summary>
		/// Twelve strings filled once by the static constructor and shared by all instances; CS and
		/// JW return this same array rather than a copy, so a caller's writes are seen everywhere.
		/// </summary>
		internal static string[] kn;

		private const UIN defaultKind = (UIN)7;

		private QSV categories;

		private IVV tracks;

		private QMV playlists;

		/// <summary>
		/// Starts as 3; every load sets or clears bit 2 to match kj.ZW.I.BL, while bit 1 is not
		/// changed anywhere here.
		/// </summary>
		private KIN capabilities = (KIN)3;

		private JIV primaryTags = new JIV();

		private JIV secondaryTags = new JIV();

		private JIV genreTags = new JIV();

		public WSV(OJV connection) : base(connection)
		{
			tracks = new IVV(this);
			playlists = new QMV(this);
		}

		static WSV()
		{
			string[] extensions = LAV.I(12);
			extensions[0] = DAV.I(23484);
			extensions[1] = DAV.I(23491);
			extensions[2] = DAV.I(23498);
			extensions[3] = DAV.I(23505);
			extensions[4] = DAV.I(23512);
			extensions[5] = DAV.I(21904);
			extensions[6] = DAV.I(23519);
			extensions[7] = DAV.I(23526);
			extensions[8] = DAV.I(23533);
			extensions[9] = DAV.I(23540);
			extensions[10] = DAV.I(23547);
			extensions[11] = DAV.I(23554);
			kn = extensions;
		}

		/// <summary>
		/// The task is handed to kj.zn.LL inside CreateLoadTask before kl is set and PL is called;
		/// the returned XJN is that task, carrying completed and state.
		/// </summary>
		public XJN I(ZALRELIN.Device.SyncCompletedHandler completed, object state)
		{
			YMN task = CreateLoadTask(completed, state);
			kl = (EIN)1;
			bool started = task.PL();
			return task;
		}

		private YMN CreateLoadTask(ZALRELIN.Device.SyncCompletedHandler completed, object state)
		{
			YMN task = new YMN(new OMN(LoadFromDevice), null, completed, state);
			bool queued = kj.zn.LL(task);
			return task;
		}

		/// <summary>
		/// Synchronized locks this instance, so LoadFromDevice and ResyncAll never run at the same
		/// time on one object. kl is set here as well because the SW path reaches this method
		/// without going through I.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		private bool LoadFromDevice(YMN task, object state)
		{
			kl = (EIN)1;
			task.YV = 6;
			if (!kj.ZW.I.BL)
			{
				capabilities &= ~(KIN)2;
			}
			else
			{
				capabilities |= (KIN)2;
			}
			bool flushed = task.BB(kk.DL(null, OAV.I));
			NOV reader = new NOV(this, true, null, OAV.I);
			// Only when task.NB accepts the reader are the collections rebuilt; otherwise kl
			// becomes (EIN)4, a message is logged and false is returned with the collections
			// untouched.
			if (task.NB(reader))
			{
				task.CV();
				JKN.I(BTV.I(kj.AW.DisplayName, DAV.I(23284)), (MKN)1);
				// Tracks with GL bit 8 or bit 32 are saved by NL before the list is cleared, so
				// they survive the rebuild; a track with GL 40 has both bits and lands in both
				// maps. Dictionary.Add throws on a repeated NL, which ends the load before
				// anything is cleared.
				System.Collections.Generic.Dictionary<long, NVV> localTracks = new System.Collections.Generic.Dictionary<long, NVV>();
				System.Collections.Generic.Dictionary<long, NVV> editedTracks = new System.Collections.Generic.Dictionary<long, NVV>();
				int index;
				for (index = tracks.Count - 1; index >= 0; index--)
				{
					NVV track = FHV.I(tracks[index]);
					if (((int)track.GL & 8) == 8)
					{
						localTracks.Add(track.NL, track);
					}
					if (((int)track.GL & 32) == 32)
					{
						editedTracks.Add(track.NL, track);
					}
				}
				// Clearing, loading and merging each take the tracks SyncRoot lock separately, so
				// another holder of that lock can see the list empty or partly filled between
				// these blocks; the tag lists are cleared without it.
				object clearLock = tracks.SyncRoot;
				System.Threading.Monitor.Enter(clearLock);
				try
				{
					tracks.ListClear();
				}
				finally
				{
					System.Threading.Monitor.Exit(clearLock);
				}
				secondaryTags.ListClear();
				primaryTags.ListClear();
				genreTags.ListClear();
				task.CV();
				// Used only by AddTag to drop repeated ids within this load; values stay null.
				// They start empty, so every tag is rebuilt from the records.
				System.Collections.Generic.Dictionary<long, string> primaryIds = new System.Collections.Generic.Dictionary<long, string>();
				System.Collections.Generic.Dictionary<long, string> secondaryIds = new System.Collections.Generic.Dictionary<long, string>();
				System.Collections.Generic.Dictionary<long, string> genreIds = new System.Collections.Generic.Dictionary<long, string>();
				// Paired with kj.ZW.Z on the same key in the finally below, which runs even if
				// reading the database throws.
				base.JU();
				kj.ZW.I((ZALRELIN.Device.IOS.Protocols.AMDeviceResKey)8);
				try
				{
					using (OOV database = reader.YV)
					{
						// When database.I is false nothing is read, the collections stay empty,
						// and kl still reaches (EIN)2.
						if (database.I)
						{
							// 8067 is 1+2+128+256+512+1024+2048+4096, the union of the eight
							// category bits QSV recognises, so records of every one of those
							// categories are requested.
							ZALRELIN.Device.MediaCategoryType allCategories = (ZALRELIN.Device.MediaCategoryType)8067;
							System.Collections.Generic.ICollection<NVV.MediaRecord> mediaRecords = database.DL(allCategories);
							System.Collections.Generic.ICollection<TIV.AIV> secondaryRecords = database.LL();
							System.Collections.Generic.ICollection<TIV.AIV> primaryRecords = database.WL();
							km = database.OL();
							task.CV();
							object loadLock = tracks.SyncRoot;
							System.Threading.Monitor.Enter(loadLock);
							try
							{
								// Primary tags get an empty extra value and secondary tags get
								// record.Z; within each list the first record for an id wins.
								System.Collections.Generic.IEnumerator<TIV.AIV> primaryEnumerator = primaryRecords.GetEnumerator();
								try
								{
									while (primaryEnumerator.MoveNext())
									{
										TIV.AIV record = primaryEnumerator.Current;
										AddTag(record.I, record.qs, string.Empty, primaryIds, primaryTags, HIV.Z);
									}
								}
								finally
								{
									if (primaryEnumerator != null)
									{
										primaryEnumerator.Dispose();
									}
								}
								System.Collections.Generic.IEnumerator<TIV.AIV> secondaryEnumerator = secondaryRecords.GetEnumerator();
								try
								{
									while (secondaryEnumerator.MoveNext())
									{
										TIV.AIV record = secondaryEnumerator.Current;
										AddTag(record.I, record.qs, record.Z, secondaryIds, secondaryTags, HIV.I);
									}
								}
								finally
								{
									if (secondaryEnumerator != null)
									{
										secondaryEnumerator.Dispose();
									}
								}
								System.Collections.Generic.IEnumerator<NVV.MediaRecord> mediaEnumerator = mediaRecords.GetEnumerator();
								try
								{
									while (mediaEnumerator.MoveNext())
									{
										NVV.MediaRecord record = mediaEnumerator.Current;
										// A record whose Id matches a saved track is skipped, so
										// the kept in-memory track replaces the database copy.
										// Genre tags come only from records turned into new
										// tracks.
										if (!editedTracks.ContainsKey(record.Id) && !localTracks.ContainsKey(record.Id))
										{
											NVV track = new NVV(this, record);
											tracks.ListAdd(track);
											track.DH();
											AddTag(record.GenreId, record.Genre, record.FeedURL, genreIds, genreTags, HIV.DL);
										}
									}
								}
								finally
								{
									if (mediaEnumerator != null)
									{
										mediaEnumerator.Dispose();
									}
								}
							}
							finally
							{
								System.Threading.Monitor.Exit(loadLock);
							}
							task.CV();
							object mergeLock = tracks.SyncRoot;
							System.Threading.Monitor.Enter(mergeLock);
							try
							{
								// Saved tracks are re-added unless WY is (RKQ)1, along with their
								// three tags using CU as the extra value. A track in both maps is
								// skipped by the second loop, so one with GL 40 is added once.
								foreach (System.Collections.Generic.KeyValuePair<long, NVV> pair in localTracks)
								{
									System.Collections.Generic.KeyValuePair<long, NVV> entry = pair;
									if (entry.Value.WY != (RKQ)1)
									{
										tracks.ListAdd(entry.Value);
										AddTag(entry.Value.AU, entry.Value.LI, entry.Value.CU, primaryIds, primaryTags, HIV.Z);
										AddTag(entry.Value.JU, entry.Value.WI, entry.Value.CU, secondaryIds, secondaryTags, HIV.I);
										AddTag(entry.Value.TU, entry.Value.QI, entry.Value.CU, genreIds, genreTags, HIV.DL);
									}
								}
								foreach (System.Collections.Generic.KeyValuePair<long, NVV> pair in editedTracks)
								{
									System.Collections.Generic.KeyValuePair<long, NVV> entry = pair;
									if (entry.Value.WY != (RKQ)1 && !localTracks.ContainsKey(entry.Key))
									{
										tracks.ListAdd(entry.Value);
										AddTag(entry.Value.AU, entry.Value.LI, entry.Value.CU, primaryIds, primaryTags, HIV.Z);
										AddTag(entry.Value.JU, entry.Value.WI, entry.Value.CU, secondaryIds, secondaryTags, HIV.I);
										AddTag(entry.Value.TU, entry.Value.QI, entry.Value.CU, genreIds, genreTags, HIV.DL);
									}
								}
							}
							finally
							{
								System.Threading.Monitor.Exit(mergeLock);
							}
							bool playlistsLoaded = task.NB(playlists.I(false));
						}
						task.CV();
						kl = (EIN)2;
						int version = ((PKQ)tracks).JU();
					}
				}
				finally
				{
					// Always runs: releases key 8, calls AU, logs display name and track count
					// when JKN.I((MKN)2) returns true, and logs the end of the load.
					kj.ZW.Z((ZALRELIN.Device.IOS.Protocols.AMDeviceResKey)8);
					AU();
					if (JKN.I((MKN)2))
					{
						JKN.I(string.Format(DAV.I(23331), kj.AW.DisplayName, tracks.Count), (MKN)2);
					}
					JKN.I(BTV.I(kj.AW.DisplayName, DAV.I(23394)), (MKN)1);
				}
			}
			else
			{
				kl = (EIN)4;
				JKN.I(BTV.I(kj.AW.DisplayName, DAV.I(23437)), (MKN)1);
			}
			// True only when kl reached (EIN)2; an exception in the loading block propagates after
			// the finally instead of returning.
			return kl == (EIN)2;
		}

		/// <summary>
		/// Adds a TIV with state (XOV)0 unless the name is null or empty or the id is already
		/// known. For example id 7 named A then id 7 named B keeps only A, while an empty name
		/// leaves id 7 free for a later record. DH is called only after the tag is in target.
		/// </summary>
		private void AddTag(long id, string name, string extra, System.Collections.Generic.Dictionary<long, string> knownIds, JIV target, HIV kind)
		{
			if (!string.IsNullOrEmpty(name))
			{
				if (!knownIds.ContainsKey(id))
				{
					knownIds.Add(id, null);
					XOV state = (XOV)0;
					TIV tag = new TIV(id, name, kind, state, extra);
					target.Add(tag);
					tag.DH();
				}
			}
		}

		public XJN LL(ZALRELIN.Device.SyncCompletedHandler completed, object state)
		{
			return LL(completed, null, state);
		}

		public XJN LL(ZALRELIN.Device.SyncCompletedHandler completed, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state)
		{
			XJN result = JU(completed, itemCompleted, state);
			return result;
		}

		/// <summary>
		/// OM and UpdateTagUsage run before any change list is read, so FG calls on unused tags
		/// happen before the tag lists report their changes. Each changed track's JU gets
		/// itemCompleted and state, while playlists and tags get null and OAV.I; genre tags are not
		/// sent here.
		/// </summary>
		public XJN JU(ZALRELIN.Device.SyncCompletedHandler completed, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state)
		{
			bool prepared = OM();
			UpdateTagUsage();
			NVV[] changedTracks = tracks.GetChanges();
			for (int trackIndex = 0; trackIndex < YGV.I(changedTracks); trackIndex++)
			{
				NVV track = changedTracks[trackIndex];
				kk.I(track.JU(itemCompleted, state));
			}
			VMV[] changedPlaylists = playlists.GetChanges();
			for (int playlistIndex = 0; playlistIndex < EGV.I(changedPlaylists); playlistIndex++)
			{
				VMV playlist = changedPlaylists[playlistIndex];
				kk.I(playlist.JU(null, OAV.I));
			}
			TIV[] changedSecondaryTags = secondaryTags.GetChanges();
			for (int secondaryIndex = 0; secondaryIndex < GGV.I(changedSecondaryTags); secondaryIndex++)
			{
				TIV tag = changedSecondaryTags[secondaryIndex];
				kk.I(tag.JU(null, OAV.I));
			}
			TIV[] changedPrimaryTags = primaryTags.GetChanges();
			for (int primaryIndex = 0; primaryIndex < GGV.I(changedPrimaryTags); primaryIndex++)
			{
				TIV tag = changedPrimaryTags[primaryIndex];
				kk.I(tag.JU(null, OAV.I));
			}
			return SM(completed, state);
		}

		/// <summary>
		/// Counts, per tag id, the tracks that refer to it through JU or AU, then calls FG on every
		/// tag left at 0. Secondary tags register first, so a primary tag sharing an id with one is
		/// neither counted nor passed to FG. Tracks with WY (RKQ)8 are not counted. Example: a
		/// track with JU 3 and AU 9 adds 1 to tags 3 and 9; one with both set to 3 adds 2 to tag 3.
		/// </summary>
		private void UpdateTagUsage()
		{
			System.Collections.Generic.Dictionary<long, TIV> tagsById = new System.Collections.Generic.Dictionary<long, TIV>();
			foreach (SAP item in secondaryTags)
			{
				TIV tag = ZGV.I(item);
				if (!tagsById.ContainsKey(tag.NL))
				{
					tag.JU = 0;
					tagsById.Add(tag.NL, tag);
				}
			}
			foreach (SAP item in primaryTags)
			{
				TIV tag = ZGV.I(item);
				if (!tagsById.ContainsKey(tag.NL))
				{
					tag.JU = 0;
					tagsById.Add(tag.NL, tag);
				}
			}
			foreach (DNP item in tracks)
			{
				NVV track = FHV.I(item);
				if (track.WY != (RKQ)8)
				{
					TIV tag;
					if (tagsById.TryGetValue(track.JU, out tag))
					{
						tag.JU++;
					}
					if (tagsById.TryGetValue(track.AU, out tag))
					{
						tag.JU++;
					}
				}
			}
			foreach (TIV tag in tagsById.Values)
			{
				if (tag.JU == 0)
				{
					tag.FG();
				}
			}
		}

		/// <summary>
		/// The load step runs first with no handler of its own, then ResyncAll; completed and state
		/// belong to the QAN batch.
		/// </summary>
		public XJN SW(ZALRELIN.Device.SyncCompletedHandler completed, object state)
		{
			QAN batch = new QAN(completed, state);
			batch.YV(CreateLoadTask(null, OAV.I));
			batch.YV(new YMN(new OMN(ResyncAll), OAV.I));
			bool started = batch.PL();
			return batch;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		private bool ResyncAll(YMN task, object state)
		{
			foreach (DNP item in tracks)
			{
				NVV track = FHV.I(item);
				track.FG();
			}
			foreach (EJP item in playlists)
			{
				VMV playlist = TGV.I(item);
				playlist.FG();
				foreach (KJP entryItem in playlist.IG)
				{
					SMV entry = HGV.I(entryItem);
					entry.FG();
				}
			}
			foreach (SAP item in secondaryTags)
			{
				TIV tag = ZGV.I(item);
				tag.FG();
			}
			foreach (SAP item in primaryTags)
			{
				TIV tag = ZGV.I(item);
				tag.FG();
			}
			OM();
			foreach (TIV tag in secondaryTags.GetChanges())
			{
				kk.I(tag.JU(null, OAV.I));
			}
			foreach (TIV tag in primaryTags.GetChanges())
			{
				kk.I(tag.JU(null, OAV.I));
			}
			foreach (NVV track in tracks.GetChanges())
			{
				kk.I(track.JU(null, OAV.I));
			}
			foreach (VMV playlist in playlists.GetChanges())
			{
				kk.I(playlist.JU(null, OAV.I));
			}
			return task.BB(SM(new ZALRELIN.Device.SyncCompletedHandler(OnSyncCompleted), OAV.I));
		}

		/// <summary>
		/// On result (PRN)1 tracks and playlists accept their changes, all three tag lists are
		/// emptied through Clear, and kl becomes (EIN)2; any other result only sets kl to (EIN)4.
		/// </summary>
		private void OnSyncCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			if (e.Result == (PRN)1)
			{
				tracks.AcceptChanges();
				playlists.AcceptChanges();
				primaryTags.Clear();
				secondaryTags.Clear();
				genreTags.Clear();
				kl = (EIN)2;
			}
			else
			{
				kl = (EIN)4;
			}
			int trackVersion = ((PKQ)tracks).JU();
			int playlistVersion = ((PKQ)playlists).JU();
		}

		/// <summary>
		/// Mode 1 returns a VJN built with true and does not load; mode 2 loads only when kl is not
		/// already (EIN)2; mode 3 runs SW; any other mode throws ArgumentOutOfRangeException.
		/// </summary>
		public XJN XW(SJP mode, ZALRELIN.Device.SyncCompletedHandler completed, object state)
		{
			switch (mode)
			{
			case (SJP)1:
				return new VJN(true, completed, state);
			case (SJP)2:
				if (kl == (EIN)2)
				{
					return new VJN(true, completed, state);
				}
				return I(completed, state);
			case (SJP)3:
				return SW(completed, state);
			default:
				throw new ArgumentOutOfRangeException(DAV.I(4555));
			}
		}

		public XJN NW(SJP mode, ZALRELIN.Device.SyncCompletedHandler completed, object state)
		{
			return null;
		}

		public override NVV VF(long id)
		{
			return tracks.UQ(id);
		}

		public override System.Collections.IEnumerable OF()
		{
			return tracks;
		}

		/// <summary>
		/// Categories 128 and 256 map to kn, 1 and 2048 to IIV.qm, and 2, 512, 1024 and 4096 to
		/// OIV.qe; any other value, including combined bits, gets LAV.I(0).
		/// </summary>
		public string[] CS(ZALRELIN.Device.MediaCategoryType category)
		{
			switch (category)
			{
			case (ZALRELIN.Device.MediaCategoryType)128:
			case (ZALRELIN.Device.MediaCategoryType)256:
				return kn;
			case (ZALRELIN.Device.MediaCategoryType)1:
			case (ZALRELIN.Device.MediaCategoryType)2048:
				return IIV.qm;
			case (ZALRELIN.Device.MediaCategoryType)2:
			case (ZALRELIN.Device.MediaCategoryType)512:
			case (ZALRELIN.Device.MediaCategoryType)1024:
			case (ZALRELIN.Device.MediaCategoryType)4096:
				return OIV.qe;
			}
			return LAV.I(0);
		}

		/// <summary>
		/// Type 1 is chosen for categories 1 and 2048 always, and for 128 and 256 only when
		/// mediaType is 1; everything else gets type 2. For example mediaType 1 with category 2
		/// gives type 2, since mediaType is read only for 128 and 256.
		/// </summary>
		public JXP US(ZALRELIN.Device.MediaType mediaType, ZALRELIN.Device.MediaCategoryType category)
		{
			ZALRELIN.Device.MediaType targetType = (ZALRELIN.Device.MediaType)2;
			switch (category)
			{
			case (ZALRELIN.Device.MediaCategoryType)1:
			case (ZALRELIN.Device.MediaCategoryType)2048:
				targetType = (ZALRELIN.Device.MediaType)1;
				break;
			case (ZALRELIN.Device.MediaCategoryType)128:
			case (ZALRELIN.Device.MediaCategoryType)256:
				if (mediaType == (ZALRELIN.Device.MediaType)1)
				{
					targetType = (ZALRELIN.Device.MediaType)1;
				}
				break;
			}
			return MNS.DL(kj.AW.ScreenSize, targetType, (HOB)2);
		}

		public JXP AW
		{
			get
			{
				return MNS.DL(kj.AW.ScreenSize, (ZALRELIN.Device.MediaType)2, (HOB)2);
			}
		}

		public string[] JW
		{
			get
			{
				return kn;
			}
		}

		/// <summary>
		/// Builds the QSV on first read and caches it, so the category flags are read once at that
		/// moment; later reads, including through SNP.FS, return the same instance.
		/// </summary>
		internal QSV FS
		{
			get
			{
				return categories ?? (categories = new QSV(this));
			}
		}

		RNP SNP.FS
		{
			get
			{
				return FS;
			}
		}

		public INP KS
		{
			get
			{
				return tracks;
			}
		}

		public YJP DX
		{
			get
			{
				return playlists;
			}
		}

		public override QMV PF
		{
			get
			{
				return playlists;
			}
		}

		public PAP LX
		{
			get
			{
				return primaryTags;
			}
		}

		public PAP WX
		{
			get
			{
				return secondaryTags;
			}
		}

		public PAP QX
		{
			get
			{
				return genreTags;
			}
		}

		public int SyncVersion
		{
			get
			{
				return ((PKQ)tracks).AU;
			}
		}

		public KIN DL
		{
			get
			{
				return capabilities;
			}
		}
	}
}
