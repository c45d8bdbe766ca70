using System;
using System.Collections.Generic;
using System.Globalization;

namespace A
{
	internal class MediaSyncOperation : QXF
	{
		private const string MediaSyncDirectory = "iTunes_Control/Sync/Media";

		private const string MediaSyncPlistFormat = "iTunes_Control/Sync/Media/Sync_{0:D8}.plist";

		private const string MediaSyncSignatureFormat = "iTunes_Control/Sync/Media/Sync_{0:D8}.plist.cig";

		private const string RingtoneSyncPlistFormat = "/iTunes_Control/Ringtones/Sync/Sync_{0:D8}.plist";

		private const string RingtoneSyncSignatureFormat = "/iTunes_Control/Ringtones/Sync/Sync_{0:D8}.plist.cig";

		private const string RecordingSyncPlistFormat = "/Recordings/Sync/Sync_{0:D8}.plist";

		private const string RecordingSyncSignatureFormat = "/Recordings/Sync/Sync_{0:D8}.plist.cig";

		private SRF library;

		private int mediaCount;

		private int ringtoneCount;

		private int recordingCount;

		public MediaSyncOperation(XYE device, System.Collections.Generic.ICollection<RXF> items, SRF library, ZALRELIN.Device.SyncCompletedHandler completedHandler, object userState) : base(device, items, FCF.Media | FCF.Ringtones | FCF.Recordings, completedHandler, userState)
		{
			this.library = library;
		}

		/// <summary>
		/// Returns false early when no category has operations or when any gate (aqu, VF, plist
		/// writing, RB, WF, AG) fails. Otherwise the result is afr.AB once polling ends. The
		/// completion handler is registered before any plist is written so that OnSyncCompleted can
		/// clear WF.
		/// </summary>
		protected override bool I(object state)
		{
			bool succeeded = false;
			base.VF = 7;
			// All three plists are built before any check, because their operation counts decide
			// both the early exit and which bits of afn stay set.
			TQK mediaPlist = this.BuildSyncPlist(out this.mediaCount, FCF.Media);
			TQK ringtonePlist = this.BuildSyncPlist(out this.ringtoneCount, FCF.Ringtones);
			TQK recordingPlist = this.BuildSyncPlist(out this.recordingCount, FCF.Recordings);
			if (this.mediaCount == 0 && this.ringtoneCount == 0 && this.recordingCount == 0)
			{
				return false;
			}
			// Each category bit in afn follows its count. Example: counts 3, 0, 1 leave Media and
			// Recordings set and clear Ringtones, whatever the constructor passed.
			if (this.mediaCount > 0)
			{
				this.afn |= FCF.Media;
			}
			else
			{
				this.afn &= ~FCF.Media;
			}
			if (this.ringtoneCount > 0)
			{
				this.afn |= FCF.Ringtones;
			}
			else
			{
				this.afn &= ~FCF.Ringtones;
			}
			if (this.recordingCount > 0)
			{
				this.afn |= FCF.Recordings;
			}
			else
			{
				this.afn &= ~FCF.Recordings;
			}
			base.ZF();
			if (this.aqu())
			{
				base.ZF();
				bool syncStarted = false;
				if (this.VF())
				{
					AGK session = this.aqt();
					AGK syncRegistration = base.VF(new ZALRELIN.Device.SyncCompletedHandler(this.OnSyncCompleted), WZF.I);
					try
					{
						bool plistWritten = false;
						base.ZF();
						if (this.mediaCount > 0)
						{
							// The results are ORed together, so a single successful write is
							// enough to continue; a failed category does not stop the others.
							plistWritten |= this.WriteSyncPlist(mediaPlist, VZF.I(35640), VZF.I(35727));
						}
						if (this.ringtoneCount > 0)
						{
							plistWritten |= this.WriteSyncPlist(ringtonePlist, VZF.I(35822), VZF.I(35919));
						}
						if (this.recordingCount > 0)
						{
							plistWritten |= this.WriteSyncPlist(recordingPlist, VZF.I(36024), VZF.I(36093));
						}
						if (!plistWritten)
						{
							return succeeded;
						}
						base.ZF();
						if (base.RB)
						{
							return succeeded;
						}
						// WF is cleared by OnSyncCompleted on a successful result, so a completion
						// that arrives during the writes ends the run here with false.
						if (!base.WF)
						{
							return succeeded;
						}
						this.YF();
						// Only items that EGG.I turns into a YRF are kept, so ProcessSyncResponse
						// matches responses against tracks only and never against playlists or
						// deletes.
						System.Collections.Generic.List<YRF> tracks = new System.Collections.Generic.List<YRF>();
						System.Collections.Generic.IEnumerator<RXF> enumerator = this.afp.GetEnumerator();
						try
						{
							while (enumerator.MoveNext())
							{
								RXF current = enumerator.Current;
								YRF track = EGG.I(current);
								if (track != null)
								{
									tracks.Add(track);
								}
							}
						}
						finally
						{
							if (enumerator != null)
							{
								enumerator.Dispose();
							}
						}
						if (!this.AG())
						{
							return succeeded;
						}
						int importedCount = 0;
						// Polls until AE turns false or afr.I is set. aqw may return null, in
						// which case the loop simply polls again.
						while (base.AE && !this.afr.I)
						{
							base.ZF();
							TQK response = this.afr.aqw();
							if (response != null)
							{
								// library.NHB is called once, on the first non-null response. The
								// finally block pairs it with OHB only when this flag is set, so
								// the two calls stay balanced even when no response arrives.
								if (!syncStarted)
								{
									syncStarted = true;
									this.library.NHB();
								}
								importedCount += this.ProcessSyncResponse(tracks, response);
							}
						}
						succeeded = this.afr.AB;
						return succeeded;
					}
					catch (System.Exception ex)
					{
						VPK.Z(VZF.I(36170), ex);
						base.VF = ex;
						((KTK)this).CB = ex.Message;
						base.WF(2);
						return succeeded;
					}
					finally
					{
						// Runs on every exit path after registration, including early returns and
						// exceptions. A set RB flag is also reported through WF(2), the same code
						// the catch block uses.
						if (base.RB)
						{
							base.WF(2);
						}
						base.ZF();
						base.VE(session);
						session.AB();
						syncRegistration.AB();
						if (syncStarted)
						{
							this.library.OHB();
						}
					}
				}
			}
			return succeeded;
		}

