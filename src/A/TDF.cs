/*
 * Wraps a contact-group record (PEF, held in AQ) as an entity with a name, ids, a hash and a
 * member count. Each constructor copies the object id, IF and hash from the owner's pc.WQ.GZ when
 * that is not null. HF builds a copy through the name constructor, and JH turns the record's
 * member id strings into contacts through the owner's PO list. LB registers a VFF context with the
 * owner, as contacts do.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace A
{
    #region 联系人组

    /// <summary>
    /// 联系人组
    /// </summary>
    internal class TDF : VVD<PEF>, QLH, XVD, ANH, WKH, YJK
    {
        private TCF m_pc;
        /// <summary>
        /// Held only on this wrapper, not in the record; read and set through LH.
        /// </summary>
        private int memberCount;
        private int objectId;

        internal TDF(TCF pc)
        {
            this.m_pc = pc;

            UDF wqf = pc.WQ.GZ;
            if (wqf != null)
            {
                this.objectId = wqf.ObjectId;
                this.IF = wqf.GE;
                this.JF = wqf.MH;
            }
        }

        internal TDF(TCF pc, string name)
            : this(pc)
        {
            this.AQ.name = name;
        }

        /// <summary>
        /// Does not chain to TDF(pc) because AQ must be replaced first; otherwise IF and JF would
        /// be written into the previous record.
        /// </summary>
        internal TDF(TCF pc, PEF value)
        {
            this.m_pc = pc;
            this.AQ = value;

            UDF wqf = pc.WQ.GZ;
            if (wqf != null)
            {
                this.objectId = wqf.ObjectId;
                this.IF = wqf.GE;
                this.JF = wqf.MH;
            }
        }

        #region 创建对象

        /// <summary>
        /// 深度复制
        /// </summary>
        public object HF()
        {
            // The name constructor seeds ids from pc.WQ.GZ; WC, the member count, IF and JF are
            // then overwritten from this group, while Members, KH and the objectId field are not
            // copied.
            TDF group = new TDF(this.m_pc, this.GE);
            group.WC = this.WC;
            group.LH = this.memberCount;
            group.IF = this.IF;
            group.JF = this.JF;
            return group;
        }

        #endregion
        #region IEntity 成员

        public MMK LB(DKK pc, object state)
        {
            RLK context = this.GZ(pc, state);
            this.m_pc.HZ(context);
            return context;
        }

        public RLK GZ(DKK pc, object state)
        {
            return new VFF(this, pc, state);
        }

        #endregion

        public TCF Owner
        {
            get { return this.m_pc; }
        }

        public string SourceKey
        {
            get { return ((OEF)this.AQ).Z; }
        }

        public List<string> Members
        {
            get { return this.AQ.members; }
        }

        /// <summary>
        /// 返回组所属的联系人。
        /// </summary>
        public FLH[] JH
        {
            get
            {
                List<FLH> lContact = new List<FLH>();

                // A null Members list gives an empty array.
                if (this.Members != null)
                {
                    foreach (string id in this.Members)
                    {
                        // Each member id must parse as an int, or int.Parse throws.
                        lContact.Add(this.m_pc.PO.UD(int.Parse(id)));
                    }
                }

                return lContact.ToArray();
            }
        }

        /// <summary>
        /// ObjectId
        /// </summary>
        public int WC
        {
            get { return ((OEF)this.AQ).I; }
            set { ((OEF)this.AQ).I = value; }
        }

        /// <summary>
        /// Name
        /// </summary>
        public string GE
        {
            get { return this.AQ.name; }
            set { this.AQ.name = value; }
        }

        public string KH
        {
            get { return this.AQ.I; }
            set { this.AQ.I = value; }
        }

        public string IF
        {
            get { return this.AQ.Z; }
            set { this.AQ.Z = value; }
        }

        public string JF
        {
            get { return this.AQ.AB; }
            set { this.AQ.AB = value; }
        }

        public int LH
        {
            get { return this.memberCount; }
            set { this.memberCount = value; }
        }

        /// <summary>
        /// Separate from WC, which is kept in the record.
        /// </summary>
        public int ObjectId
        {
            get { return this.objectId; }
            set { this.objectId = value; }
        }
    }

    #endregion
}
