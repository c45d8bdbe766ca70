/*
 * Represents one device folder: an IXF record holding id, title, flags, dates and type, plus a KXF
 * item list and a local set of QXH state bits. A folder is built from a title (new id, pending
 * add), from a fixed category, or from a database row. AF turns the folder's change state into an
 * add, update or delete operation. The completion callbacks of that operation clear the pending
 * bits and accept item changes.
 */
namespace A {
	using D;
	using HG;
	using I;
	using Q;
	using S;
	using System;
	using System.Drawing;
	using ZALRELIN.Device;

	/// <summary>
	/// Implementation of an Device DataItem collection element.
	/// </summary>
	internal class JXF : GTB<JXF.IXF>, LCI, NCI, HHK, AYH, GXH, FXH, HXH, VBI, FWH, GHK {
		private HXF owner;
		private KXF items;

		private MediaCategoryType category;

		private QXH state = QXH.I;

		/// <summary>
		/// Field record behind the folder; aey holds MCI flag bits and aex the kind.
		/// </summary>
		public class IXF : HTB {
			public long I;

			public string aeu;

			public long Z;

			public byte[] aev;

			public byte[] aew;

			public BYH aex;

			public MCI aey;

			public DateTime aez;

			public DateTime afa;

			public int afb;

			public ZPF afc;

			public string afd;

			public int afe;

			public long AB;

			#region Methods

			public IXF() {
			}

			/// <summary>
			/// Both dates come from a single DateTime.Now read, so they start equal.
			/// </summary>
			public void Init(long id, string title) {
				this.I = id;
				this.aeu = title;
				this.aex = BYH.I;
				this.afa = (this.aez = System.DateTime.Now);
			}

			#endregion

			#region Properties

			private void SetFlag(MCI flag, bool value) {
				if (value) {
					this.aey = this.aey | flag;
				}
				else {
					this.aey = (this.aey & ~flag);
				}
			}

			public bool EB {
				get {
					return (this.aex & BYH.Z) == BYH.Z;
				}

				// Sets MCI.JB in aey and replaces aex outright with BYH.Z or BYH.I, so any other
				// kind bits, such as BYH.AB on category folders, are lost.
				set
				{
					/* if so, update the item Kind */
					this.SetFlag(MCI.JB, value);
					if (value)
					{
						this.aex = BYH.Z;
					}
					else
					{
						this.aex = BYH.I;
					}
				}
			}

			public bool FB {
				get {
					return (this.aey & MCI.I) == MCI.I;
				}

				set {
					this.SetFlag(MCI.I, value);
				}
			}

			public bool GB {
				get {
					return (this.aey & MCI.HB) == MCI.HB;
				}

				set {
					this.SetFlag(MCI.HB, value);
				}
			}

			public bool HB {
				get {
					return (this.aey & MCI.AB) == MCI.AB;
				}

				set {
					this.SetFlag(MCI.AB, value);
				}
			}

			public bool IB {
				get {
					return (this.aey & MCI.Z) == MCI.Z;
				}

				set {
					this.SetFlag(MCI.Z, value);
				}
			}

			public bool JB {
				get {
					return (this.aey & MCI.IB) == MCI.IB;
				}

				set {
					this.SetFlag(MCI.IB, value);
				}
			}

			public bool KB
			{
				get
				{
					return (this.aey & MCI.BB) == MCI.BB;
				}

				set
				{
					this.SetFlag(MCI.BB, value);
				}
			}

			#endregion
		}

		/// <summary>
		/// Gets a fresh id from IVF.api and sets QXH.IB, which marks the folder pending-add until
		/// OnAddCompleted or ClearPendingAdd clears it.
		/// </summary>
		public JXF(HXF owner, string title) {
			this.owner = owner;
			this.items = new KXF(this);

			long id = IVF.api();

			this.BT.Init(id, title);

			this.state = this.state | QXH.IB;
		}

