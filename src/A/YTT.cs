/*
 * Wraps a contact record (WOV), a group record (HVV) and master-device details for a device data
 * layer. YBV reads and writes the contact's scalar fields straight through its record in QT and
 * keeps its repeated fields in nested list objects, which hold nested item wrappers that each wrap
 * a sub-record. Both YBV and EBV copy site id, name and record id from the device's master entry
 * (device.CT.JU) when one is present. Either one can queue a sync: LL gets an FOV task from
 * GetDeviceSyncTask and hands it to the device's AU before returning it.
 */
using System;
using System.Collections.Generic;

using A;

namespace A
{
	#region ContactItem

	internal partial class YBV : XKQ<WOV>, RRP, IKQ, XJP, QRP, WRN
	{
		#region fields

		/// <summary>
		/// Device that supplies the master entry and group lookups, and that receives the sync
		/// tasks queued by LL.
		/// </summary>
		private KQV _device;
		/// <summary>
		/// Only list built with this contact as owner, because its VBV entries need Owner to
		/// resolve their IB through the device.
		/// </summary>
		private IBV _phonelist;
		private JBV _emaillist;
		private JBV _addresslist;
		private ABV _grouplist;
		private JBV _weblist;
		private TBV _iduserlist;
		private ZBV _messagelist;
		private GBV _datelist;
		private JBV _childlist;
		private HBV _nicknamelist;
		private HBV _commentlist;
		/// <summary>
		/// _siteId and _recordId are seeded from the master entry and exposed unchanged through AU
		/// and JV.
		/// </summary>
		private int _siteId;
		private string _recordId;
		private JBV _categorylist;
		private ABV _ringlist;

		#endregion

		#region constructor and destructor

		/// <summary>
		/// When device.CT.JU is null, _siteId stays 0, _recordId stays null and MV is not written.
		/// Setting MV writes into QT.DL, not into a field of this class.
		/// </summary>
		internal YBV(KQV device)
		{
			_device = device;

			KBV master = device.CT.JU;
			if (master != null)
			{
				_siteId = master.ID;
				this.MV = master.IB;
				_recordId = master.GP;
			}

			_phonelist = new IBV(this);
			_emaillist = new JBV();
			_addresslist = new JBV();
			_grouplist = new ABV();
			_weblist = new JBV();
			_iduserlist = new TBV();
			_messagelist = new ZBV();
			_childlist = new JBV();
			_nicknamelist = new HBV();
			_commentlist = new HBV();
			_datelist = new GBV();
			_categorylist = new JBV();
			_ringlist = new ABV();

			// JU() runs only after every list field has been assigned.
			JU();
		}

		/// <summary>
		/// Chains to the device constructor, then swaps in item as the record. The master copy is
		/// repeated because the chained constructor wrote MV into the record QT held before item
		/// replaced it. The item's flat fields are then turned into list entries, and DH() is
		/// called on each entry after it is added.
		/// </summary>
		internal YBV(KQV device, WOV item)
			: this(device)
		{
			this.QT = item;
			KBV master = device.CT.JU;

			if (master != null)
			{
				_siteId = master.ID;
				this.MV = master.IB;
				_recordId = master.GP;
			}

			if (!string.IsNullOrEmpty(item.nickname))
			{
				BBV entry = new BBV(item.nickname);
				_nicknamelist.ListAdd(entry);
				entry.DH();
			}

			if (!string.IsNullOrEmpty(item.notes))
			{
				BBV entry = new BBV(item.notes);
				_commentlist.ListAdd(entry);
				entry.DH();
			}

			// A single organisation entry of kind "2" is made when any one of the three fields is
			// non-empty. For example, only companyname set gives one SBV with empty department and
			// title.
			if (!string.IsNullOrEmpty(item.jobtitle) || !string.IsNullOrEmpty(item.department) || !string.IsNullOrEmpty(item.companyname))
			{
				SBV entry = new SBV(2.ToString(), item.department, item.companyname, item.jobtitle);
				_messagelist.ListAdd(entry);
				entry.DH();
			}

			// A kind "11" date entry is added only when XHV.I returns true for the birthday and
			// DateTime.MinValue.
			if (XHV.I(item.birthday, DateTime.MinValue))
			{
				XBV entry = new XBV(11.ToString(), item.birthday);
				_datelist.ListAdd(entry);
				entry.DH();
			}
		}

