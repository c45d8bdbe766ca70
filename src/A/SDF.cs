/*
 * Wraps a contact record (AFF, held in AQ) as an entity whose properties read and write that
 * record's fields. It also owns one list per multi-valued part of the contact. The nested XCF
 * family wraps single sub-records, and the HDF family groups them into lists that create items,
 * find them by type string and renumber them. Both constructors first copy the object id, IF and
 * hash from the owner's pc.WQ.GZ. The second constructor then turns nickname, notes, organization
 * and birthday of a given record into list items. LB builds a VFF context over this contact and
 * registers it with the owner.
 */
using System;
using System.Collections.Generic;

namespace A
{
    #region 联系人

    /// <summary>
    /// 联系人
    /// </summary>
    internal partial class SDF : VVD<AFF>, FLH, XVD, ANH, WKH, YJK
    {
        /// <summary>
        /// Owner given to the constructors; LB registers contexts with it, and CDF.GE reaches the
        /// owner's group list through it.
        /// </summary>
        private TCF m_pc;
        private IDF m_groups;
        private LDF m_phones;
        private LDF m_emails;
        private MDF m_ims;
        private LDF m_relations;
        private NDF m_addresses;
        private QDF m_organizations;
        private RDF m_dates;
        private LDF m_urls;
        private ODF m_nicknames;
        private ODF m_notes;
        /// <summary>
        /// Kept apart from WC, which lives in the record; HZ exposes this field and the
        /// constructors seed it from pc.WQ.GZ.
        /// </summary>
        private int m_objectId;
        private string m_hashCode;
        private LDF m_extraFields;
        private MDF m_extraServices;

        /// <summary>
        /// Builds an empty contact: ids and hash from the owner when available, then one new empty
        /// list for each part.
        /// </summary>
        internal SDF(TCF pc)
        {
            m_pc = pc;

            UDF wqf = pc.WQ.GZ;
            // When pc.WQ.GZ is null the object id stays 0, and IF and the hash are left as they
            // are.
            if (wqf != null)
            {
                this.m_objectId = wqf.ObjectId;
                this.IF = wqf.GE;
                this.m_hashCode = wqf.MH;
            }

            // Only the group list receives this contact as parent, so IDF.Add can stamp it on each
            // CDF for later name lookups.
            m_groups = new IDF(this);
            m_phones = new LDF();
            m_emails = new LDF();
            m_ims = new MDF();
            m_relations = new LDF();
            m_addresses = new NDF();
            m_organizations = new QDF();
            m_urls = new LDF();
            m_nicknames = new ODF();
            m_notes = new ODF();
            m_dates = new RDF();
            m_extraFields = new LDF();
            m_extraServices = new MDF();

            GZ();
        }

        /// <summary>
        /// Builds a contact around an existing record and turns its single-valued nickname, notes,
        /// organization and birthday into list items, each added with ListAdd and then given YQ.
        /// </summary>
        internal SDF(TCF pc, AFF contact)
            : this(pc)
        {
            this.AQ = contact;

            // Repeated after the chained constructor because AQ has just been replaced by contact;
            // the IF written there went to the previous record, and this copy puts the owner's
            // value onto contact, overwriting contact's own field.
            UDF wqf = pc.WQ.GZ;
            if (wqf != null)
            {
                this.m_objectId = wqf.ObjectId;
                this.IF = wqf.GE;
                this.m_hashCode = wqf.MH;
            }

            // A null or empty nickname adds nothing; the same rule holds for notes below.
            if (!string.IsNullOrEmpty(contact.nickname))
            {
                BDF pn = new BDF(contact.nickname);
                this.m_nicknames.ListAdd(pn);
                pn.YQ();
            }

            if (!string.IsNullOrEmpty(contact.notes))
            {
                BDF pn = new BDF(contact.notes);
                this.m_notes.ListAdd(pn);
                pn.YQ();
            }

            // Any one of the three being non-empty is enough, e.g. a job title alone yields one
            // organization whose department and company stay null or empty.
            if (!string.IsNullOrEmpty(contact.jobtitle)
                || !string.IsNullOrEmpty(contact.department)
                || !string.IsNullOrEmpty(contact.companyname))
            {
                FDF po = new FDF(2.ToString(),
                    contact.department, contact.companyname, contact.jobtitle);
                this.m_organizations.ListAdd(po);
                po.YQ();
            }

            // The birthday is added only when HQF.I returns true for it and DateTime.MinValue; its
            // type is the string "11".
            if (HQF.I(contact.birthday, DateTime.MinValue))
            {
                GDF pd = new GDF(11.ToString(), contact.birthday);
                this.m_dates.ListAdd(pd);
                pd.YQ();
            }
        }

