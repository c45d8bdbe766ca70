/*
 * One media item inside a folder, backed by an LXF record of item id, media id and position. AF
 * maps the item's change state to an add, update or delete operation and returns it directly, and
 * AB queues that operation through the folder, the list and the device. The completion callbacks
 * run AU on success.
 */
namespace A {
	using D;
	using I;
	using Q;
	using S;
	using ZALRELIN.Device;

	internal class MXF : GTB<MXF.LXF>
	, OCI
	, VBI
	, FWH
	, GHK {
		private JXF owner;
		private APF record;
		private bool pending = false;
		/// <summary>
		/// Hidden from debugger views; read and written only through Checked.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private bool isChecked;

		public class LXF : HTB {
			public long I;
			public int afi;
			public long Z;
			public LXF() {
			}

			public void EB(long id, long mediaId, int position) {
				this.I = id;
				this.Z = mediaId;
				this.afi = position;
			}
		}

		/// <summary>
		/// Item id and media id are both set to id, so TB and KL agree for items built here.
		/// </summary>
		public MXF(JXF owner, long id, int position) {
			this.owner = owner;
			this.BT.EB(id, id, position);
		}

		public MXF(JXF owner, long id) : this(owner, id, 0) {}

		public AGK AB(SyncItemCompletedHandler completed, object userState) {
			ITK task = this.AF(completed, userState);
			// Reaches the device through the owning folder and then its HXF list.
			this.owner.IGB.IGB.OHB(task);

			return task;
		}

		internal ITK AF(SyncItemCompletedHandler completed, object userState) {
			ZTB operation = UCG.I;
			switch (base.FAB) {
			case IWH.B:
				operation = this.CreateOperation(completed, userState, JHK.I, new SyncCompletedHandler(this.OnAddCompleted));
				break;
			// When pending is set, a delete needs no device call: AU runs and success is reported
			// at once. States without a case return UCG.I.
			case IWH.IB:
				if(!this.pending) {
					operation = this.CreateOperation(completed, userState, JHK.Z, new SyncCompletedHandler(this.OnDeleteCompleted));
				}
				else {
					this.AU();
					if (completed != null) {
						completed(this, new SyncItemCompletedEventArgs(userState, this, IHK.I, 0, string.Empty, JHK.Z));
					}
				}
				break;
			case IWH.AB:
				if(!this.pending) {
					operation = this.CreateOperation(completed, userState, JHK.AB, new SyncCompletedHandler(this.OnUpdateCompleted));
				}
				break;
			}
			return operation;
		}

		private ZTB CreateOperation(SyncItemCompletedHandler completed, object userState, JHK action, SyncCompletedHandler finished) {
			return new RXF(this.TB, this, new USK(this.Execute), finished, userState, completed, action);
		}

		private bool Execute (ITK task, object userState) {
			return true;
		}

		private void OnAddCompleted(object sender, SyncCompletedEventArgs e) {
			this.ResetPending();
			if(e.Result == IHK.I) {
				this.AU();
			}
		}

		private void OnDeleteCompleted(object sender, SyncCompletedEventArgs e) {
			if(e.Result == IHK.I) {
				this.AU();
			}
		}

		private void OnUpdateCompleted(object sender, SyncCompletedEventArgs e) {
			if(e.Result == IHK.I) {
				this.AU();
			}
		}

		private void ResetPending () {
			this.pending = false;
		}

		public JXF IGB {
			get {
				return this.owner;
			}
		}

		object VBI.TB  {
			get {
				return this.BT.I;
			}
		}

		public long TB {
			get {
				return this.BT.I;
			}
		}

		public long KL {
			get {
				return this.BT.Z;
			}
		}

		/// <summary>
		/// 0 when no record has been attached through NL.
		/// </summary>
		public long NHB {
			get {
				if (this.record != null) {
					return this.record.MT;
				}
				return 0;
			}
		}

		object OCI.KL  {
			get {
				return this.BT.Z;
			}
		}

		public int LL {
			get {
				return this.BT.afi;
			}

			set {
				this.BT.afi = value;
			}
		}

		public MXH NL {
			get {
				return this.record;
			}

			// Stores the value after conversion by DEG.I.
			set {
				this.record = DEG.I(value);
			}
		}

		public bool Checked {
			get {
				return this.isChecked;
			}

			set {
				this.isChecked = value;
			}
		}
	}
}