		#endregion

		#region methods

		/// <summary>
		/// Clear, insert and delete reasons move the item out of the Unchanged state through
		/// base.CG(). Other reasons are ignored, and an item that is already changed is left as it
		/// is.
		/// </summary>
		private void OnItemDirtied(object sender, HKQ e)
		{
			MKQ reason = e.I;
			switch (reason)
			{
				case MKQ.ClearReason:
				case MKQ.InsertReason:
				case MKQ.DeleteReason:
					{
						if (base.WY == RKQ.Unchanged)
						{
							base.CG();
						}
					}
					break;
			}
		}

		/// <summary>
		/// Callback and state pass through to the FOV task. The task is returned after queueing, so
		/// the caller can track it.
		/// </summary>
		public XJN LL(ZALRELIN.Device.SyncItemCompletedHandler callback, object state)
		{
			YMN task = GetDeviceSyncTask(callback, state);
			_device.AU(task);
			return task;
		}

		internal YMN GetDeviceSyncTask(ZALRELIN.Device.SyncItemCompletedHandler callback, object state)
		{
			return new FOV(this, callback, state);
		}

		#endregion

		#region properties

		internal KQV Device
		{
			get { return _device; }
		}

		#endregion

		#region IVCard Members

		/// <summary>
		/// Casts the record to TVV, so a record of any other type throws InvalidCastException.
		/// </summary>
		public int NL
		{
			get { return ((TVV)QT).I; }
			set { ((TVV)QT).I = value; }
		}

		public string MV
		{
			get { return QT.DL; }
			set { QT.DL = value; }
		}

		public int VersionID
		{
			get { return QT.fq; }
			set { QT.fq = value; }
		}

		public string AV
		{
			get { return QT.firstname; }
			set { QT.firstname = value; }
		}

		public string TV
		{
			get { return QT.middlename; }
			set { QT.middlename = value; }
		}

		public string HV
		{
			get { return QT.lastname; }
			set { QT.lastname = value; }
		}

		public string ZV
		{
			get { return QT.BL; }
			set { QT.BL = value; }
		}

		public string GV
		{
			get { return QT.Z; }
			set { QT.Z = value; }
		}

		public string YV
		{
			get { return QT.LL; }
			set { QT.LL = value; }
		}

		public byte[] EV
		{
			get { return QT.image; }
			set { QT.image = value; }
		}

		public string KV
		{
			get { return QT.WL; }
			set { QT.WL = value; }
		}

		public DateTime FV
		{
			get { return QT.fr; }
			set { QT.fr = value; }
		}

		public DateTime BW
		{
			get { return QT.fs; }
			set { QT.fs = value; }
		}

		public string CV
		{
			get { return QT.prefix; }
			set { QT.prefix = value; }
		}

		public string UV
		{
			get { return QT.suffix; }
			set { QT.suffix = value; }
		}

		/// <summary>
		/// Null or empty input is stored as BHV.I instead. LO and WO below apply the same rule to
		/// the last and middle yomi names.
		/// </summary>
		public string DO
		{
			get { return QT.firstnameyomi; }
			set
			{
				if (string.IsNullOrEmpty(value))
				    QT.firstnameyomi = BHV.I;
				else
					QT.firstnameyomi = value;
			}
		}

		public string LO
		{
			get { return QT.lastnameyomi; }
			set
			{
                if (string.IsNullOrEmpty(value))
                    QT.lastnameyomi = BHV.I;
                else
                    QT.lastnameyomi = value;
			}
		}

		public string WO
		{
			get { return QT.middlenameyomi; }
			set
			{
				if (string.IsNullOrEmpty(value))
                    QT.middlenameyomi = BHV.I;
				else
                    QT.middlenameyomi = value;
			}
		}

		public bool QO
		{
			get { return QT.ft; }
			set { QT.ft = value; }
		}

		public IBV BO
		{
			get { return _phonelist; }
		}