		/// <summary>
		/// Returns true only when the plist was stored and, if signatureFormat is non-empty, a
		/// signature from base.VF.DB was stored as well. A null signature reports WF(-1) and
		/// returns false, but the plist file stays written.
		/// </summary>
		private bool WriteSyncPlist(TQK plist, string plistFormat, string signatureFormat)
		{
			bool written = false;
			string plistPath = string.Empty;
			string signaturePath = string.Empty;
			string directory = RPK.AB(plistFormat);
			if (!this.afo.GB(directory))
			{
				this.afo.HB(directory);
			}
			// The sequence number starts at afm.DB * 100 + 1 and is bumped until no plist file
			// with that number exists, so an existing sync file is never overwritten. Example: DB
			// = 42 gives Sync_00004201.plist first, then Sync_00004202.plist if that one is taken.
			// The search stops below 100000000, one past the largest value the eight-digit {0:D8}
			// format holds without widening.
			this.afq = this.afm.DB * 100 + 1;
			while (this.afq < 100000000 && !base.RB)
			{
				plistPath = string.Format(NumberFormatInfo.InvariantInfo, plistFormat, new object[]
				{
					this.afq
				});
				if (!this.afo.FB(plistPath))
				{
					break;
				}
				this.afq++;
			}
			// These keys match the ones BuildSyncPlist set, so the placeholder sequence number and
			// time are replaced with the chosen afq and the current time before the plist is
			// serialized.
			plist[VZF.I(36207)] = DateTime.Now;
			plist[VZF.I(36226)] = this.afq;
			if (base.RB)
			{
				return written;
			}
			// plistPath stays empty when the search loop never runs, for example when RB is
			// already set, so nothing is written.
			if (string.IsNullOrEmpty(plistPath))
			{
				return written;
			}
			byte[] plistData = IDF.I(plist);
			// The signature is computed over the same serialized bytes that were written, so the
			// two files describe identical content.
			VF(this.afo, plistPath, plistData);
			if (!string.IsNullOrEmpty(signatureFormat))
			{
				byte[] signature = base.VF.DB(plistData);
				if (signature != null)
				{
					signaturePath = string.Format(NumberFormatInfo.InvariantInfo, signatureFormat, new object[]
					{
						this.afq
					});
					VF(this.afo, signaturePath, signature);
					written = true;
				}
				else
				{
					base.WF(-1);
				}
			}
			else
			{
				written = true;
			}
			if (VPK.I(UPK.Debug))
			{
				VPK.I(VZF.I(36243) + plist.ToString(), UPK.Debug);
			}
			return written;
		}