        #region 创建ObjectId

        /// <summary>
        /// Handles change notifications: for Add, Update and Replace it calls XT, but only while BU
        /// is still YVD.Unchanged; any other change kind does nothing.
        /// </summary>
        private void GZ(object sender, DWD e)
        {
            switch (e.I)
            {
                case ZVD.Add:
                case ZVD.Update:
                case ZVD.Replace:
                    {
                        if (this.BU == YVD.Unchanged) // 创建对象标识
                            this.XT();
                        break;
                    }
            }
        }

        #endregion
        #region IEntity 成员

        /// <summary>
        /// Creates the context through GZ, registers it with the owner via HZ and returns that same
        /// object.
        /// </summary>
        public MMK LB(DKK pc, object state)
        {
            RLK context = this.GZ(pc, state);
            this.m_pc.HZ(context);
            return context;
        }

        internal RLK GZ(DKK pc, object state)
        {
            return new VFF(this, pc, state);
        }

        #endregion

        internal TCF Owner
        {
            get { return this.m_pc; }
        }

        public int WC
        {
            get { return ((OEF)this.AQ).I; }
            set { ((OEF)this.AQ).I = value; }
        }

        public string IF
        {
            get { return this.AQ.AB; }
            set { this.AQ.AB = value; }
        }

        public int ExternalId
        {
            get { return this.AQ.ex; }
            set { this.AQ.ex = value; }
        }

        public string KF
        {
            get { return this.AQ.firstname; }
            set { this.AQ.firstname = value; }
        }

        public string LF
        {
            get { return this.AQ.middlename; }
            set { this.AQ.middlename = value; }
        }

        public string MF
        {
            get { return this.AQ.lastname; }
            set { this.AQ.lastname = value; }
        }

        public string NF
        {
            get { return this.AQ.EB; }
            set { this.AQ.EB = value; }
        }

        public string OF
        {
            get { return this.AQ.Z; }
            set { this.AQ.Z = value; }
        }

        public string PF
        {
            get { return this.AQ.BB; }
            set { this.AQ.BB = value; }
        }

        public byte[] QF
        {
            get { return this.AQ.image; }
            set { this.AQ.image = value; }
        }

        public string RF
        {
            get { return this.AQ.CB; }
            set { this.AQ.CB = value; }
        }

        public DateTime SF
        {
            get { return this.AQ.ey; }
            set { this.AQ.ey = value; }
        }

        public DateTime BD
        {
            get { return this.AQ.ez; }
            set { this.AQ.ez = value; }
        }

        public string TF
        {
            get { return this.AQ.prefix; }
            set { this.AQ.prefix = value; }
        }

        public string UF
        {
            get { return this.AQ.suffix; }
            set { this.AQ.suffix = value; }
        }

        public string VF
        {
            get { return this.AQ.firstnameyomi; }
            set
            {
                // A null or empty argument is replaced by CQF.I instead of being stored as given.
                if (string.IsNullOrEmpty(value))
                    this.AQ.firstnameyomi = CQF.I;
                else
                    this.AQ.firstnameyomi = value;
            }
        }

        public string WF
        {
            get { return this.AQ.lastnameyomi; }
            set
            {
                // Same replacement as VF.
                if (string.IsNullOrEmpty(value))
                    this.AQ.lastnameyomi = CQF.I;
                else
                    this.AQ.lastnameyomi = value;
            }
        }

        public string XF
        {
            get { return this.AQ.middlenameyomi; }
            set
            {
                // Same replacement as VF.
                if (string.IsNullOrEmpty(value))
                    this.AQ.middlenameyomi = CQF.I;
                else
                    this.AQ.middlenameyomi = value;
            }
        }

        public bool YF
        {
            get { return this.AQ.fa; }
            set { this.AQ.fa = value; }
        }

        public IDF ZF
        {
            get { return m_groups; }
        }