		/// <summary>
		/// Each list has a public property typed as its concrete class and an explicit RRP member
		/// typed as an interface. Both return the same instance.
		/// </summary>
		JRP RRP.BO
		{
			get { return _phonelist; }
		}

		public JBV VO
		{
			get { return _emaillist; }
		}

		HRP RRP.VO
		{
			get { return _emaillist; }
		}

		public JBV OO
		{
			get { return _addresslist; }
		}

		HRP RRP.OO
		{
			get { return _addresslist; }
		}

		public ABV PO
		{
			get { return _grouplist; }
		}

		ZRP RRP.PO
		{
			get { return _grouplist; }
		}

		public TBV SO
		{
			get { return _iduserlist; }
		}

		KRP RRP.SO
		{
			get { return _iduserlist; }
		}

		public ZBV XO
		{
			get { return _messagelist; }
		}

		YRP RRP.XO
		{
			get { return _messagelist; }
		}

		public JBV NO
		{
			get { return _childlist; }
		}

		HRP RRP.NO
		{
			get { return _childlist; }
		}

		public HBV IO
		{
			get { return _nicknamelist; }
		}

		GRP RRP.IO
		{
			get { return _nicknamelist; }
		}

		public HBV RO
		{
			get { return _commentlist; }
		}

		GRP RRP.RO
		{
			get { return _commentlist; }
		}

		public GBV MO
		{
			get { return _datelist; }
		}

		ERP RRP.MO
		{
			get { return _datelist; }
		}

		public JBV JO
		{
			get { return _weblist; }
		}

		HRP RRP.JO
		{
			get { return _weblist; }
		}

		#endregion

		#region workflow properties

		/// <summary>
		/// Reads and writes member Z through the TVV view of the same record QT.
		/// </summary>
		internal string Contact_ID
		{
			get { return ((TVV)this.QT).Z; }
			set { ((TVV)this.QT).Z = value; }
		}

		public string JV
		{
			get { return _recordId; }
			set { _recordId = value; }
		}

		public int AU
		{
			get { return _siteId; }
			set { _siteId = value; }
		}

		/// <summary>
		/// CategoryList and RingList are reachable only through the concrete type, not through the
		/// RRP members above.
		/// </summary>
		public JBV CategoryList
		{
			get { return _categorylist; }
		}

		public ABV RingList
		{
			get { return _ringlist; }
		}

		#endregion

		#region item types

		/// <summary>
		/// Base item wrapper around a GVV-derived sub-record held in QT.
		/// </summary>
		internal class DBV<TItem> : XKQ<TItem>, DMP, ICloneable, XJP, IKQ where TItem : WOV.GVV, new()
		{
			public DBV()
			{ }

			public DBV(TItem item)
			{
				QT = item;
			}

			public int NL
			{
				get { return ((TVV)QT).I; }
				set { ((TVV)QT).I = value; }
			}

			public string JU
			{
				get { return ((WOV.GVV)QT).I; }
				set { ((WOV.GVV)QT).I = value; }
			}

			/// <summary>
			/// Replaces this wrapper's record with the result of source.QT.Clone(), cast to TItem.
			/// </summary>
			public virtual void CQ(DBV<TItem> source)
			{
				this.QT = (TItem)source.QT.Clone();
			}

			/// <summary>
			/// Activator.CreateInstance(GetType()) needs a public parameterless constructor on the
			/// runtime type, which every item class shown here provides. CQ then fills in the
			/// record.
			/// </summary>
			public virtual object Clone()
			{
				DBV<TItem> copy = (DBV<TItem>)Activator.CreateInstance(GetType());
				copy.CQ(this);
				return copy;
			}
		}

		internal class LBV<TItem> : DBV<TItem>, LMP, DMP, ICloneable, XJP, IKQ where TItem : WOV.KVV, new()
		{
			public LBV()
			{ }

			public LBV(TItem item)
				: base(item)
			{ }

			public string IB
			{
				get { return ((WOV.KVV)QT).I; }
				set { ((WOV.KVV)QT).I = value; }
			}

			public string DS
			{
				get { return ((WOV.KVV)QT).label; }
				set { ((WOV.KVV)QT).label = value; }
			}
		}