		private void OnSyncCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			if (e.Result != IHK.Successful)
			{
				return;
			}
			base.WF = false;
			System.Collections.Generic.IEnumerator<RXF> enumerator = this.afp.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					RXF current = enumerator.Current;
					if (((ITK)current).ZF && !current.IsCompleted)
					{
						current.AB();
					}
				}
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
			}
		}

		/// <summary>
		/// Calls AB on every queued item without filtering, unlike OnSyncCompleted.
		/// </summary>
		protected override void LC(System.EventArgs e)
		{
			System.Collections.Generic.IEnumerator<RXF> enumerator = this.afp.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					RXF current = enumerator.Current;
					current.AB();
				}
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
			}
		}

		/// <summary>
		/// The returned count includes only tracks matched to a response entry and imported
		/// successfully. Tracks handled by ImportNewTrack are not counted. Example: three eligible
		/// tracks, two matched and one of those imported, plus one unmatched Add, return 1.
		/// </summary>
		private int ProcessSyncResponse(System.Collections.Generic.ICollection<YRF> tracks, TQK response)
		{
			int importedCount = 0;
			System.Collections.Generic.Dictionary<string, QXF.OXF> entries = base.VF(response);
			if (tracks != null && tracks.Count > 0)
			{
				System.Collections.Generic.IEnumerator<YRF> enumerator = tracks.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						YRF track = enumerator.Current;
						if (base.RB)
						{
							break;
						}
						// Tracks with RB set or WF clear are skipped, and their response entries
						// stay unmarked for the sweep below.
						if (!((KTK)track).RB)
						{
							if (((KTK)track).WF)
							{
								QXF.OXF entry;
								if (entries.TryGetValue(track.MC, out entry))
								{
									if (this.ImportTrack(track, entry))
									{
										importedCount++;
									}
								}
								else
								{
									if (((ZTB)track).VF == JHK.Add)
									{
										this.ImportNewTrack(track);
									}
								}
							}
						}
					}
				}
				finally
				{
					if (enumerator != null)
					{
						enumerator.Dispose();
					}
				}
			}
			// After the track pass, every response entry that ImportTrack did not mark aga is
			// reported through WF with -1. Both passes stop as soon as RB is set.
			System.Collections.Generic.KeyValuePair<string, QXF.OXF> pair;
			using (System.Collections.Generic.Dictionary<string, QXF.OXF>.Enumerator entryEnumerator = entries.GetEnumerator())
			{
				while (entryEnumerator.MoveNext())
				{
					pair = entryEnumerator.Current;
					if (base.RB)
					{
						break;
					}
					if (!pair.Value.aga)
					{
						this.WF(pair.Key, pair.Value.afz, -1);
					}
				}
			}
			return importedCount;
		}

		/// <summary>
		/// First transfers the track through TXF.VF with progress reported to base.VF. On success
		/// it takes the properties from track.VF, falling back to track.YF. Full properties are
		/// sent only when track.WF is set; otherwise XF sends just the identifier, category and
		/// location. A failed transfer is reported with -1.
		/// </summary>
		private bool ImportTrack(YRF track, QXF.OXF entry)
		{
			bool imported = false;
			imported = ((TXF)track).VF(this.afl, new System.ComponentModel.ProgressChangedEventHandler(base.VF));
			if (imported)
			{
				TQK properties = track.VF;
				if (properties == null)
				{
					properties = track.YF;
				}
				if (properties != null)
				{
					if (track.WF)
					{
						if (VPK.I(UPK.Debug))
						{
							VPK.Z(VZF.I(36282), UPK.Debug);
							VPK.Z(properties.ToString(), UPK.Debug);
						}
						imported = base.VF(entry.I, entry.afz, ((TXF)track).VF, properties, string.Empty);
					}
					else
					{
						imported = this.XF(entry.I, entry.afz, ((TXF)track).VF);
					}
				}
				else
				{
					imported = this.XF(entry.I, entry.afz, ((TXF)track).VF);
				}
			}
			else
			{
				this.WF(entry.I, entry.afz, -1);
			}
			// The track's outcome is recorded and the entry is marked on every path, so the sweep
			// in ProcessSyncResponse never reports it a second time.
			track.ZE(imported);
			entry.aga = true;
			return imported;
		}

		/// <summary>
		/// Handles an Add with no response entry. The identifier comes from track.VF.MT and the
		/// category argument is the whole afn flag set rather than one entry's value.
		/// </summary>
		private bool ImportNewTrack(YRF track)
		{
			bool imported = ((TXF)track).VF(this.afl, new System.ComponentModel.ProgressChangedEventHandler(base.VF));
			if (imported)
			{
				long mediaId = track.VF.MT;
				string trackId = mediaId.ToString();
				string location = track.VF.LB;
				TQK properties = track.YF;
				if (properties != null && track.WF)
				{
					if (VPK.I(UPK.Debug))
					{
						VPK.Z(VZF.I(36282), UPK.Debug);
						VPK.Z(properties.ToString(), UPK.Debug);
					}
					imported = this.VF(trackId, this.afn, location, properties, string.Empty);
				}
				else
				{
					imported = this.XF(trackId, this.afn, location);
				}
			}
			track.ZE(imported);
			return imported;
		}

		/// <summary>
		/// The sequence number and time stored here are placeholders; WriteSyncPlist overwrites
		/// both keys. operationCount is the number of entries AddOperations appended, so a category
		/// with no matching items yields 0.
		/// </summary>
		private TQK BuildSyncPlist(out int operationCount, FCF category)
		{
			TQK plist = new TQK();
			RQK operations = new RQK();
			plist.Add(VZF.I(36349), operations);
			plist.Add(VZF.I(36226), this.afq);
			plist.Add(VZF.I(36207), DateTime.Now);
			this.AddOperations(operations, category);
			operationCount = operations.Count;
			return plist;
		}

		private void AddOperations(RQK operations, FCF category)
		{
			// Keyed by playlist TB so that each playlist reached through several playlist items
			// produces at most one operation per Media pass.
			System.Collections.Generic.Dictionary<long, JXF> playlists = new System.Collections.Generic.Dictionary<long, JXF>();
			System.Collections.Generic.IEnumerator<RXF> enumerator = this.afp.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					RXF current = enumerator.Current;
					if (!current.RB)
					{
						TQK operation;
						MXF playlistItem = BGG.I(((ZTB)current).VF);
						if (playlistItem != null)
						{
							// Playlist items add operations only in the Media pass, and the
							// continue skips the action switch for them in every pass.
							if (category == FCF.Media)
							{
								if (!playlists.ContainsKey(playlistItem.IGB.TB))
								{
									playlists.Add(playlistItem.IGB.TB, playlistItem.IGB);
									if (!playlistItem.IGB.FD)
									{
										operation = this.CreatePlaylistOperation(playlistItem.IGB);
										operations.Add(operation);
									}
								}
							}
							continue;
						}
						switch (((ZTB)current).VF)
						{
						case JHK.Delete:
						{
							APF record = CGG.I(((ZTB)current).VF);
							if (record != null)
							{
								if (record.FAB != IWH.New && base.VF(category, record.RM))
								{
									operation = this.CreateDeleteOperation(current);
									if (operation != null)
									{
										operations.Add(operation);
									}
								}
							}
							else if (category == FCF.Media)
							{
								JXF playlist = DGG.I(((ZTB)current).VF);
								if (playlist != null)
								{
									operation = this.CreateDeleteOperation(current);
									if (operation != null)
									{
										operations.Add(operation);
									}
								}
							}
							break;
						}
						case JHK.Add:
						{
							YRF track = EGG.I(current);
							if (track != null && base.VF(category, ((SXF)track).VF))
							{
								System.Version version = this.afl.I.I;
								// The replace path is taken only for versions 5.x, 7.0 or 8.x.
								// Example: 7.1 and 6.0 go straight to aoi and YF.
								if ((version.Major == 7 && version.Minor == 0) || version.Major == 5 || version.Major == 8)
								{
									bool replaceExisting = false;
									TQK properties = track.VF.NHB;
									if (properties.Count >= 2)
									{
										replaceExisting = (properties.ContainsKey(VZF.I(24384)) || properties.ContainsKey(VZF.I(36370)));
									}
									// A replacement first appends an operation carrying the item's
									// identifier, then calls track.WF(afo) and aoi before building
									// the new operation from track.VF.
									if (replaceExisting)
									{
										operation = new TQK();
										operation.I(VZF.I(36393), VZF.I(26190));
										operation.Add(VZF.I(36412), (long)current.VF);
										operations.Add(operation);
										track.WF(this.afo);
										track.aoi();
										operation = track.VF(track.VF);
									}
									else
									{
										track.aoi();
										operation = track.YF;
									}
								}
								else
								{
									track.aoi();
									operation = track.YF;
								}
								if (operation != null)
								{
									operations.Add(operation);
								}
								// For Add, XF and WF follow the main operation; for Update below,
								// they are appended before it.
								if (track.XF != null)
								{
									operations.Add(track.XF);
								}
								if (track.WF != null)
								{
									operations.Add(track.WF);
								}
							}
							else if (DGG.I(((ZTB)current).VF) != null && category == FCF.Media)
							{
								operation = this.CreateNewPlaylistOperation(VFG.I(((ZTB)current).VF));
								operations.Add(operation);
							}
							break;
						}
						case JHK.Update:
						{
							APF record = CGG.I(((ZTB)current).VF);
							if (record != null)
							{
								if (((GTB<APF.MediaRecord>)record).NHB)
								{
									if (base.VF(category, record.RM))
									{
										ZRF update = FGG.I(current);
										if (update != null)
										{
											if (update.VF())
											{
												operation = ((YRF)update).VF;
												if (update.XF != null)
												{
													operations.Add(update.XF);
												}
												if (((YRF)update).WF != null)
												{
													operations.Add(((YRF)update).WF);
												}
												if (operation != null)
												{
													operations.Add(operation);
												}
											}
											else
											{
												((KTK)update).CB = VZF.I(36419);
												((KTK)update).ZE(false);
											}
										}
									}
								}
							}
							else if (DGG.I(((ZTB)current).VF) != null && category == FCF.Media)
							{
								operation = this.CreatePlaylistOperation(VFG.I(((ZTB)current).VF));
								operations.Add(operation);
							}
							break;
						}
						}
					}
				}
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
			}
		}

		/// <summary>
		/// Returns null when item.VF is empty, and both callers then skip the item.
		/// </summary>
		private TQK CreateDeleteOperation(RXF item)
		{
			if (!string.IsNullOrEmpty(item.VF))
			{
				TQK operation = new TQK();
				operation.I(VZF.I(36393), string.Format(VZF.I(36458), item.VF));
				operation.Add(VZF.I(36412), (long)item.VF);
				return operation;
			}
			return null;
		}

		private TQK CreatePlaylistOperation(JXF playlist)
		{
			TQK operation = new TQK();
			TQK details = new TQK();
			TQK attributes = new TQK();
			operation.Add(VZF.I(36479), details);
			operation.Add(VZF.I(36498), attributes);
			operation.I(VZF.I(36393), VZF.I(36523));
			operation.Add(VZF.I(36412), playlist.TB);
			details.Add(VZF.I(36554), playlist.RB);
			details.Add(VZF.I(36579), playlist.SB);
			details.I(VZF.I(36606), playlist.Title);
			attributes.Add(VZF.I(36615), playlist.PHB);
			attributes.Add(VZF.I(36650), playlist.QHB);
			attributes.Add(VZF.I(36673), playlist.JL);
			attributes.Add(VZF.I(36694), playlist.RHB);
			RQK trackIds = new RQK();
			operation.Add(VZF.I(36721), trackIds);
			System.Collections.Generic.IEnumerator<OCI> enumerator = ((System.Collections.Generic.IEnumerable<OCI>)playlist.HBB).GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					MXF entry = WFG.I(enumerator.Current);
					if (entry.FAB != IWH.Deleted)
					{
						long trackId = entry.NHB;
						// An entry without an identifier is resolved through library.TDB and its
						// record cached in entry.NL. If the lookup fails, 0 is still added, so the
						// list keeps one id for every entry that is not deleted.
						if (trackId == 0L)
						{
							APF record = this.library.TDB(entry.KL);
							if (record != null)
							{
								entry.NL = record;
								trackId = record.MT;
							}
						}
						trackIds.Add(trackId);
					}
				}
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
			}
			return operation;
		}

		/// <summary>
		/// A BL value outside the three cases leaves typeName empty, and the formatted action is
		/// then built from an empty name.
		/// </summary>
		private TQK CreateTypeOperation(TVF entry)
		{
			TQK operation = new TQK();
			string typeName = string.Empty;
			switch (entry.BL)
			{
			case UVF.I:
				typeName = VZF.I(36756);
				break;
			case UVF.Z:
				typeName = VZF.I(36767);
				break;
			case UVF.AB:
				typeName = VZF.I(36780);
				break;
			}
			operation.I(VZF.I(36393), string.Format(VZF.I(36458), typeName));
			operation.Add(VZF.I(36412), entry.TB);
			return operation;
		}

		/// <summary>
		/// Builds the same structure as CreatePlaylistOperation, but with a different action string
		/// and an extra attribute set to 1; track ids are collected before the other fields are
		/// filled.
		/// </summary>
		private TQK CreateNewPlaylistOperation(JXF playlist)
		{
			TQK operation = new TQK();
			TQK details = new TQK();
			TQK attributes = new TQK();
			operation.Add(VZF.I(36479), details);
			operation.Add(VZF.I(36498), attributes);
			RQK trackIds = new RQK();
			operation.Add(VZF.I(36721), trackIds);
			System.Collections.Generic.IEnumerator<OCI> enumerator = ((System.Collections.Generic.IEnumerable<OCI>)playlist.HBB).GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					MXF entry = WFG.I(enumerator.Current);
					if (entry.FAB != IWH.Deleted)
					{
						long trackId = entry.NHB;
						if (trackId == 0L)
						{
							APF record = this.library.TDB(entry.KL);
							if (record != null)
							{
								entry.NL = record;
								trackId = record.MT;
							}
						}
						trackIds.Add(trackId);
					}
				}
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
			}
			operation.I(VZF.I(36393), VZF.I(36791));
			operation.Add(VZF.I(36412), playlist.TB);
			details.Add(VZF.I(36554), playlist.RB);
			details.Add(VZF.I(36579), playlist.SB);
			details.I(VZF.I(36606), playlist.Title);
			attributes.Add(VZF.I(36822), 1);
			attributes.Add(VZF.I(36615), playlist.PHB);
			attributes.Add(VZF.I(36650), playlist.QHB);
			attributes.Add(VZF.I(36673), playlist.JL);
			attributes.Add(VZF.I(36694), playlist.RHB);
			return operation;
		}
	}
}