        /// <summary>
        /// Each explicit interface property returns the same list instance as its public
        /// counterpart, only typed as the interface.
        /// </summary>
        HLH FLH.ZF
        {
            get { return m_groups; }
        }

        public LDF AG
        {
            get { return m_phones; }
        }

        KLH FLH.AG
        {
            get { return m_phones; }
        }

        public LDF BG
        {
            get { return m_emails; }
        }

        KLH FLH.BG
        {
            get { return m_emails; }
        }

        public MDF CG
        {
            get { return m_ims; }
        }

        LLH FLH.CG
        {
            get { return m_ims; }
        }

        public NDF DG
        {
            get { return m_addresses; }
        }

        PLH FLH.DG
        {
            get { return m_addresses; }
        }

        public QDF EG
        {
            get { return m_organizations; }
        }

        NLH FLH.EG
        {
            get { return m_organizations; }
        }

        public LDF FG
        {
            get { return m_urls; }
        }

        KLH FLH.FG
        {
            get { return m_urls; }
        }

        public ODF GG
        {
            get { return m_nicknames; }
        }

        MLH FLH.GG
        {
            get { return m_nicknames; }
        }

        public ODF HG
        {
            get { return m_notes; }
        }

        MLH FLH.HG
        {
            get { return m_notes; }
        }

        public RDF IG
        {
            get { return m_dates; }
        }

        OLH FLH.IG
        {
            get { return m_dates; }
        }

        public LDF JG
        {
            get { return m_relations; }
        }

        KLH FLH.JG
        {
            get { return m_relations; }
        }

        /// <summary>
        /// 属性用于区分soi文件中的联系人。
        /// </summary>
        internal string SourceKey
        {
            // Reads OEF.Z of the record, through the same cast path that WC uses for OEF.I.
            get { return ((OEF)this.AQ).Z; }
            set { ((OEF)this.AQ).Z = value; }
        }

        public string JF
        {
            get { return this.m_hashCode; }
            set { this.m_hashCode = value; }
        }

        public int HZ
        {
            get { return this.m_objectId; }
            set { this.m_objectId = value; }
        }

        public LDF ExtraFields
        {
            // The constructors only create this list empty; nothing in them fills it.
            get { return m_extraFields; }
        }

        public MDF ExtraServices
        {
            get { return m_extraServices; }
        }

        #region 属性集合
        /// <summary>
        /// Base wrapper for one sub-record of type T kept in AQ; WC and GZ reach the OEF and REF
        /// members through casts, and Clone makes a copy of the same runtime type with a cloned
        /// record.
        /// </summary>
        internal class XCF<T> : VVD<T>, TLH, System.ICloneable, ANH, XVD where T : AFF.REF, new()
        {
            public XCF() { }

            public XCF(T value) { this.AQ = value; }

            public int WC
            {
                get { return ((OEF)this.AQ).I; }
                set { ((OEF)this.AQ).I = value; }
            }

            public string GZ
            {
                get { return ((AFF.REF)this.AQ).I; }
                set { ((AFF.REF)this.AQ).I = value; }
            }

            /// <summary>
            /// 深度复制
            /// </summary>
            public virtual void TD(XCF<T> value)
            {
                // Replaces this wrapper's record with a clone of the source's record; fields
                // declared in subclasses, such as CDF.m_parent or GDF's flag, are not copied.
                this.AQ = (T)value.AQ.Clone();
            }

            #region ICloneable 成员

            public virtual object Clone()
            {
                // CreateInstance on the runtime type keeps the subclass, e.g. cloning an ADF
                // yields an ADF; it needs a public parameterless constructor, which each subclass
                // here declares.
                XCF<T> o = (XCF<T>)Activator.CreateInstance(this.GetType());
                o.TD(this);
                return o;
            }

            #endregion
        }
        #endregion
        #region 属性集合
        /// <summary>
        /// Adds a type string (GE) and a custom label (SH), both held in the UEF part of the
        /// record.
        /// </summary>
        internal class YCF<T> : XCF<T>, ULH where T : AFF.UEF, new()
        {
            public YCF()
            { }

            public YCF(T value) : base(value) { }

            public string GE
            {
                get { return ((AFF.UEF)this.AQ).I; }
                set { ((AFF.UEF)this.AQ).I = value; }
            }