		internal class WBV<TItem> : LBV<TItem>, VMP, LMP, DMP, ICloneable, XJP, IKQ where TItem : WOV.FVV, new()
		{
			public WBV()
			{ }

			public WBV(TItem item)
				: base(item)
			{ }

			public string KO
			{
				get { return ((WOV.FVV)QT).value; }
				set { ((WOV.FVV)QT).value = value; }
			}

			public int FO
			{
				get { return ((WOV.FVV)QT).I; }
				set { ((WOV.FVV)QT).I = value; }
			}
		}

		internal class QBV : WBV<WOV.FVV>
		{
			public QBV()
			{ }

			/// <summary>
			/// The cast to KVV is needed to set the string kind, because QT.I on FVV is the int
			/// member.
			/// </summary>
			public QBV(string kind, string value)
			{
				((WOV.KVV)QT).I = kind;
				QT.value = value;
			}

			public QBV(WOV.FVV item)
				: base(item)
			{ }
		}

		internal class BBV : DBV<WOV.EVV>, PMP, DMP, ICloneable, XJP, IKQ
		{
			public BBV()
			{ }

			public BBV(WOV.EVV item)
				: base(item)
			{ }

			public BBV(string value)
			{
				QT.value = value;
			}

			public string KO
			{
				get { return QT.value; }
				set { QT.value = value; }
			}
		}

		/// <summary>
		/// Group reference entry. It stores only a numeric group id in EO and resolves the name on
		/// demand.
		/// </summary>
		internal class VBV : DBV<WOV.YVV>, QMP, DMP, ICloneable, XJP, IKQ
		{
			internal YBV Owner;

			public VBV()
			{ }

			public VBV(WOV.YVV item)
				: base(item)
			{ }

			public VBV(YBV owner)
			{
				Owner = owner;
			}

			public int EO
			{
				get { return QT.I; }
				set { QT.I = value; }
			}

			/// <summary>
			/// Looks up EO in the owner's device group list on every read, and returns an empty
			/// string when no group has that id. If Owner is null, the read throws, so entries must
			/// be created through IBV or with the owner constructor.
			/// </summary>
			public string IB
			{
				get
				{
					FRP group = Owner._device.BO.UQ(EO);
					if (group != null)
						return group.IB;
					return string.Empty;
				}
			}
		}

		internal class OBV : LBV<WOV.CVV>, OMP, VMP, LMP, DMP, ICloneable, XJP, IKQ
		{
			public OBV()
			{ }

			public OBV(string kind, string user)
			{
				((WOV.KVV)QT).I = kind;
				QT.user = user;
			}

			public OBV(WOV.CVV item)
				: base(item)
			{ }

			/// <summary>
			/// Does nothing when service is null or empty. A non-empty code decides the kind first,
			/// then a non-empty label, and otherwise the service. A non-zero kind is stored as its
			/// number. A zero kind stores label, or "0" when label is empty. Any exception falls
			/// back to storing label. For example, empty code, label "x" and a kind of 0 give IB
			/// "x".
			/// </summary>
			internal void SetType(string service, string label, string code)
			{
				if (!string.IsNullOrEmpty(service))
				{
					try
					{
						QOV kind = QOV.Z;
						if (!string.IsNullOrEmpty(code))
						{
							kind = BOV.I(code);
						}
						else if (!string.IsNullOrEmpty(label))
						{
							kind = BOV.LL(label);
							if (kind != QOV.I)
								code = BOV.Z(kind);
						}
						else
						{
							kind = BOV.LL(service);
						}

						if ((int)kind != 0)
							this.IB = ((int)kind).ToString();
						else if (string.IsNullOrEmpty(label))
							this.IB = ((int)kind).ToString();
						else
							this.IB = label;
					}
					catch
					{
						this.IB = label;
					}
				}
			}

			public string CO
			{
				get { return QT.service; }
				set { QT.service = value; }
			}

			public string KO
			{
				get { return QT.user; }
				set { QT.user = value; }
			}

			public int FO
			{
				get { return QT.I; }
				set { QT.I = value; }
			}
		}

		internal class PBV : LBV<WOV.DOV>, SMP, LMP, DMP, ICloneable, XJP, IKQ
		{
			public PBV()
			{ }