		/// <summary>
		/// Builds a category folder with kind BYH.AB and a folder type chosen by category.
		/// MediaCategoryType.Z and JB match no case and keep afc at its default. The state is
		/// replaced with QXH.FB | QXH.AB, and FB makes FD true.
		/// </summary>
		public JXF(HXF owner, long id, string title, MediaCategoryType category)
		{
			this.owner = owner;
			this.items = new KXF(this);

			this.BT.Init(id, title);

			this.BT.aex = BYH.AB;

			this.category = category;
			switch (category)
			{
				case MediaCategoryType.I:
				{
					this.BT.afc = ZPF.CB;
					break;
				}
				case MediaCategoryType.FB:
				{
					this.BT.afc = ZPF.IB;
					break;
				}
				case MediaCategoryType.BB:
				{
					this.BT.afc = ZPF.GB;
					break;
				}
				case MediaCategoryType.CB:
				{
					this.BT.afc = ZPF.JB;
					break;
				}
				case MediaCategoryType.HB:
				{
					this.BT.afc = ZPF.AB;
					break;
				}
				case MediaCategoryType.GB:
				{
					this.BT.afc = ZPF.FB;
					break;
				}
			}

			this.state = QXH.FB | QXH.AB;
        }

		public JXF(HXF owner, JXF.IXF record)
		: base(record) {
			this.owner = owner;
			this.items = new KXF(this);
		}

		#region Methods

		/// <summary>
		/// Copies flags, dates, JL and both byte arrays from another folder, but not its title or
		/// id. The cast to HXH throws if source is an LCI that does not implement it.
		/// </summary>
		public void ND(object source) {
			LCI other = XIG.I(source);

			if (other != null) {
				this.UI = other.UI;

				this.RB = ((HXH)other).RB;
				this.SB = ((HXH)other).SB;

				this.JL = other.JL;

				this.GL = other.GL;
				this.HL = other.HL;
			}
		}

        public AGK AB(SyncItemCompletedHandler completed, object userState)
		{
			ITK task = this.AF(completed, userState);
			this.owner.IGB.OHB(task);

			return task;
		}

		/// <summary>
		/// IWH.IB on a folder still pending-add needs no device call: AU runs and success is
		/// reported at once. Otherwise QXH.HB is set, so a second call made while the delete runs
		/// creates no new operation. States without a case leave the operation as UCG.I.
		/// </summary>
		public ITK AF(SyncItemCompletedHandler completed, object userState) {
			RUK task = new RUK(null, null, null, userState);

			ZTB operation = UCG.I;
			switch (base.FAB) {
			case IWH.B:
				operation = this.CreateOperation(completed, userState, JHK.I, new SyncCompletedHandler(this.OnAddCompleted));
				break;
			case IWH.IB:
				if ((this.state & QXH.IB) != QXH.IB) {
					if ((this.state & QXH.HB) != QXH.HB) {
						this.state = this.state | QXH.HB;

						operation = this.CreateOperation(completed, userState, JHK.Z, new SyncCompletedHandler(this.OnDeleteCompleted));
					}
				}
				else {
					this.AU();

					if (completed != null) {
						completed(this, new SyncItemCompletedEventArgs(userState, this, IHK.I, 0, string.Empty, JHK.Z));
					}
				}

				break;
			case IWH.AB:
				if ((this.state & QXH.IB) != QXH.IB) {
					operation = this.CreateOperation(completed, userState, JHK.AB, new SyncCompletedHandler(this.OnUpdateCompleted));
				}

				break;
				}
			task.VF(operation);

			return task;
		}

		private ZTB CreateOperation(SyncItemCompletedHandler completed,
			object userState,
			JHK action,
			SyncCompletedHandler finished)
		{
			// Category folders (FD) get a plain ZTB; all other folders get an RXF tied to the
			// folder id.
			if (!this.FD)
			{
				RXF operation = new RXF(this.TB, this, new USK(this.Execute), finished, userState, completed, action);
				operation.VF = VZF.I(169730);
				return operation;
			}
			else
			{
				return new ZTB(new USK(this.Execute), null, finished, userState, completed, action, this);
			}
		}