            /// <summary>
            /// 自定类型
            /// </summary>
            public string SH
            {
                get { return ((AFF.UEF)this.AQ).label; }
                set { ((AFF.UEF)this.AQ).label = value; }
            }
        }
        #endregion
        #region 值对
        /// <summary>
        /// Adds a text value (SG) and an integer (TG); TG reads VEF.I, an int, while GE reads
        /// UEF.I, a string, so each goes through its own cast.
        /// </summary>
        internal class ZCF<T> : YCF<T>, XLH where T : AFF.VEF, new()
        {
            public ZCF() { }

            public ZCF(T value) : base(value) { }

            public string SG
            {
                get { return ((AFF.VEF)this.AQ).value; }
                set { ((AFF.VEF)this.AQ).value = value; }
            }

            public int TG
            {
                get { return ((AFF.VEF)this.AQ).I; }
                set { ((AFF.VEF)this.AQ).I = value; }
            }
        }

        internal class ADF : ZCF<AFF.VEF>
        {
            public ADF() { }

            /// <summary>
            /// The cast is needed to write the type into UEF.I, since AQ.I on a VEF is the int
            /// field that TG reads.
            /// </summary>
            public ADF(string type, string value)
            {
                ((AFF.UEF)this.AQ).I = type;
                this.AQ.value = value;
            }

            public ADF(AFF.VEF value) : base(value) { }
        }
        #endregion
        #region 单值
        /// <summary>
        /// Holds one text value; ODF lists of these serve the contact's nicknames and notes.
        /// </summary>
        internal class BDF : XCF<AFF.TEF>, ZLH
        {
            public BDF() { }
            public BDF(AFF.TEF value) : base(value) { }
            public BDF(string text) { this.AQ.value = text; }

            public string SG
            {
                get { return this.AQ.value; }
                set { this.AQ.value = value; }
            }
        }

        /// <summary>
        /// Links the contact to a group by id (RG); the group's name is looked up on demand, not
        /// stored.
        /// </summary>
        internal class CDF : XCF<AFF.SEF>, WLH
        {
            /// <summary>
            /// Set by IDF.Add and by the parent constructor; GE cannot resolve a name without it.
            /// </summary>
            internal SDF m_parent;
            public CDF() { }
            public CDF(AFF.SEF value) : base(value) { }
            public CDF(SDF parent) { this.m_parent = parent; }

            public int RG
            {
                get
                {
                    return this.AQ.I;
                }
                set
                {
                    this.AQ.I = value;
                }
            }

            public string GE
            {
                get
                {
                    // Finds the group in the owner's ZF list by the stored id and returns an empty
                    // string when there is none; the object cast makes the null check a plain
                    // reference comparison, whatever == operator QLH may have.
                    QLH grp = this.m_parent.m_pc.ZF.UD(RG);
                    if ((object)grp != null) return grp.GE;
                    return string.Empty;
                }
            }
        }
        #endregion
        #region 属性值
        /// <summary>
        /// Holds a user (SG), a service (UG) and an integer (TG) on top of the type and label.
        /// </summary>
        internal class DDF : YCF<AFF.WEF>, YLH
        {
            public DDF() { }
            public DDF(AFF.WEF value) : base(value) { }

            public DDF(string type, string user)
            {
                ((AFF.UEF)this.AQ).I = type;
                this.AQ.user = user;
            }

            public string UG
            {
                get { return this.AQ.service; }
                set { this.AQ.service = value; }
            }

            public string SG
            {
                get { return this.AQ.user; }
                set { this.AQ.user = value; }
            }

            public int TG
            {
                get { return this.AQ.I; }
                set { this.AQ.I = value; }
            }