			public PBV(WOV.DOV item)
				: base(item)
			{ }

			public PBV(string kind)
			{
				((WOV.KVV)QT).I = kind;
			}

			public string LP
			{
				get { return QT.country; }
				set { QT.country = value; }
			}

			public string WP
			{
				get { return QT.state; }
				set { QT.state = value; }
			}

			public string BP
			{
				get { return QT.city; }
				set { QT.city = value; }
			}

			public string VP
			{
				get { return QT.street; }
				set { QT.street = value; }
			}

			public string UO
			{
				get { return QT.address; }
				set { QT.address = value; }
			}

			public string OP
			{
				get { return QT.postcode; }
				set { QT.postcode = value; }
			}

			public string PP
			{
				get { return QT.I; }
				set { QT.I = value; }
			}

			public string SP
			{
				get { return QT.Z; }
				set { QT.Z = value; }
			}
		}

		internal class SBV : LBV<WOV.LOV>, NMP, LMP, DMP, ICloneable, XJP, IKQ
		{
			public SBV()
			{ }

			public SBV(WOV.LOV item)
				: base(item)
			{ }

			/// <summary>
			/// Company goes to LOV.I, department to Z and title to LL, which IP, NP and DW below
			/// read back.
			/// </summary>
			public SBV(string kind, string company, string title)
			{
				((WOV.KVV)QT).I = kind;
				QT.I = company;
				QT.LL = title;
			}

			public SBV(string kind, string department, string company, string title)
			{
				((WOV.KVV)QT).I = kind;
				QT.Z = department;
				QT.I = company;
				QT.LL = title;
			}

			public string IP
			{
				get { return QT.I; }
				set { QT.I = value; }
			}

			public string NP
			{
				get { return QT.Z; }
				set { QT.Z = value; }
			}

			public string RP
			{
				get { return QT.DL; }
				set { QT.DL = value; }
			}

			public string DW
			{
				get { return QT.LL; }
				set { QT.LL = value; }
			}

			public string MP
			{
				get { return QT.WL; }
				set { QT.WL = value; }
			}

			public string JP
			{
				get { return QT.QL; }
				set { QT.QL = value; }
			}

			public string AP
			{
				get { return QT.BL; }
				set { QT.BL = value; }
			}
		}

		internal class XBV : LBV<WOV.UVV>, WMP, LMP, DMP, ICloneable, XJP, IKQ
		{
			/// <summary>
			/// Held on the wrapper, not in the record.
			/// </summary>
			private bool _flag;

			public XBV()
			{ }

			public XBV(WOV.UVV item)
			{
				QT = item;
			}

			public XBV(string kind, DateTime value)
			{
				QT.I = kind;
				QT.value = value;
			}

			public DateTime KO
			{
				get { return QT.value; }
				set { QT.value = value; }
			}

			/// <summary>
			/// Hides DBV.JU with new. Through an XBV reference it reads _flag, but through a DBV
			/// reference it still reads the record's I.
			/// </summary>
			public new bool JU
			{
				get { return _flag; }
				set { _flag = value; }
			}
		}

		#endregion

		#region list types

		internal partial class NBV<TItem, TInterface> : ZALRELIN.Device.DataItemList<TItem, TInterface>, MRP<TInterface>, IList<TInterface>, ICollection<TInterface>, IEnumerable<TInterface>, System.Collections.IEnumerable
			where TItem : class, IKQ, TInterface, new()
			where TInterface : class, DMP
		{
			/// <summary>
			/// Null for lists built with the parameterless constructor. Of the lists shown, only
			/// IBV receives an owner.
			/// </summary>
			protected YBV Owner;

			public NBV()
			{ }

			public NBV(YBV owner)
				: this()
			{
				Owner = owner;
			}

			/// <summary>
			/// Creates the item through Activator and adds it with Add. Add is virtual, so IBV's
			/// override runs and sets the owner.
			/// </summary>
			public virtual TItem Z()
			{
				TItem item = Activator.CreateInstance<TItem>();
				Add(item);
				return item;
			}

			TInterface MRP<TInterface>.Z()
			{
				return Z();
			}

			TInterface MRP<TInterface>.UQ(int id)
			{
				return UQ(id);
			}

			void MRP<TInterface>.RejectChanges()
			{
				base.RejectChanges();
			}
		}