		private bool Execute(ITK task, Object userState) 
		{
			return true;
		}

		/// <summary>
		/// Pending-add is cleared whatever the result; item changes are accepted only on success.
		/// </summary>
		private void OnAddCompleted(object sender, SyncCompletedEventArgs e) 
		{
			this.ClearPendingAdd();

			if (e.Result == IHK.I) {
				this.items.AcceptChanges();
			}
		}

		private void OnUpdateCompleted(object sender, SyncCompletedEventArgs e) {
			/* - Just accept the item list changes */
			if (e.Result == IHK.I) {
				this.items.AcceptChanges();
			}
		}

		/// <summary>
		/// Clears the delete-in-progress bit even on failure, so a later AF call can create the
		/// delete again.
		/// </summary>
		private void OnDeleteCompleted(object sender, SyncCompletedEventArgs e) {
			this.state = this.state & ~QXH.HB;
		}

		internal void ClearPendingAdd () {
			this.state = this.state & ~QXH.IB;
		}

		public AGK HB(YIL I, Size Z, SyncCompletedHandler AB, object BB) {
			return null;
		}

		#endregion

		#region Properties

		internal HXF IGB {
			get {
				return this.owner;
			}
		}

		public long TB {
			get {
				return this.BT.I;
			}
		}

		Object VBI.TB {
			get {
				return this.BT.I;
			}
		}
		
		public string Title {
			get {
				return this.BT.aeu;
			}

			set
			{
				this.BT.aeu = value;
			}
		}

		/// <summary>
		/// Always EYH.HB, whatever the folder.
		/// </summary>
		public EYH Category {
			get {
				return EYH.HB;
			}
		}

		public KXF HBB {
			get {
				return this.items;
			}
		}

		PCI LCI.HBB {
			get {
				return this.HBB;
			}
		}

		public BYH Kind {
			get {
				return this.BT.aex;
			}
		}

		public MCI UI {
			get {
				return this.BT.aey;
			}

			set {
				this.BT.aey = value;
			}
		}

		public QXH OB {
			get {
				return this.state;
			}
		}

		private long TS {
			get {
				return this.BT.Z;
			}
		}

		Object LCI.TS {
			get {
				return this.BT.Z;
			}
		}

		/// <summary>
		/// True when BT.AB is positive.
		/// </summary>
		public bool NHB {
			get {
				return this.BT.AB > 0 ? true : false;
			}
		}

		public bool IL {
			get {
				return this.BT.EB;
			}
		}

		public bool OHB {
			get {
				return this.BT.FB;
			}
		}

		public byte [] GL {
			get {
				return this.BT.aev;
			}

			set
			{
				this.BT.aev = value;
			}
		}

		public byte [] HL {
			get {
				return this.BT.aew;
			}

			set
			{
				this.BT.aew = value;
			}
		}

		public DateTime RB {
			get {
				return this.BT.aez;
			}

			set
			{
				this.BT.aez = value;
			}
		}

		public DateTime SB {
			get {
				return this.BT.afa;
			}

			set
			{
				this.BT.afa = value;
			}
		}

		public bool PHB {
			get {
				return this.BT.GB;
			}
		}

		public bool QHB {
			get {
				return this.BT.HB;
			}
		}

		public int JL {
			get {
				return this.BT.afb;
			}

			set
			{
				this.BT.afb = value;
			}
		}

		public bool RHB {
			get {
				return this.BT.IB;
			}
		}

		public ZPF FolderType {
			get {
				return this.BT.afc;
			}
		}

		/// <summary>
		/// Zero for folders not built by the category constructor; HXF's refresh uses this to tell
		/// category folders apart.
		/// </summary>
		public MediaCategoryType PEB {
			get{
				return this.category;
			}
		}

		public bool FD
		{
			get
			{
				return ((this.state & QXH.FB) == QXH.FB);
			}
		}

		#endregion
	}
}