            /// <summary>
            /// Derives the type string GE from service, label or type, in that priority; with an
            /// empty type argument it leaves GE unchanged.
            /// </summary>
            internal void GZ(string type, string label, string service)
            {
                if (!string.IsNullOrEmpty(type))
                {
                    try
                    {
                        BFF imType = BFF.Z;

                        if (!string.IsNullOrEmpty(service))
                        {
                            // A non-empty service decides the type alone; label and type are not
                            // consulted.
                            imType = CFF.I(service);
                        }
                        else if (!string.IsNullOrEmpty(label))
                        {
                            // Reached only with no service; the label then decides the type.
                            imType = CFF.BB(label);

                            if (imType != BFF.I)
                            {
                                service = CFF.Z(imType);
                            }
                        }
                        else
                        {
                            // Only when service and label are both empty is the type argument
                            // itself parsed.
                            imType = CFF.BB(type);
                        }

                        // A non-zero result is stored as its decimal string, e.g. an enum value of
                        // 3 gives "3"; zero with no label gives "0"; zero with a label keeps the
                        // label text as the type.
                        if ((int)imType != 0)
                        {
                            this.GE = ((int)imType).ToString();
                        }
                        else if (string.IsNullOrEmpty(label))
                        {
                            this.GE = ((int)imType).ToString();
                        }
                        else
                        {
                            this.GE = label;
                        }
                    }
                    catch
                    {
                        // If any lookup throws, the label, possibly null or empty, becomes the
                        // type.
                        this.GE = label;
                    }
                }
            }
        }

        /// <summary>
        /// Holds an address as country, state, city, street, a full address line and postcode, plus
        /// two further strings BH and CH.
        /// </summary>
        internal class EDF : YCF<AFF.YEF>, AMH
        {
            public EDF() { }
            public EDF(AFF.YEF value) : base(value) { }
            public EDF(string type) { ((AFF.UEF)this.AQ).I = type; }

            public string WG
            {
                get { return this.AQ.country; }
                set { this.AQ.country = value; }
            }

            public string XG
            {
                get { return this.AQ.state; }
                set { this.AQ.state = value; }
            }

            public string YG
            {
                get { return this.AQ.city; }
                set { this.AQ.city = value; }
            }

            public string ZG
            {
                get { return this.AQ.street; }
                set { this.AQ.street = value; }
            }

            public string VG
            {
                get { return this.AQ.address; }
                set { this.AQ.address = value; }
            }

            public string AH
            {
                get { return this.AQ.postcode; }
                set { this.AQ.postcode = value; }
            }

            public string BH
            {
                get { return this.AQ.I; }
                set { this.AQ.I = value; }
            }

            public string CH
            {
                get { return this.AQ.Z; }
                set { this.AQ.Z = value; }
            }
        }

        /// <summary>
        /// EH reads I, DH reads Z and GC reads BB of the record; the remaining getters read AB, CB,
        /// DB and EB.
        /// </summary>
        internal class FDF : YCF<AFF.ZEF>, BMH
        {
            public FDF() { }
            public FDF(AFF.ZEF value) : base(value) { }

            public FDF(string type, string department, string title)
            {
                ((AFF.UEF)this.AQ).I = type;
                this.AQ.I = department;
                this.AQ.BB = title;
            }

            public FDF(string type, string department, string company, string title)
            {
                ((AFF.UEF)this.AQ).I = type;
                this.AQ.Z = department;
                this.AQ.I = company;
                this.AQ.BB = title;
            }

            public string EH
            {
                get { return this.AQ.I; }
                set { this.AQ.I = value; }
            }

            public string DH
            {
                get { return this.AQ.Z; }
                set { this.AQ.Z = value; }
            }

            public string FH
            {
                get { return this.AQ.AB; }
                set { this.AQ.AB = value; }
            }

            public string GC
            {
                get { return this.AQ.BB; }
                set { this.AQ.BB = value; }
            }

            public string GH
            {
                get { return this.AQ.CB; }
                set { this.AQ.CB = value; }
            }

            public string HH
            {
                get { return this.AQ.DB; }
                set { this.AQ.DB = value; }
            }

            public string IH
            {
                get { return this.AQ.EB; }
                set { this.AQ.EB = value; }
            }
        }

        /// <summary>
        /// The GZ flag lives only on this wrapper, not in the record, so Clone and anything that
        /// reads AQ do not carry it.
        /// </summary>
        internal class GDF : YCF<AFF.XEF>, VLH
        {
            private bool bThisYear;

            public GDF() { }

            public GDF(AFF.XEF value)
            {
                this.AQ = value;
            }

            public GDF(string type, System.DateTime value)
            {
                // XEF exposes its type string directly as I, so no cast is needed here.
                this.AQ.I = type;
                this.AQ.value = value;
            }

            public System.DateTime SG
            {
                get { return this.AQ.value; }
                set { this.AQ.value = value; }
            }