		internal class IBV : NBV<VBV, QMP>, JRP, MRP<QMP>, IList<QMP>, ICollection<QMP>, IEnumerable<QMP>, System.Collections.IEnumerable
		{
			public IBV(YBV owner)
				: base(owner)
			{ }

			/// <summary>
			/// Assigns Owner before adding, so every entry can resolve its group name, whether it
			/// comes from Z() or from outside.
			/// </summary>
			public override void Add(VBV item)
			{
				item.Owner = Owner;
				base.Add(item);
			}

			public QMP Z(int groupId)
			{
				VBV item = new VBV(Owner);
				item.EO = groupId;
				Add(item);
				return item;
			}

			/// <summary>
			/// Linear scan by group id. It returns false on an empty list and stops at the first
			/// match.
			/// </summary>
			public bool Contains(int groupid)
			{
				foreach (QMP entry in (IEnumerable<QMP>)this)
				{
					VBV item = (VBV)entry;
					if (item.EO == groupid)
						return true;
				}
				return false;
			}
		}

		internal class RBV<TItem, TInterface> : NBV<TItem, TInterface>, ARP<TInterface>, MRP<TInterface>, IList<TInterface>, ICollection<TInterface>, IEnumerable<TInterface>, System.Collections.IEnumerable
			where TItem : class, TInterface, new()
			where TInterface : class, LMP
		{
			public RBV()
			{ }

			/// <summary>
			/// Returns the first entry whose IB matches kind according to YTV.I, or null if none
			/// does. With duplicate kinds, later entries are never returned.
			/// </summary>
			public TInterface JU(string kind)
			{
				foreach (TInterface entry in (IEnumerable<TInterface>)this)
				{
					if (YTV.I(entry.IB, kind))
						return entry;
				}
				return null;
			}

			/// <summary>
			/// Goes through base.Z(), so the entry is added before its kind is set.
			/// </summary>
			public TInterface Z(string kind)
			{
				TInterface entry = base.Z();
				entry.IB = kind;
				return entry;
			}

			/// <summary>
			/// The integer kind is turned into its decimal string, so 2 becomes "2" and matches the
			/// kinds the contact constructor writes.
			/// </summary>
			public TInterface Z(int kind)
			{
				return Z(kind.ToString());
			}

			TInterface ARP<TInterface>.Z(string kind)
			{
				return Z(kind);
			}

			TInterface ARP<TInterface>.Z(int kind)
			{
				return Z(kind);
			}
		}

		internal class MBV<TItem, TInterface> : RBV<TItem, TInterface>
			where TItem : class, TInterface, new()
			where TInterface : class, VMP
		{
			public MBV()
			{ }

			/// <summary>
			/// Creates and adds the entry with its kind, then sets its value through VMP.KO.
			/// </summary>
			public TInterface Z(string kind, string value)
			{
				TInterface entry = this.Z(kind);
				entry.KO = value;
				return entry;
			}

			public TInterface Z(int kind, string value)
			{
				return this.Z(kind.ToString(), value);
			}
		}

		internal class JBV : MBV<QBV, VMP>, HRP, TRP<VMP>, ARP<VMP>, MRP<VMP>, IList<VMP>, ICollection<VMP>, IEnumerable<VMP>, System.Collections.IEnumerable
		{
			public JBV()
			{ }

			/// <summary>
			/// Explicit TRP members forward to the public overloads inherited from MBV.
			/// </summary>
			VMP TRP<VMP>.Z(string kind, string value)
			{
				return this.Z(kind, value);
			}

			VMP TRP<VMP>.Z(int kind, string value)
			{
				return this.Z(kind, value);
			}
		}

		internal class ABV : MBV<OBV, OMP>, ZRP, TRP<OMP>, ARP<OMP>, MRP<OMP>, IList<OMP>, ICollection<OMP>, IEnumerable<OMP>, System.Collections.IEnumerable
		{
			public ABV()
			{ }

