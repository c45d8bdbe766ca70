/*
 * Holds an object id, a name, a hash, a state and an extra record string, plus a flag telling
 * whether these were specified. The four-argument constructor sets that flag (OH) to true, while
 * the parameterless one leaves it false. HF makes a shallow MemberwiseClone, so the SLH state
 * object is shared with the copy.
 */
namespace A
{
    #region 公共属性
    internal class UDF : RLH
    {
        protected string I;
        protected string Z;
        protected int db;
        private int m_objectId; // ObjectId
        private SLH m_state;
        private bool m_specified; // 未指定为 false
        private string m_extraRecord;
        public UDF() { }

        public UDF(int ObjectId, string Name, string Hashcode, SLH State)
        {
            m_objectId = ObjectId;
            I = Name;
            Z = Hashcode;
            m_state = State;
            m_specified = true;
        }

        public virtual object HF()
        {
            UDF result = (UDF)this.MemberwiseClone();
            return result;
        }

        public int ObjectId
        {
            get { return m_objectId; }
            set { m_objectId = value; }
        }

        public string GE
        {
            get { return I; }
            set { I = value; }
        }

        public string MH
        {
            get { return Z; }
            set { Z = value; }
        }

        public SLH NH
        {
            get { return m_state; }
            set { m_state = value; }
        }

        /// <summary>
        /// Read-only here; db is protected, so only this class or a subclass can set it.
        /// </summary>
        public int HZ
        {
            get { return db; }
        }

        /// <summary>
        /// 未指定该字段设为 false。
        /// </summary>
        public bool OH
        {
            get { return m_specified; }
            set { m_specified = value; }
        }

        public string ExtraRecord
        {
            get { return m_extraRecord; }
            set { m_extraRecord = value; }
        }
    }
    #endregion
}