            public bool GZ
            {
                get { return bThisYear; }
                set { bThisYear = value; }
            }
        }
        #endregion
        #region 集合
        /// <summary>
        /// 项目集合
        /// </summary>
        internal class HDF<TItem, TInterface> : ZALRELIN.Device.DataItemList<TItem, TInterface>, GLH<TInterface>
            where TItem : class, XVD, TInterface, new()
            where TInterface : class, TLH
        {
            /// <summary>
            /// Contact that owns the list; only the parent constructor sets it, and IDF is the only
            /// list built that way.
            /// </summary>
            protected SDF m_parent;

            public HDF()
            {
            }
            public HDF(SDF parent)
                : this()
            {
                m_parent = parent;
            }

            /// <summary>
            /// 开放新建值
            /// </summary>
            /// <returns></returns>
            public virtual TItem JB()
            {
                // Creates an empty item and adds it through the virtual Add, so an override such
                // as IDF.Add still runs; the item is returned for the caller to fill.
                TItem item = new TItem();
                this.Add(item);
                return item;
            }

            /// <summary>
            /// The explicit GLH members forward to this class's JB, the inherited UD and
            /// RejectChanges, so callers holding only GLH get the same behaviour.
            /// </summary>
            TInterface GLH<TInterface>.JB()
            {
                return JB();
            }

            TInterface GLH<TInterface>.UD(int objectId)
            {
                return UD(objectId);
            }

            void GLH<TInterface>.RejectChanges()
            {
                base.RejectChanges();
            }
        }

        /// <summary>
        /// 属性集合
        /// </summary>
        internal class IDF : HDF<CDF, WLH>, HLH
        {
            public IDF(SDF parent) : base(parent) { }

            public override void Add(CDF item)
            {
                // Stamping the parent here covers items added by JB(), JB(int) and direct Add
                // alike.
                item.m_parent = this.m_parent;
                base.Add(item);
            }

            /// <summary>
            /// 添加组关系
            /// </summary>
            /// <param name="groupid"></param>
            /// <returns></returns>
            public WLH JB(int groupid)
            {
                // Duplicates are not checked, so the same group id can be added twice.
                CDF pergroup = new CDF(this.m_parent);
                pergroup.RG = groupid;
                this.Add(pergroup);
                return pergroup;
            }

            public bool Contains(int groupid)
            {
                // Linear scan over all items; an empty list returns false.
                foreach (CDF item in this)
                {
                    if (item.RG == groupid)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// 值对属性集合
        /// </summary>
        internal class JDF<TItem, TInterface> : HDF<TItem, TInterface>, ILH<TInterface> where TItem : class, TInterface, new() where TInterface : class, ULH
        {
            /// <summary>
            /// Returns the first item whose GE equals type under ordinal, case-sensitive
            /// comparison, or null when none match or the list is empty; a null type matches only
            /// an item whose GE is null.
            /// </summary>
            public TInterface GZ(string type)
            {
                // Explicit enumerator loop; the finally block disposes the enumerator even when a
                // match returns early.
                IEnumerator<TInterface> enumerator = ((IEnumerable<TInterface>)this).GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        TItem current = (TItem)enumerator.Current;
                        string i = current.GE;
                        if (string.CompareOrdinal(i, type) == 0)
                            return current;
                    }
                }
                finally
                {
                    enumerator.Dispose();
                }

                return null;
            }
            /// <summary>
            /// 开放新建值
            /// </summary>
            /// <returns></returns>
            public TInterface JB(string type)
            {
                // The base JB has already added the item, so the type is set once it is in the
                // list.
                TItem vaue = base.JB();
                TInterface iz = vaue;
                iz.GE = type;
                return iz;
            }
            /// <summary>
            /// 开放新建值
            /// </summary>
            /// <returns></returns>
            public TInterface JB(int type)
            {
                // The int becomes its decimal string, so JB(2) and JB("2") both create items that
                // GZ("2") finds.
                return JB(type.ToString());
            }

            TInterface ILH<TInterface>.JB(string type)
            {
                return JB(type);
            }

            TInterface ILH<TInterface>.JB(int type)
            {
                return JB(type);
            }
        }