			/// <summary>
			/// Sets NL on the entry that UQ finds for id. If no entry matches, nothing happens.
			/// TBV, HBV, ZBV and GBV repeat this pattern.
			/// </summary>
			public void GO(int id, int recordId)
			{
				OBV item = UQ(id);
				if (item != null)
					item.NL = recordId;
			}

			OMP TRP<OMP>.Z(string kind, string value)
			{
				return this.Z(kind, value);
			}

			OMP TRP<OMP>.Z(int kind, string value)
			{
				return this.Z(kind, value);
			}
		}

		internal class TBV : RBV<PBV, SMP>, KRP, ARP<SMP>, MRP<SMP>, IList<SMP>, ICollection<SMP>, IEnumerable<SMP>, System.Collections.IEnumerable
		{
			public TBV()
			{ }

			public void GO(int id, int recordId)
			{
				PBV item = UQ(id);
				if (item != null)
					item.NL = recordId;
			}
		}

		internal class HBV : NBV<BBV, PMP>, GRP, MRP<PMP>, IList<PMP>, ICollection<PMP>, IEnumerable<PMP>, System.Collections.IEnumerable
		{
			public HBV()
			{ }

			/// <summary>
			/// Adds a plain value entry with no kind.
			/// </summary>
			public PMP Z(string value)
			{
				BBV item = new BBV(value);
				Add(item);
				return item;
			}

			public void GO(int id, int recordId)
			{
				BBV item = UQ(id);
				if (item != null)
					item.NL = recordId;
			}
		}

		internal class ZBV : RBV<SBV, NMP>, YRP, ARP<NMP>, MRP<NMP>, IList<NMP>, ICollection<NMP>, IEnumerable<NMP>, System.Collections.IEnumerable
		{
			public ZBV()
			{ }

			public NMP Z(string kind, string company, string title)
			{
				SBV item = new SBV(kind, company, title);
				Add(item);
				return item;
			}

			public NMP Z(int kind, string company, string title)
			{
				return this.Z(kind.ToString(), company, title);
			}

			public void GO(int id, int recordId)
			{
				SBV item = UQ(id);
				if (item != null)
					item.NL = recordId;
			}
		}

		internal class GBV : RBV<XBV, WMP>, ERP, ARP<WMP>, MRP<WMP>, IList<WMP>, ICollection<WMP>, IEnumerable<WMP>, System.Collections.IEnumerable
		{
			public GBV()
			{ }

			/// <summary>
			/// Builds the XBV directly with its kind and date instead of going through RBV.Z, then
			/// adds it.
			/// </summary>
			public WMP Z(string kind, DateTime value)
			{
				WMP entry = new XBV(kind, value);
				base.Add(entry);
				return entry;
			}

			public WMP Z(int kind, DateTime value)
			{
				return this.Z(kind.ToString(), value);
			}

			public void GO(int id, int recordId)
			{
				XBV item = UQ(id);
				if (item != null)
					item.NL = recordId;
			}
		}

		#endregion
    }

	#endregion

	#region GroupItem

	/// <summary>
	/// Group wrapper around an HVV record. MV and JV map to the record's Z and DL.
	/// </summary>
	internal class EBV : XKQ<HVV>, FRP, IKQ, XJP, QRP, WRN
	{
		#region fields

		private KQV _device;
		private int _recordNumber;
		private int _siteId;

		#endregion

		#region constructor and destructor

		/// <summary>
		/// Copies site id, name and record id from the master entry when it exists. Otherwise the
		/// site id stays 0 and the record is not touched.
		/// </summary>
		internal EBV(KQV device)
		{
			_device = device;
			KBV master = device.CT.JU;

			if (master != null)
			{
				_siteId = master.ID;
                this.MV = master.IB;
				this.JV = master.GP;
			}
		}

		internal EBV(KQV device, string name)
			: this(device)
		{
			this.QT.name = name;
		}

		/// <summary>
		/// Does not chain to the device constructor, so the master copy is written into the given
		/// item after QT is set.
		/// </summary>
		internal EBV(KQV device, HVV item)
		{
			_device = device;
			this.QT = item;
			KBV master = device.CT.JU;

			if (master != null)
			{
                this._siteId = master.ID;
                this.MV = master.IB;
				this.JV = master.GP;
			}
		}

