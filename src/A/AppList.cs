/*
 * Holds a device's playlists and their entries in memory, loads them from a device database, and
 * turns local edits into queued sync operations. HRF owns the playlist list: LoadFromDevice
 * rebuilds it under a lock, keeping playlists flagged with QXH.CB and adding database records not
 * already kept. HRF.AF then collects each changed playlist's operations into one RUK batch. JRF
 * wraps one playlist record and its KRF entry list, and its AF queues an operation for the
 * playlist's own state and then one per changed entry, each built by MRF.AF. SRF is an abstract
 * base that forwards its calls to the ASF taken from a connection.
 */
namespace A
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using ZALRELIN.Device;

	internal class HRF : DataItemList<JRF, FCI>, HCI, ICollection, IEnumerable, EHK, CHK, VGK, BHK, HWH
	{
		private VVF device;

		/// <summary>
		/// Set to ZGK.Z when a load starts and to ZGK.AB only when the load finishes, so it stays
		/// ZGK.Z after a failed reader or a thrown exception.
		/// </summary>
		private ZGK syncState;

		public HRF(VVF device)
		{
			this.device = device;
		}

		/// <summary>
		/// Builds the operation through NHB and calls IB on it before returning; NHB alone only
		/// builds it.
		/// </summary>
		public AGK Z(SyncCompletedHandler completed, object state)
		{
			ITK operation = NHB(completed, state);
			operation.IB();
			return operation;
		}

		public ITK NHB(SyncCompletedHandler completed, object state)
		{
			// Passes true as the state, so LoadFromDevice runs with reload set; Z(bool) passes the
			// caller's value instead.
			return new ITK(new USK(LoadFromDevice), true, completed, state);
		}

		public ITK Z(bool reload)
		{
			return new ITK(new USK(LoadFromDevice), reload);
		}

		/// <summary>
		/// The lock on this instance keeps two loads from interleaving the clear and re-add of the
		/// list below.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private bool LoadFromDevice(ITK operation, object state)
		{
			syncState = ZGK.Z;
			VPK.I(VZF.I(34763), UPK.I);
			operation.VF = 3;
			// The state is the boolean given to the ITK constructor; any other object makes this
			// cast throw.
			bool reload = (bool)state;
			FQF reader = new FQF(device, reload, null, WZF.I);
			// Returning here happens before the list is touched, so its contents are unchanged and
			// syncState stays ZGK.Z.
			if (!operation.UE(reader))
			{
				return false;
			}
			// Keyed by PersistentId; two QXH.CB playlists with the same id make Add throw.
			Dictionary<string, JRF> retained = new Dictionary<string, JRF>();
			for (int index = base.Count - 1; index >= 0; index--)
			{
				JRF existing = OFG.I(base[index]);
				if ((existing.OB & QXH.CB) == QXH.CB)
				{
					retained.Add(existing.PersistentId, existing);
				}
			}
			// Playlists without QXH.CB are dropped here and come back only if the database still
			// has them.
			base.ListClear();
			foreach (JRF kept in retained.Values)
			{
				base.ListAdd(kept);
			}
			operation.ZF();
			// apl and apm bracket all database reading; the finally block runs apm even when
			// reading throws.
			device.apl();
			try
			{
				using (EWF database = reader.VF)
				{
					IList<YVF.XVF> libraries = database.AB();
					Dictionary<EYH, string> libraryIds = new Dictionary<EYH, string>();
					using (IEnumerator<YVF.XVF> enumerator = libraries.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							YVF.XVF library = enumerator.Current;
							// Only libraries with aak equal to VWH.I count, and the first library
							// seen for a category wins.
							if (library.aak == VWH.I && !libraryIds.ContainsKey(library.aai))
							{
								libraryIds.Add(library.aai, library.aah);
							}
						}
					}
					string fallbackId;
					// When no library exists for EYH.Z but one does for EYH.AB, EYH.Z reuses it;
					// with only an AB library "x", both categories map to "x".
					if (!libraryIds.ContainsKey(EYH.Z) && libraryIds.TryGetValue(EYH.AB, out fallbackId))
					{
						libraryIds.Add(EYH.Z, fallbackId);
					}
					IList<JRF.IRF> records = database.BB();
					using (IEnumerator<JRF.IRF> enumerator2 = records.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							JRF.IRF record = enumerator2.Current;
							// Records whose rc is not FWF.Z are skipped, as are those whose ra
							// matches a retained playlist, so a kept playlist is never added
							// twice.
							if (record.rc == FWF.Z && !retained.ContainsKey(record.ra))
							{
								device.NHB(record.I);
								string libraryId;
								// If the category has no library, libraryId stays null and the
								// playlist is still created with it.
								libraryIds.TryGetValue(record.rd, out libraryId);
								JRF playlist = new JRF(device, libraryId, record);
								base.ListAdd(playlist);
								IList<MRF.LRF> itemRecords = database.CB(playlist);
								using (IEnumerator<MRF.LRF> enumerator3 = itemRecords.GetEnumerator())
								{
									while (enumerator3.MoveNext())
									{
										MRF.LRF itemRecord = enumerator3.Current;
										// Entries whose category has no library id are skipped
										// entirely rather than added with a null id.
										if (libraryIds.TryGetValue(itemRecord.rk, out libraryId))
										{
											MRF item = new MRF(playlist, libraryId, itemRecord);
											playlist.HBB.ListAdd(item);
											item.AU();
										}
									}
								}
								playlist.AU();
							}
						}
					}
				}
				// Reached only after every record was read without an exception.
				base.NHB();
				syncState = ZGK.AB;
				return true;
			}
			finally
			{
				device.apm();
			}
		}

		public AGK AB(SyncCompletedHandler completed, object state)
		{
			return AB(completed, null, state);
		}

		/// <summary>
		/// The batch is sent with no completion handler; completed goes to AQK.I instead, while
		/// itemCompleted reaches each playlist and entry operation.
		/// </summary>
		public AGK AB(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object state)
		{
			device.TE();
			device.Connection.Z(AF(null, itemCompleted, state));
			return AQK.I(device, completed, state);
		}

		/// <summary>
		/// One RUK batch; each changed playlist adds its own nested batch, which in turn holds its
		/// entries' operations.
		/// </summary>
		internal ITK AF(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object state)
		{
			RUK batch = new RUK(completed, null, null, state);
			JRF[] changes = base.GetChanges();
			for (int i = 0; i < QFG.I(changes); i++)
			{
				JRF playlist = changes[i];
				batch.VF(playlist.AF(itemCompleted, state));
			}
			return batch;
		}

		public FCI I(object libraryId, string title)
		{
			return this.I(libraryId, GCI.Z, title);
		}

		/// <summary>
		/// The two-argument overload passes GCI.Z as the type. The new JRF sets QXH.Z, which stays
		/// set until its insert completes.
		/// </summary>
		public FCI I(object libraryId, GCI type, string title)
		{
			JRF playlist = new JRF(device, PFG.I(libraryId), type, title);
			Add(playlist);
			return playlist;
		}

		/// <summary>
		/// Matches entries by object.Equals on media and library ids, so two null ids count as
		/// equal. Entries already in state IWH.BB are skipped; each other match gets GF and then
		/// its own operation queued on the connection.
		/// </summary>
		internal void NHB(MDI media, QDI library)
		{
			using (IEnumerator<FCI> enumerator = ((IEnumerable<FCI>)this).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					FCI current = enumerator.Current;
					foreach (object entry in current.HBB)
					{
						MRF item = YDG.I(entry);
						if (object.Equals(item.KL, ((VBI)media).TB))
						{
							if (object.Equals(item.HV, ((VBI)library).TB) && item.FAB != IWH.BB)
							{
								item.GF();
								device.Connection.Z(item.AF(null, WZF.I));
							}
						}
					}
				}
			}
		}

		FCI HCI.OD(object persistentId)
		{
			return OD(PFG.I(persistentId));
		}

		/// <summary>
		/// Linear search returning the first playlist for which ZZF.I matches, or null when none
		/// does.
		/// </summary>
		public FCI OD(string persistentId)
		{
			using (IEnumerator<FCI> enumerator = ((IEnumerable<FCI>)this).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					JRF playlist = OFG.I(enumerator.Current);
					bool flag = ZZF.I(playlist.PersistentId, persistentId);
					if (flag)
					{
						return playlist;
					}
				}
			}
			return null;
		}

		public DHK BB
		{
			get
			{
				return DHK.CB;
			}
		}

		public ZGK SyncState
		{
			get
			{
				return syncState;
			}
		}

		public AHK CB
		{
			get
			{
				return AHK.Z;
			}
		}

		bool HCI.QN(FCI item)
		{
			return base.Contains(item);
		}

		void HCI.Clear()
		{
			base.Clear();
		}

		bool HCI.RN(FCI item)
		{
			return base.Remove(item);
		}

		void HCI.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		FCI HCI.get_SN(int index)
		{
			return base[index];
		}

		int VGK.SyncVersion
		{
			get
			{
				return base.SyncVersion;
			}
		}
	}
	internal class JRF : GTB<JRF.IRF>, FCI, HHK, AYH, GXH, FXH, ECI, VBI, FWH, GHK, KXH
	{
		public class IRF : HTB
		{
			public int I;

			public string ra;

			public string Z;

			public string AB;

			public GCI rb;

			public string BB;

			public FWF rc;

			public EYH rd;

			public BYH re;
		}

		private VVF device;

		private KRF items;

		private QXH flags;

		public JRF(VVF device, string libraryId, IRF record) : base(record)
		{
			this.device = device;
			items = new KRF(this);
			BT.Z = libraryId;
			QXH previousFlags = flags;
			// Flags are derived from the record type. For example GCI.Z gives I, AB, EB, NB and
			// BB, the eleven types from GCI.QB to GCI.aC give only BB, and unlisted types give
			// None.
			switch (record.rb)
			{
			case GCI.Z:
			case GCI.BB:
			case GCI.CB:
			case GCI.DB:
				flags |= (QXH.I | QXH.AB | QXH.EB | QXH.NB | QXH.BB);
				break;
			case GCI.QB:
			case GCI.RB:
			case GCI.SB:
			case GCI.TB:
			case GCI.UB:
			case GCI.VB:
			case GCI.WB:
			case GCI.XB:
			case GCI.YB:
			case GCI.ZB:
			case GCI.aC:
				flags = QXH.BB;
				break;
			case GCI.I:
				flags |= QXH.BB;
				// For example a device with major version 7 gives only BB, while version 8 or
				// later gives BB, NB and PB.
				if (device.PS.VC.I.I.Major >= 8)
				{
					flags |= (QXH.NB | QXH.PB);
				}
				break;
			default:
				flags = QXH.None;
				break;
			}
			bool flag = (previousFlags & QXH.Z) == QXH.Z;
			if (flag)
			{
				flags |= QXH.Z;
			}
		}

		/// <summary>
		/// Used for playlists created locally; besides the type flags it sets QXH.Z, and it asks
		/// the device for both the database id and the persistent id.
		/// </summary>
		public JRF(VVF device, string libraryId, GCI type, string title)
		{
			this.device = device;
			BT.I = device.NHB();
			flags |= (QXH.I | QXH.AB | QXH.EB | QXH.Z | QXH.NB | QXH.BB);
			BT.Z = libraryId;
			BT.ra = device.apk();
			BT.AB = title;
			BT.rb = type;
			items = new KRF(this);
		}

		private void ClearNewFlag()
		{
			flags &= ~QXH.Z;
		}

		/// <summary>
		/// Copies title, category, kind and type from another playlist; when SFG.I yields null
		/// nothing changes.
		/// </summary>
		public void ND(object source)
		{
			FCI other = SFG.I(source);
			bool flag = other != null;
			if (flag)
			{
				Title = ((GXH)other).Title;
				Category = ((AYH)other).Category;
				Kind = ((AYH)other).Kind;
				QU = other.QU;
			}
		}

		public AGK AB(SyncItemCompletedHandler itemCompleted, object state)
		{
			ITK operation = AF(itemCompleted, state);
			device.NHB(operation);
			return operation;
		}

		/// <summary>
		/// State IWH.CB queues an insert whose completion runs OnInsertCompleted. State IWH.BB
		/// queues an update only when QXH.I is allowed, and a playlist still flagged QXH.Z finishes
		/// locally with IHK.BB instead. Other states add no playlist operation.
		/// </summary>
		internal ITK AF(SyncItemCompletedHandler itemCompleted, object state)
		{
			RUK batch = new RUK(null, null, null, state);
			IWH itemState = base.FAB;
			if (itemState != IWH.CB)
			{
				switch (itemState)
				{
				case IWH.BB:
				{
					bool flag6 = (OB & QXH.I) == QXH.I;
					if (flag6)
					{
						// QXH.Z still set means the insert never completed, so an update has
						// nothing on the device to change.
						bool flag7 = (flags & QXH.Z) != QXH.Z;
						if (flag7)
						{
							batch.VF(AF(itemCompleted, state, JHK.BB, CEG.I));
						}
						else
						{
							AU();
							if (itemCompleted != null)
							{
								itemCompleted(this, new SyncItemCompletedEventArgs(state, this, IHK.BB, 0, string.Empty, JHK.BB));
							}
						}
					}
					break;
				}
				case IWH.DB:
				{
					// A deletion is queued only when QXH.AB is allowed and the playlist exists on
					// the device. A deleted playlist that still has QXH.Z set is accepted locally
					// and reported as IHK.BB with no device call.
					bool flag = (OB & QXH.AB) == QXH.AB && (flags & QXH.Z) != QXH.Z;
					if (flag)
					{
						batch.VF(AF(itemCompleted, state, JHK.CB, CEG.I));
					}
					else if ((flags & QXH.Z) == QXH.Z)
					{
						AU();
						if (itemCompleted != null)
						{
							itemCompleted(this, new SyncItemCompletedEventArgs(state, this, IHK.BB, 0, string.Empty, JHK.CB));
						}
					}
					break;
				}
				}
			}
			else
			{
				batch.VF(AF(itemCompleted, state, JHK.I, new SyncCompletedHandler(OnInsertCompleted)));
			}
			// Entry changes are appended after the playlist's own operation, whatever the
			// playlist's state, so an insert sits ahead of its entries in the batch.
			MRF[] changes = HBB.GetChanges();
			for (int i = 0; i < RFG.I(changes); i++)
			{
				MRF item = changes[i];
				batch.VF(item.AF(itemCompleted, state));
			}
			return batch;
		}

		private ZTB AF(SyncItemCompletedHandler itemCompleted, object state, JHK action, SyncCompletedHandler completed)
		{
			// Every playlist operation is keyed by PersistentId and runs ExecuteSync, which does
			// no work and returns true.
			ZTB operation = new RXF(PersistentId, this, new USK(ExecuteSync), completed, state, itemCompleted, action);
			return operation;
		}

		private bool ExecuteSync(ITK operation, object state)
		{
			return true;
		}

		/// <summary>
		/// QXH.Z is cleared whatever the result, so after a failed insert later edits are queued as
		/// updates. On IHK.BB, a missing artwork key is filled from the first entry's media id.
		/// </summary>
		private void OnInsertCompleted(object sender, SyncCompletedEventArgs e)
		{
			ClearNewFlag();
			bool flag = e.Result == IHK.BB;
			if (flag)
			{
				bool flag2 = string.IsNullOrEmpty(OHB);
				if (flag2)
				{
					bool flag3 = HBB.Count > 0;
					if (flag3)
					{
						OHB = HBB[0].KL;
					}
				}
				AU();
			}
		}

		/// <summary>
		/// When the device has no artwork for OHB, the result is a TTK built with false instead of
		/// a request.
		/// </summary>
		public AGK HB(YIL format, System.Drawing.Size size, SyncCompletedHandler completed, object state)
		{
			BWF artwork = IGB.OD(OHB);
			bool flag = artwork != null;
			AGK result;
			if (flag)
			{
				result = artwork.HB(format, size, completed, state);
			}
			else
			{
				TTK operation = new TTK(false, completed, state);
				result = operation;
			}
			return result;
		}

		/// <summary>
		/// Always throws NotSupportedException.
		/// </summary>
		public AGK IB(UJL source, SyncCompletedHandler completed, object state)
		{
			throw new NotSupportedException();
		}

		object VBI.TB
		{
			get
			{
				return BT.ra;
			}
		}

		public int DatabaseId
		{
			get
			{
				return BT.I;
			}
		}

		public string PersistentId
		{
			get
			{
				return BT.ra;
			}
		}

		object FCI.PU
		{
			get
			{
				return BT.Z;
			}
		}

		public string PU
		{
			get
			{
				return BT.Z;
			}
		}

		object FCI.RU
		{
			get
			{
				return OHB;
			}
			set
			{
				OHB = PFG.I(value);
			}
		}

		public string OHB
		{
			get
			{
				return BT.BB;
			}
			set
			{
				BT.BB = value;
			}
		}

		public string Title
		{
			get
			{
				return BT.AB;
			}
			set
			{
				BT.AB = value;
			}
		}

		public EYH Category
		{
			get
			{
				return BT.rd;
			}
			set
			{
				BT.rd = value;
			}
		}

		public BYH Kind
		{
			get
			{
				return BT.re;
			}
			set
			{
				BT.re = value;
			}
		}

		public GCI QU
		{
			get
			{
				return BT.rb;
			}
			set
			{
				BT.rb = value;
			}
		}

		ICI FCI.HBB
		{
			get
			{
				return items;
			}
		}

		public KRF HBB
		{
			get
			{
				return items;
			}
		}

		public QXH OB
		{
			get
			{
				return flags;
			}
		}

		public VVF IGB
		{
			get
			{
				return device;
			}
		}
	}
	internal class KRF : DataItemList<MRF, JCI>, ICI, ICollection, IEnumerable
	{
		private JRF playlist;

		internal KRF(JRF playlist)
		{
			this.playlist = playlist;
		}

		/// <summary>
		/// After base handling, change types CB, Z and BB call BAB on the owning playlist, but only
		/// while that playlist is in state IWH.Z.
		/// </summary>
		protected override void OL(NWH change)
		{
			base.OL(change);
			JWH changeType = change.I;
			bool flag = changeType == JWH.CB || changeType == JWH.Z || changeType == JWH.BB;
			if (flag)
			{
				bool flag2 = playlist.FAB == IWH.Z;
				if (flag2)
				{
					playlist.BAB();
				}
			}
		}

		JCI ICI.I(object libraryId, object mediaId)
		{
			return this.I(PFG.I(libraryId), PFG.I(mediaId));
		}

		/// <summary>
		/// Adds an entry with order 0, marked new, whose id comes from a fresh Guid.
		/// </summary>
		public MRF I(string libraryId, string mediaId)
		{
			MRF item = new MRF(playlist, libraryId, mediaId, true);
			Add(item);
			return item;
		}

		JCI ICI.QL(object id)
		{
			return QL(PFG.I(id));
		}

		public JCI QL(string id)
		{
			using (IEnumerator<JCI> enumerator = ((IEnumerable<JCI>)this).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					MRF item = YDG.I(enumerator.Current);
					bool flag = ZZF.I(item.TB, id);
					if (flag)
					{
						return item;
					}
				}
			}
			return null;
		}

		bool ICI.SL(object id)
		{
			return SL(PFG.I(id));
		}

		/// <summary>
		/// Scans from the end, so with duplicate ids only the last matching entry is removed.
		/// </summary>
		public bool SL(string id)
		{
			for (int i = base.Count - 1; i >= 0; i--)
			{
				MRF item = this[i];
				bool flag = ZZF.I(item.TB, id);
				if (flag)
				{
					base.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		[IndexerName("SN")]
		public MRF this[int index]
		{
			get
			{
				return YDG.I(base[index]);
			}
			set
			{
				base[index] = value;
			}
		}

		bool ICI.QN(JCI item)
		{
			return base.Contains(item);
		}

		void ICI.Clear()
		{
			base.Clear();
		}

		bool ICI.RN(JCI item)
		{
			return base.Remove(item);
		}

		void ICI.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		JCI ICI.get_SN(int index)
		{
			return base[index];
		}
	}
	internal class MRF : GTB<MRF.LRF>, JCI, VBI, FWH, GHK
	{
		public class LRF : HTB
		{
			public string I;

			public string Z;

			public string AB;

			public int rj;

			public EYH rk;
		}

		private JRF playlist;

		private CYH folder;

		private LXH media;

		private bool isNew;

		/// <summary>
		/// Loaded entries keep isNew false, and the library id from the loader's map overwrites the
		/// record's AB.
		/// </summary>
		public MRF(JRF playlist, string libraryId, LRF record) : base(record)
		{
			this.playlist = playlist;
			BT.AB = libraryId;
		}

		public MRF(JRF playlist, string libraryId, string mediaId, int order, bool isNew)
		{
			this.playlist = playlist;
			this.isNew = isNew;
			BT.I = COK.I(Guid.NewGuid());
			BT.AB = libraryId;
			BT.Z = mediaId;
			BT.rj = order;
		}

		public MRF(JRF playlist, string libraryId, string mediaId, bool isNew) : this(playlist, libraryId, mediaId, 0, isNew)
		{
		}

		private void ClearNewFlag()
		{
			isNew = false;
		}

		public AGK AB(SyncItemCompletedHandler itemCompleted, object state)
		{
			ITK operation = AF(itemCompleted, state);
			playlist.IGB.NHB(operation);
			return operation;
		}

		/// <summary>
		/// UCG.I is returned when no case applies: other states, or deleting an entry marked new,
		/// which never reached the device. Updating a new entry completes locally with IHK.BB.
		/// </summary>
		internal ITK AF(SyncItemCompletedHandler itemCompleted, object state)
		{
			ZTB operation = UCG.I;
			IWH itemState = base.FAB;
			if (itemState != IWH.CB)
			{
				switch (itemState)
				{
				case IWH.BB:
				{
					bool flag = !isNew;
					if (flag)
					{
						operation = AF(itemCompleted, state, JHK.BB, new SyncCompletedHandler(OnUpdateCompleted));
					}
					else
					{
						AU();
						if (itemCompleted != null)
						{
							itemCompleted(this, new SyncItemCompletedEventArgs(state, this, IHK.BB, 0, string.Empty, JHK.BB));
						}
					}
					break;
				}
				case IWH.DB:
				{
					bool flag3 = !isNew;
					if (flag3)
					{
						operation = AF(itemCompleted, state, JHK.CB, new SyncCompletedHandler(OnDeleteCompleted));
					}
					break;
				}
				}
			}
			else
			{
				operation = AF(itemCompleted, state, JHK.I, new SyncCompletedHandler(OnInsertCompleted));
			}
			return operation;
		}

		private ZTB AF(SyncItemCompletedHandler itemCompleted, object state, JHK action, SyncCompletedHandler completed)
		{
			ZTB operation;
			// With category EYH.AB on a playlist allowing QXH.EB, artwork is looked up from Media
			// and then from the device by media id. When found, a DQF operation replaces the RXF,
			// and the given action and completed handler are not used.
			bool flag = RM == EYH.AB && (playlist.OB & QXH.EB) == QXH.EB;
			if (flag)
			{
				BWF artwork = TFG.I(Media);
				bool flag2 = artwork == null;
				if (flag2)
				{
					artwork = playlist.IGB.OD(KL);
				}
				bool flag3 = artwork != null;
				if (flag3)
				{
					// OnUpdateCompleted and the caller's itemCompleted are combined into one
					// delegate, with OnUpdateCompleted first.
					DQF artworkOperation = new DQF(artwork, UFG.I(Delegate.Combine(new SyncItemCompletedHandler(OnUpdateCompleted), itemCompleted)), state);
					operation = artworkOperation;
					return operation;
				}
			}
			operation = new RXF(TB, this, new USK(ExecuteSync), completed, state, itemCompleted, action);
			return operation;
		}

		private bool ExecuteSync(ITK operation, object state)
		{
			return true;
		}

		private void OnInsertCompleted(object sender, SyncCompletedEventArgs e)
		{
			// isNew is cleared even when the insert fails, so later edits are sent as updates or
			// deletes.
			ClearNewFlag();
			bool flag = e.Result == IHK.BB;
			if (flag)
			{
				AU();
			}
		}

		private void OnUpdateCompleted(object sender, SyncCompletedEventArgs e)
		{
			bool flag = e.Result == IHK.BB;
			if (flag)
			{
				AU();
			}
		}

		private void OnDeleteCompleted(object sender, SyncCompletedEventArgs e)
		{
			bool flag = e.Result == IHK.BB;
			if (flag)
			{
				AU();
			}
		}

		public string TB
		{
			get
			{
				return BT.I;
			}
		}

		public string KL
		{
			get
			{
				return BT.Z;
			}
		}

		object VBI.TB
		{
			get
			{
				return BT.I;
			}
		}

		object JCI.HV
		{
			get
			{
				return BT.AB;
			}
		}

		public string HV
		{
			get
			{
				return BT.AB;
			}
		}

		object JCI.KL
		{
			get
			{
				return BT.Z;
			}
		}

		public EYH RM
		{
			get
			{
				return BT.rk;
			}
		}

		public int Order
		{
			get
			{
				return BT.rj;
			}
			set
			{
				BT.rj = value;
			}
		}

		public LXH Media
		{
			get
			{
				return media;
			}
			set
			{
				media = value;
			}
		}

		public CYH Folder
		{
			get
			{
				return folder;
			}
			set
			{
				folder = value;
			}
		}
	}

	/// <summary>
	/// Abstract base whose members delegate to the ASF obtained from the connection; subclasses
	/// supply TDB.
	/// </summary>
	internal abstract class SRF : FHK, IDisposable
	{
		protected NYF rl;

		protected ASF rm;

		protected ZGK rn;

		protected long ro;

		public abstract APF TDB(long id);

		public SRF(NYF connection)
		{
			rl = connection;
			rm = connection.VC;
		}

		/// <summary>
		/// Both the finalizer and Dispose call RS, which calls rm.aoj whatever the disposing flag
		/// is, the same call UE makes.
		/// </summary>
		~SRF()
		{
			RS(false);
		}

		public void Dispose()
		{
			RS(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void RS(bool disposing)
		{
			rm.aoj();
		}

		public void NHB()
		{
			rm.Z();
		}

		public void OHB()
		{
			rm.AB();
		}

		public bool TE()
		{
			return rm.I();
		}

		public void UE()
		{
			rm.aoj();
		}

		/// <summary>
		/// Each VE overload and OHB(ITK) set rm.I to this instance before forwarding.
		/// </summary>
		public AGK VE()
		{
			rm.I = this;
			return rm.aok();
		}

		internal void NHB(ITK operation)
		{
			rm.I(operation);
		}

		internal void OHB(ITK operation)
		{
			rm.I = this;
			rm.Z(operation);
		}

		public AGK VE(SyncCompletedHandler completed, object state)
		{
			// Passes -1 as the timeout.
			return VE(-1, completed, state);
		}

		public AGK VE(int timeout, SyncCompletedHandler completed, object state)
		{
			rm.I = this;
			return rm.I(timeout, completed, state);
		}

		public virtual IEnumerable UDB()
		{
			return null;
		}

		/// <summary>
		/// Pre-increments ro and returns the new value, so the first call on a new instance returns
		/// 1.
		/// </summary>
		public long aog()
		{
			return ro += 1L;
		}

		public NYF PS
		{
			get
			{
				return rl;
			}
		}

		public virtual HXF VDB
		{
			get
			{
				return null;
			}
		}

		public bool WE
		{
			get
			{
				return rm.I.Z;
			}
		}

		public virtual int XE
		{
			get
			{
				// Virtual default of 20 that subclasses may override.
				return 20;
			}
		}

		public ZGK SyncState
		{
			get
			{
				return rn;
			}
		}

		public DHK BB
		{
			get
			{
				return DHK.CB;
			}
		}

		public WXH IC
		{
			get
			{
				return WXH.DB;
			}
		}
	}
}
