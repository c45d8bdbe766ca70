/*
 * Synchronizes media content between a device and a local list. Item steps (USF, VSF) each run one
 * database call and keep its outcome, and WSF runs them in order over one connection, guarded by a
 * ZNK object built on a temporary path. XSF keeps a YSF list of ZSF items: a refresh rebuilds it
 * from device records but keeps items still waiting to be deleted or copied, and a commit queues a
 * task for each changed item before the connection's own completion task. ATF rewrites device file
 * paths during transfer and reports completion only after an index file and all files it lists
 * have arrived. CTF holds one record's plain fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace A {
	#region USF
	/// <summary>
	/// Media Content Synchronization USF
	/// </summary>
	internal class USF: TSF, NGK {
		public USF(PSF dbitem, ZALRELIN.Device.SyncItemCompletedHandler itemSyncCompleted, object state): base(dbitem, itemSyncCompleted, state) {
		}

		#region TSF 成员

		/// <summary>
		/// Success means BB reported more than zero rows for this item; the result is also kept in
		/// UB for callers that read it after the run.
		/// </summary>
		public override bool HC(RVB dbConn) {
			PSF dbitem = VF;

			base.UB = (dbConn.BB((SCI)dbitem) > 0);

			return base.UB;
		}

		#endregion

		#region USF 成员
		public PSF VF {
			get {
				return PSF.CastFrom(base.VF);
			}
		}

		/// <summary>
		/// True when the stored base value equals HJL.OB, compared through an int cast to JHK.
		/// </summary>
		public bool LB {
			get {
				return base.VF == (JHK)(int)HJL.OB;
			}
		}
		#endregion
	}
	#endregion
	#region VSF
	/// <summary>
	/// Media Content Synchronization USF for directly download iTunesDB
	/// </summary>
	internal class VSF: TSF {
		private OSF source;
		public VSF(OSF source, ZALRELIN.Device.SyncItemCompletedHandler itemSyncCompleted, object state): base (null, itemSyncCompleted, state) {
			this.source = source;
		}

		#region TSF 成员

		/// <summary>
		/// Unlike USF, a result of zero from CB still counts as success; only a negative value
		/// fails.
		/// </summary>
		public override bool HC(RVB dbConn) {
			base.UB = dbConn.CB() >= 0;

			return base.UB;
		}

		#endregion
	}
	#endregion
	#region WSF
	internal partial class WSF: ITK {
		/// <summary>
		/// 相对 Media 目录
		/// </summary>
		private const string uq = "/../";
		/// <summary>
		/// 相对 Media 目录
		/// </summary>
		private const string Z = "/../Library/Calendar/Calendar.sqlitedb";
		private const string AB = "/../Library/Calendar/Calendar.sqlitedb-shm";
		private const string BB = "/../Library/Calendar/Calendar.sqlitedb-wal";

		/// <summary>
		/// ur supplies the session, device connection and sync state, and us holds the steps run in
		/// order by the two-argument VF.
		/// </summary>
		private OSF ur;
		private ICollection<TSF> us;

		public WSF(OSF source, ICollection<TSF> items, ZALRELIN.Device.SyncCompletedHandler completed, object state): base(completed, state) {
			ur = source;
			us = items;
		}

		/// <summary>
		/// Builds the temporary path from the session's device connection, then runs the steps
		/// while holding the ZNK object created on that path.
		/// </summary>
		private bool VF(XYE device) {
			bool flag = false;

			string bitemfile = ZOK.I(HVF.I, ur.PS.VC.I, VZF.I(5221));
			bitemfile = ZOK.I(bitemfile, VZF.I(6450));
			string nstemp = ZOK.I(bitemfile, VZF.I(6467));

			using (ZNK nsem = new ZNK(nstemp)) {
				bool nswait = nsem.I();

				try {
					flag = this.VF(device, nstemp);
				}
				finally {
					// The ZNK object is released only when I() returned true; a failed run also
					// marks the source's sync state as ZGK.NB before Z() is called instead of
					// AB().
					if (nswait) {
						if (flag) {
							nsem.AB();
						} else {
							ur.VD.SyncState = ZGK.NB;
							nsem.Z();
						}
					}
				}
			}

			return flag;
		}

		/// <summary>
		/// The connection is disposed by the using block, but DB() is called first on both
		/// branches, before any XF call.
		/// </summary>
		private bool VF(XYE device, string dbPath) {
			bool flag = true;

			using (UVB dbConn = new UVB(dbPath, device.I.I)) {
				if (dbConn.I) {
					// Progress total is one unit per step plus one; with 3 items it is set to 4.
					base.VF = us.Count + 1;

					foreach (TSF item in us) {
						// RB is checked before each step, so when it is set, the remaining steps
						// are skipped and not started.
						if (base.RB) {
							break;
						}

						bool done = item.HC(dbConn);
						flag |= done;
						base.ZF();
					}
				} else {
					flag = false;
				}

				dbConn.DB();

				if (flag) {
					flag = XF(device, dbPath);
				}
			}

			return flag;
		}

		/// <summary>
		/// Queues three uploads, the database file and two paths derived from it, and runs them as
		/// one KSF task; whether or not RB skipped the upload, ZF advances progress once before
		/// returning.
		/// </summary>
		private bool WF(XYE device, string dbPath) {
			bool flag = false;

			List<RXF> uploads = new List<RXF>();
			string relatedPath1 = ZAG.I(dbPath, VZF.I(5435));
			string relatedPath2 = ZAG.I(dbPath, VZF.I(5444));

			uploads.Add(new LSF(dbPath, VZF.I(6502), null, WZF.I));
			uploads.Add(new LSF(relatedPath1, VZF.I(6579), null, WZF.I));
			uploads.Add(new LSF(relatedPath2, VZF.I(6664), null, WZF.I));

			if (!base.RB) {
				KSF uploadTask = new KSF(device, uploads, null, WZF.I);

				uploadTask.IB();
				flag = base.VE(uploadTask);

				if (flag) {
					// Only a fully successful upload is reported to the session's YB with a true
					// argument.
					ur.PS.YB.GB(this, true);
				}
			}

			base.ZF();

			return flag;
		}

		/// <summary>
		/// Because of the &amp;&amp; short-circuit, base.I runs only after VF succeeds; a failed
		/// sync returns false without calling it.
		/// </summary>
		protected override bool I(object state) {
			bool flag = false;

			NYF ns = ur.PS;
			XYE itemdeviceconn = ns.VC;

			flag = this.VF(itemdeviceconn);

			return flag && base.I(state);
		}
	}
	#endregion
	#region XSF
	internal class XSF: SRF, WCI, NBI, DBI, EHK, CHK, VGK, BHK, VXH {
		#region Static
		/// <summary>
		/// Five entries filled once by the static constructor and returned by the GC property; the
		/// first entry also serves as the format extension in HC.
		/// </summary>
		internal static string[] I;
		#endregion

		private YSF mediaList;
		/// <summary>
		/// Starts with both EWJ.AB and EWJ.BB; each refresh then adds or removes EWJ.BB according
		/// to the device flag EB.
		/// </summary>
		private AHK capabilities = (AHK)(EWJ.AB | EWJ.BB);

		public XSF(NYF session): base(session) {
			mediaList = new YSF(this);
		}

		static XSF() {
			string[] mm = new string[]
			{
					VZF.I(35065),
					VZF.I(35037),
					VZF.I(33431),
					VZF.I(35072),
					VZF.I(35044)
			};
			I = mm;
		}

		#region BaseConnection 成员

		/// <summary>
		/// rn is set to ZGK.Z before the task starts, so readers see the in-progress state even if
		/// the task finishes quickly; the value from IB() is not used.
		/// </summary>
		public AGK Z(ZALRELIN.Device.SyncCompletedHandler completed, object state) {
			ITK task = CreateRefreshTask(completed, state);

			rn = ZGK.Z;

			bool started = task.IB();

			return task;
		}

		/// <summary>
		/// Every refresh task is registered with rl.ajv before it is returned, whether it is
		/// started directly by Z or chained by XB.
		/// </summary>
		private ITK CreateRefreshTask(ZALRELIN.Device.SyncCompletedHandler completed, object state) {
			ITK task = new ITK(new USK(this.RefreshList), null, completed, state);

			rl.ajv.I(task);

			return task;
		}
		#endregion

		#region BaseConnection Impl Members

		/// <summary>
		/// Synchronized on the instance, so two refreshes never rebuild the list at the same time.
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		private bool RefreshList(ITK task, object state) {
			// The EWJ.BB capability follows the device flag on every refresh, so it can be added
			// or removed between two refreshes.
			if (!rl.VC.I.EB) {
				capabilities = capabilities & ~(AHK)EWJ.BB;
			} else {
				capabilities = capabilities | (AHK)EWJ.BB;
			}

			rn = ZGK.Z;

			// Progress is sized to 5 before the loader runs; ZF is called four times below on the
			// success path.
			task.VF = 5;
			bool prepared = task.VE(rm.Z(null, WZF.I));
			BQF loader = new BQF(this, null, WZF.I);

			if (task.UE(loader)) {
				task.ZF();

				VPK.I(ZAG.I(rl.SC.DisplayName, VZF.I(67618)), UPK.Z);

				// Both maps are keyed by the item id TB; Add throws if two items in the list share
				// an id and carry the same flag.
				Dictionary<Int64, ZSF> dic_deleted = new Dictionary<Int64, ZSF>();
				Dictionary<Int64, ZSF> dic_copied = new Dictionary<Int64, ZSF>();

				// Items flagged TB (pending delete) or IC (pending copy) are saved before the list
				// is cleared, so the device read cannot overwrite them.
				for (int ix = mediaList.Count - 1; ix >= 0; ix--) {
					ZSF zsItem = EHG.I(mediaList[ix]);

					if ((zsItem.OB & HJL.TB) == HJL.TB) {
						dic_deleted.Add(zsItem.TB, zsItem);
					}

					if ((zsItem.OB & HJL.IC) == HJL.IC) {
						dic_copied.Add(zsItem.TB, zsItem);
					}
				}

				mediaList.ListClear();

				task.ZF();

				// 一定要刷，保证能修改。
				NHB();

				// The resource key is taken before the records are read and released in the
				// finally block, even when reading throws.
				rl.VC.I(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.Z);

				try {
					ICollection<APF.MediaRecord> iCollection = new GOF(rl.VC).I();

					task.ZF();

					// A device record is added only if it is audio or a podcast and its id is in
					// neither saved map; saved items replace their device copies.
					foreach (APF.MediaRecord item in iCollection) {
						if (item.MediaType == ZALRELIN.Device.MediaType.Audio || item.Category == ZALRELIN.Device.MediaCategoryType.Podcast) {
							if (!dic_copied.ContainsKey(item.Id)) {
								if (!dic_deleted.ContainsKey(item.Id)) {
									ZSF mediaItem = new ZSF(this, item);

									mediaList.ListAdd(mediaItem);

									mediaItem.AU();
								}
							}
						}
					}

					task.ZF();

					// Saved items come back unless FAB equals IWH.GC; deleted ones go first and
					// copied ones skip ids already in the deleted map, so an item with both flags
					// is added once. For example, id 7 flagged TB and IC is re-added only from the
					// deleted map.
					foreach (KeyValuePair<Int64, ZSF> toDeleted in dic_deleted) {
						if (toDeleted.Value.FAB != IWH.GC) {
							mediaList.ListAdd(toDeleted.Value);
						}
					}

					foreach (KeyValuePair<Int64, ZSF> toCopied in dic_copied) {
						if (toCopied.Value.FAB != IWH.GC && !dic_deleted.ContainsKey(toCopied.Key)) {
							mediaList.ListAdd(toCopied.Value);
						}
					}

					rn = ZGK.Y;

					// Writes the sync version through FTB once the list is rebuilt; the return
					// value is not used.
					int v_sync_ver = ((FTB)mediaList).NHB();
				}
				finally {
					rl.VC.Z(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.Z);
					OHB();

					if (VPK.I(UPK.Y)) {
						VPK.I(string.Format(VZF.I(67673), rl.SC.DisplayName, mediaList.Count), UPK.Y);
					}

					VPK.I(ZAG.I(rl.SC.DisplayName, VZF.I(67744)), UPK.Z);
				}
			} else {
				// When the loader fails, the list is left untouched and the state becomes ZGK.NB,
				// so the method returns false.
				rn = ZGK.NB;

				VPK.I(ZAG.I(rl.SC.DisplayName, VZF.I(67795)), UPK.Z);
			}

			return rn == ZGK.Y;
		}
		#endregion

		#region DBConnection 成员

		public AGK AB(ZALRELIN.Device.SyncCompletedHandler completed, object state) {
			return this.AB(completed, null, state);
		}

		public AGK AB(ZALRELIN.Device.SyncCompletedHandler completed, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state) {
			AGK u = AF(completed, itemCompleted, state);

			return u;
		}

		/// <summary>
		/// TE() runs first, then one task per changed item is queued on rm in list order, and the
		/// connection's own completion task from VE is returned last.
		/// </summary>
		public AGK AF(ZALRELIN.Device.SyncCompletedHandler completed, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object state) {
			TE();

			ZSF[] changes = mediaList.GetChanges();

			for (int zi = 0; zi < changes.Length; zi++) {
				ZSF zsfdb = changes[zi];

				rm.I(zsfdb.AF(itemCompleted, state));
			}

			return VE(completed, state);
		}

		/// <summary>
		/// Chains a refresh and a commit in one RUK, so the commit starts from a freshly reloaded
		/// list.
		/// </summary>
		public AGK XB(ZALRELIN.Device.SyncCompletedHandler completed, object state) {
			RUK ruk  = new RUK(completed, state);

			ruk.VF(this.CreateRefreshTask(null, WZF.I));
			ruk.VF(new ITK(new USK(this.CommitChanges), WZF.I));

			ruk.IB();

			return ruk;
		}

		/// <summary>
		/// Clears the list and calls TE() before collecting changes; item tasks are queued without
		/// per-item callbacks, and the step's result comes from the commit task wrapped by task.VE.
		/// </summary>
		private bool CommitChanges(ITK task, object state) {
			mediaList.Clear();
			bool result = TE();

			ZSF mediaItem;
			ZSF[] changes = mediaList.GetChanges();
			for (int zi = 0; zi < changes.Length; zi++) {
				mediaItem = changes[zi];

				rm.I(mediaItem.AF(null, WZF.I));
			}

			return task.VE(VE(new ZALRELIN.Device.SyncCompletedHandler(this.OnCommitCompleted), WZF.I));
		}

		/// <summary>
		/// 用于完成提交的结果处理
		/// </summary>
		private void OnCommitCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e) {
			// Changes are accepted only when the result equals XOF.GB; any other result leaves
			// them pending and sets the state to ZGK.NB.
			if (e.Result == (IHK)XOF.GB) {
				mediaList.AcceptChanges();
				rn = ZGK.Y;
			} else {
				rn = ZGK.NB;
			}

			// 总是写入同步版本
			int v_sync_ver = ((FTB)mediaList).NHB();
		}

		/// <summary>
		/// TB completes at once, IC refreshes only if the last state is not ZGK.Y, and JC refreshes
		/// and then commits; any other kind throws.
		/// </summary>
		public AGK YB(OBI kind, ZALRELIN.Device.SyncCompletedHandler completed, object state) {
			switch (kind) {
				case OBI.TB:
					return new TTK(true, completed, state);

				case OBI.IC:
					if (rn == ZGK.Y) {
						return new TTK(true, completed, state);
					}

					return this.Z(completed, state);

				case OBI.JC:
					return this.XB(completed, state);

				default:
					throw new ArgumentOutOfRangeException(VZF.I(4948));
			}
		}

		public AGK ZB(OBI kind, ZALRELIN.Device.SyncCompletedHandler completed, object state) {
			return null;
		}
		#endregion

		#region BaseConnection 成员

		public override APF TDB(long id) {
			return mediaList.OD(id);
		}
		#endregion

		#region WCI 成员
		public int SyncVersion {
			get {
				return ((FTB)mediaList).SyncVersion;
			}
		}
		#endregion

		#region DBConnection 属性
		public AHK CB {
			get {
				return capabilities;
			}
		}

		public string[] GC {
			get {
				return I;
			}
		}
		#endregion
		#region VGK 成员

		/// <summary>
		/// Describes the target audio format: 44100 Hz, two channels, 128000 bits per second and at
		/// most 40 seconds; a new RQI is built on each read.
		/// </summary>
		public AXH HC {
			get {
				RQI format = new RQI();

				format.FileFourCC = UAN.I(VZF.I(67850));
				format.SampleRate = 44100;
				format.Channel = 2;
				format.AudioBitrate = 128000;
				format.AudioEncoder = UAN.I(VZF.I(67859));

				format.FormatExt = VZF.I(35065);
				format.MaxDuration = TimeSpan.FromSeconds(40F);

				return format;
			}
		}
		#endregion
		#region WCI 属性
		public YSF FX {
			get {
				return mediaList;
			}
		}
		XCI WCI.FX {
			get {
				return mediaList;
			}
		}
		#endregion
		#region CHK 成员

		public override int XE {
			get {
				return 20;
			}
		}
		#endregion
	}
	#endregion
	#region YSF
	internal class YSF: ZALRELIN.Device.DataItemList<ZSF, YCI>, XCI, HWH {
		private XSF owner;

		public YSF(XSF owner) {
			this.owner = owner;
		}

		YCI XCI.OD(object id) {
			return OD((Int64)id);
		}

		/// <summary>
		/// Linear search by item id TB; returns null when no entry matches, so TDB and XCI.OD also
		/// return null for unknown ids.
		/// </summary>
		public ZSF OD(Int64 id) {
			foreach (YCI yb in this) {
				ZSF zsYoung = EHG.I(yb);

				if (zsYoung.TB == id) {
					return zsYoung;
				}
			}

			return null;
		}

		/// <summary>
		/// Compares names with String.Compare, which is case-sensitive and culture-aware, and
		/// returns the first match or null.
		/// </summary>
		public YCI OD(string name) {
			foreach (YCI yb in this) {
				if (String.Compare(((JXH)yb).LB, name) == 0) {
					return yb;
				}
			}

			return null;
		}

		public YCI I(string name) {
			return I(name, ZALRELIN.Device.MediaCategoryType.Unread);
		}

		/// <summary>
		/// Creates the item with this list's owner and adds it before returning it; the
		/// one-argument overload uses the Unread category.
		/// </summary>
		public YCI I(string name, ZALRELIN.Device.MediaCategoryType category) {
			ZSF es = new ZSF(owner, name, category);

			Add(es);

			return es;
		}

		public XSF IGB {
			get {
				return owner;
			}
		}

		#region 接口实现
		void XCI.Clear() {
			Clear();
		}

		bool XCI.RN(YCI item) {
			return Remove(item);
		}

		void XCI.RemoveAt(int index) {
			RemoveAt(index);
		}

		YCI XCI.get_SN(int index) {
			return this[index];
		}
		#endregion
	}
	#endregion
	#region ZSF
	internal class ZSF: APF, YCI {
		public ZSF(XSF owner, string name, ZALRELIN.Device.MediaCategoryType category): base(owner, name, category) {
		}

		public ZSF(XSF owner, APF.MediaRecord record): base(owner, record) {
		}

		#region 接口实现

		public ZCI UI {
			get {
				return ZCI.ZZ;
			}
		}

		public XSF IGB {
			get {
				return FHG.I(base.IGB);
			}
		}
		#endregion
	}
	#endregion

	#region ATF
	internal class ATF: RNF {
		private static Dictionary<string, string> downloadMap;
		private static Dictionary<string, string> uploadMap;
		private static Dictionary<string, string> artworkMap;

		private XYE device;
		private string remapPrefix;
		private string keepPrefix;
		private string altRemapPrefix;
		private string rootPath;
		private List<string> matchedPaths;
		private Dictionary<string, string> indexedFiles;
		private List<string> receivedFiles = new List<string>();
		private int indexedReceived;

		/// <summary>
		/// The device's major version selects the root: version 5 and above use one root and older
		/// versions use another, and all three prefixes are built from that root.
		/// </summary>
		public ATF(XYE device): base(ATF.downloadMap, ATF.uploadMap, QNF.AB) {
			this.device = device;
			if (device.I.I.Major >= 5) {
				rootPath = VZF.I(68116);
			} else {
				rootPath = VZF.I(68157);
			}

			matchedPaths = new List<string>();

			remapPrefix = RPK.AB(rootPath, VZF.I(68214));
			keepPrefix = RPK.AB(rootPath, VZF.I(68245));
			altRemapPrefix = RPK.AB(rootPath, VZF.I(68264));
		}

		static ATF() {
			Dictionary<string, string> m1 = new Dictionary<string, string>();
			m1.Add(VZF.I(67868), VZF.I(68297));
			downloadMap = m1;

			Dictionary<string, string> m2 = new Dictionary<string, string>();
			m2.Add(VZF.I(68346), VZF.I(68395));
			uploadMap = m2;

			Dictionary<string, string> m3 = new Dictionary<string, string>();
			m3.Add(VZF.I(67949), VZF.I(68432));
			m3.Add(VZF.I(68493), VZF.I(68530));
			m3.Add(VZF.I(68579), VZF.I(68618));
			m3.Add(VZF.I(67998), VZF.I(68669));
			artworkMap = m3;
		}

		public IList<string> VF {
			get {
				return matchedPaths;
			}
		}

		/// <summary>
		/// Files that arrive before the index is loaded are buffered in receivedFiles and counted
		/// later by LoadIndex; after that they are counted directly.
		/// </summary>
		public override void ZB(XZE item) {
			base.ZB(item);
			bool aa;

			if (indexedFiles != null) {
				aa = indexedFiles.ContainsKey(item.EB);
				if (aa) {
					indexedReceived++;
				}
			} else {
				receivedFiles.Add(item.EB);
			}

			if (String.Equals(item.EB, VZF.I(67868), StringComparison.OrdinalIgnoreCase)) {
				this.LoadIndex(item.EB);
				aa = true;
			}

			// Completion is signalled only when iu has reached the download map's size, the index
			// has loaded, and every indexed file has arrived.
			if (iu >= ATF.downloadMap.Count && indexedFiles != null && indexedReceived >= indexedFiles.Count) {
				base.VF(new WNF(this.iv));
			}
		}

		/// <summary>
		/// Files under either remap prefix get a new target name; files under keepPrefix are only
		/// recorded, and all matched source paths go into matchedPaths.
		/// </summary>
		public override void VB(XZE item) {
			base.VB(item);

			if (item.EB) {
				string oridir = item.FB;

				if (oridir.StartsWith(remapPrefix, StringComparison.OrdinalIgnoreCase)
					|| oridir.StartsWith(altRemapPrefix, StringComparison.OrdinalIgnoreCase)) {
					matchedPaths.Add(item.FB);

					PJL pjlItem = (PJL)iz;
					RJL ziq = pjlItem.QE;

					// The new name is a Unicode-encoded form of the source path from OOK.Z, joined
					// with the part after the last underscore when that part is not empty, and
					// placed under the parent of the current target.
					string oridir_2part_end = RPK.DB(ziq.LB(oridir, '_'));
					string maybekidir = ziq.Z(item.GB);
					char[] array = VAG.I(1);
					array[0] = ziq.RB;
					string kiparent = maybekidir.TrimStart(array);
					string oriname = OOK.Z(oridir, Encoding.Unicode, true);
					string backup = String.IsNullOrEmpty(oridir_2part_end) ? oriname : ziq.GB(oriname, oridir_2part_end);

					item.GB = ziq.I(kiparent, backup);
				} else if (oridir.StartsWith(keepPrefix, StringComparison.OrdinalIgnoreCase)) {
					matchedPaths.Add(oridir);
				}
			}
		}

		/// <summary>
		/// Artwork paths are retried only when the base mapping fails and kind is NJL.C; the first
		/// matching prefix decides the outcome, and any exception yields false.
		/// </summary>
		public override bool WB(string source, string path, string target, NJL kind) {
			bool result = base.WB(source, path, target, kind);

			if (!result) {
				try {
					if (!String.IsNullOrEmpty(path)) {
						foreach (var prefix_base in ATF.artworkMap) {
							if (path.StartsWith(prefix_base.Key, StringComparison.OrdinalIgnoreCase) && kind == NJL.C) {
								RJL ziq = ((PJL)iz).QE;

								// Two of the four artwork prefixes use the same suffix-based
								// renaming as VB; the other two map the path straight under the
								// prefix's target.
								if (path.StartsWith(VZF.I(67949), StringComparison.OrdinalIgnoreCase)
									|| path.StartsWith(VZF.I(67998), StringComparison.OrdinalIgnoreCase)) {
									string direlated = ziq.Z(ziq.LB(ziq.I(prefix_base.Value, path.Substring(prefix_base.Key.Length)), '_'));
									char[] array = VAG.I(1);
									array[0] = ziq.RB;
									string kiparent = direlated.TrimStart(array);
									string oldlast = ziq.LB(path, '_');
									string oridir_2part_end = RPK.DB(oldlast);
									string fname = RPK.AB(VZF.I(68049), path);
									string oriname = OOK.Z(fname, Encoding.Unicode, true);
									string backup = String.IsNullOrEmpty(oridir_2part_end) ? oriname : ziq.GB(oriname, oridir_2part_end);
									string ki = ziq.I(kiparent, backup);

									result = !URK.Z((AJL)iz, ki);
								} else {
									string ki = ziq.MB(ziq.I(prefix_base.Value, path.Substring(prefix_base.Key.Length)));

									result = !URK.Z((AJL)iz, ki);
								}

								break;
							}
						}
					}
				} catch (Exception ex) {
					VPK.I(ex);
					result = false;
				}
			}

			return result;
		}

		/// <summary>
		/// 数据库文件下载完成后，读取其中的条目，并统计已下载的条目。
		/// </summary>
		private void LoadIndex(HJL dbFile) {
			// If reading throws before indexedFiles is assigned, it stays null, so ZB keeps
			// buffering files and never signals completion.
			try {
				using (FUF reader = new FUF(device.I.I, dbFile)) {
					IList<string> dtIpodDbFiles = reader.NHB();

					indexedFiles = new Dictionary<string, string>();

					foreach (string dsDbName in dtIpodDbFiles) {
						if (!String.IsNullOrEmpty(dsDbName)) {
							// Only entries with the matching prefix are kept, with their first two
							// characters dropped; a repeated name overwrites the earlier mapping.
							if (dsDbName.StartsWith(VZF.I(68074), StringComparison.OrdinalIgnoreCase)) {
								string ssidiphname = dsDbName.Substring(2);
								string dbname = ssidiphname;
								string sourceFullname = RZE.DB(VZF.I(68093), dbname);
								string db_full_name = ZAG.I(VZF.I(68049), ssidiphname);

								indexedFiles[sourceFullname] = db_full_name;
							}
						}
					}

					// Files received before the index was read are counted here, so
					// indexedReceived covers them as well.
					if (indexedFiles.Count > 0) {
						foreach (string received in receivedFiles) {
							if (indexedFiles.ContainsKey(received)) {
								indexedReceived++;
							}
						}
					}
				}
			}
			catch (Exception ex) {
				VPK.I(ex);
			}
		}
	}
	#endregion

	internal class CTF {
		public int msg_id; // 关键字
		public int id; // 关键字
		public string guid;
		public string name;
		public string filename;
		public string mime_type;
		public long created_date;
		public long start_date;
		public int transfer_state; // 3-未完成
		public long total_bytes;

		public CTF() {
		}

		public CTF(string itemName) {
			// Next() returns a non-negative int from a generator seeded by a fresh Guid's hash;
			// the guid field is an upper-case Guid string.
			id = new Random(Guid.NewGuid().GetHashCode()).Next(); // 随机生成，不重复即可
			guid = Guid.NewGuid().ToString().ToUpper();
			mime_type = VZF.I(24507);
			name = itemName;
		}
	}
}