		#endregion

		#region methods

		/// <summary>
		/// Builds the copy through the name constructor, which first applies the device's master
		/// values. The initializer then overwrites NL, the record number, MV and JV with this
		/// group's values.
		/// </summary>
		public object RV()
		{
			EBV g = new EBV(_device, this.IB) { NL = this.NL, ZP = this._recordNumber, MV = this.MV, JV = this.JV };

			return g;
		}

		public XJN LL(ZALRELIN.Device.SyncItemCompletedHandler callback, object state)
		{
			YMN task = GetDeviceSyncTask(callback, state);
			_device.AU(task);
			return task;
		}

		public YMN GetDeviceSyncTask(ZALRELIN.Device.SyncItemCompletedHandler callback, object state)
		{
			return new FOV(this, callback, state);
		}

		#endregion

		#region properties

		public KQV Device
		{
			get { return _device; }
		}

		public string Group_ID
		{
			get { return ((TVV)this.QT).Z; }
		}

		public List<string> GroupmemberList
		{
			get { return this.QT.members; }
		}

		/// <summary>
		/// Parses each member string as an int and looks it up in the device's EJ list. For
		/// example, ["3","7"] gives two entries, and an id with no match gives a null element. A
		/// non-numeric member makes int.Parse throw FormatException, and a null member list gives
		/// an empty array.
		/// </summary>
		public RRP[] TP
		{
			get 
			{
				List<RRP> members = new List<RRP>();
				if (this.GroupmemberList != null)
				foreach (string cid in this.GroupmemberList)
					members.Add((RRP)_device.EJ.UQ(int.Parse(cid)));
				return members.ToArray(); 
			}
		}
		#endregion

		#region IWMGroup Members

		public int NL
		{
			get { return ((TVV)QT).I; }
			set { ((TVV)QT).I = value; }
		}

		public string IB
		{
			get { return QT.name; }
			set { QT.name = value; }
		}

		public string HP
		{
			get { return QT.I; }
			set { QT.I = value; }
		}

		public string MV
		{
			get { return QT.Z; }
			set { QT.Z = value; }
		}

		public string JV
		{
			get { return QT.DL; }
			set { QT.DL = value; }
		}

		public int ZP
		{
			get { return _recordNumber; }
			set { _recordNumber = value; }
		}

		public int SiteID
		{
			get { return _siteId; }
			set { _siteId = value; }
		}

		#endregion
    }

	#endregion

	#region MasterDevice

	/// <summary>
	/// Master device details that the contact and group constructors copy from.
	/// </summary>
	internal class KBV : CRP
	{
		#region private fields

		protected string _name;
		protected string _recordId;
		protected int _count;
		private int _id;
		private URP _comp;
		private bool _valid;
		private string _md5;

		#endregion

		#region ctor and dtor

		public KBV()
		{ }

		/// <summary>
		/// Only this constructor marks the entry valid, so one built with the parameterless
		/// constructor reports EP as false until it is set.
		/// </summary>
		public KBV(int id, string name, string recordid, URP comp)
		{
            _id = id;
            this._name = name;
            this._recordId = recordid;
            _comp = comp;
            _valid = true;
        }

		#endregion

		#region public methods

		/// <summary>
		/// Passes a shallow MemberwiseClone through NHV.I and casts the result back to KBV.
		/// </summary>
		public virtual object RV()
		{
			KBV log = (KBV)NHV.I(MemberwiseClone());
			return log;
		}

		#endregion

		#region public properties
		public int ID
		{
			get { return _id; }
			set { _id = value; }
		}

		public string IB
		{
			get { return _name; }
			set { _name = value; }
		}

		public string GP
		{
			get { return _recordId; }
			set { _recordId = value; }
		}

		public URP YP
		{
			get { return _comp; }
			set { _comp = value; }
		}

		/// <summary>
		/// Read-only, and returns _count unchanged.
		/// </summary>
		public int AU
		{
			get { return _count; }
		}

		public bool EP
		{
			get { return _valid; }
			set { _valid = value; }
		}

		public string Md5
		{
			get { return _md5; }
			set { _md5 = value; }
		}
		#endregion
    }

	#endregion
}