        /// <summary>
        /// 追加复合模式属性集合
        /// </summary>
        internal class KDF<TItem, TInterface> : JDF<TItem, TInterface>
            where TItem : class, TInterface, new()
            where TInterface : class, XLH
        {
            /// <summary>
            /// Creates and adds a typed item, then sets its text, e.g. JB(1, "x") gives GE "1" and
            /// SG "x".
            /// </summary>
            public TInterface JB(string type, string text)
            {
                TInterface value = JB(type);
                value.SG = text;
                return value;
            }

            public TInterface JB(int type, string text)
            {
                return JB(type.ToString(), text);
            }
        }

        /// <summary>
        /// 追加 Key+Value(-Type) 象属性集合
        /// </summary>
        internal class LDF : KDF<ADF, XLH>, KLH, JLH<XLH>
        {
            #region JLH<XLH> 成员

            /// <summary>
            /// The explicit JLH members forward to the inherited KDF methods.
            /// </summary>
            XLH JLH<XLH>.JB(string type, string text)
            {
                return JB(type, text);
            }

            XLH JLH<XLH>.JB(int type, string text)
            {
                return JB(type, text);
            }

            #endregion
        }

        /// <summary>
        /// 追加 Key+Value(-Type) 象属性集合
        /// </summary>
        internal class MDF : KDF<DDF, YLH>, LLH, JLH<YLH>
        {
            /// <summary>
            /// Gives the item found by UD under objectId the new id; an unknown id changes nothing.
            /// </summary>
            public void OG(int objectId, int newObjectId)
            {
                DDF vdf = UD(objectId);
                if ((object)vdf != null)
                {
                    vdf.WC = newObjectId;
                }
            }

            #region JLH<YLH> 成员

            YLH JLH<YLH>.JB(string type, string text)
            {
                return JB(type, text);
            }

            YLH JLH<YLH>.JB(int type, string text)
            {
                return JB(type, text);
            }

            #endregion
        }

        /// <summary>
        /// 追加 Street + state + city + Country...(-Type) 象属性集合
        /// </summary>
        internal class NDF : JDF<EDF, AMH>, PLH
        {
            /// <summary>
            /// Same renumbering as MDF.OG.
            /// </summary>
            public void OG(int objectId, int newObjectId)
            {
                EDF edf = UD(objectId);
                if ((object)edf != null)
                {
                    edf.WC = newObjectId;
                }
            }
        }

        /// <summary>
        /// 值对象属性集合
        /// </summary>
        internal class ODF : HDF<BDF, ZLH>, MLH
        {
            public ZLH JB(string text)
            {
                // Built with the text constructor and added directly; this list has no type
                // lookup.
                BDF bdf = new BDF(text);
                this.Add(bdf);
                return bdf;
            }

            /// <summary>
            /// Same renumbering as MDF.OG.
            /// </summary>
            public void OG(int objectId, int newObjectId)
            {
                BDF xdf = UD(objectId);
                if ((object)xdf != null)
                {
                    xdf.WC = newObjectId;
                }
            }
        }

        internal class QDF : JDF<FDF, BMH>, NLH
        {
            public BMH JB(string type, string department, string title)
            {
                FDF fdf = new FDF(type, department, title);
                this.Add(fdf);
                return fdf;
            }

            public BMH JB(int type, string department, string title)
            {
                return JB(type.ToString(), department, title);
            }
            /// <summary>
            /// Same renumbering as MDF.OG.
            /// </summary>
            public void OG(int objectId, int newObjectId)
            {
                FDF fdf = UD(objectId);
                if ((object)fdf != null)
                {
                    fdf.WC = newObjectId;
                }
            }
        }

        internal class RDF : JDF<GDF, VLH>, OLH
        {
            public VLH JB(string type, System.DateTime value)
            {
                // Adds the new item through base.Add with its interface type rather than through
                // JB.
                VLH idf = new GDF(type, value);
                base.Add(idf);
                return idf;
            }

            public VLH JB(int type, System.DateTime value)
            {
                return JB(type.ToString(), value);
            }
            /// <summary>
            /// Same renumbering as MDF.OG.
            /// </summary>
            public void OG(int objectId, int newObjectId)
            {
                GDF idf = UD(objectId);
                if ((object)idf != null)
                {
                    idf.WC = newObjectId;
                }
            }
        }
        #endregion
    }

    #endregion
}
