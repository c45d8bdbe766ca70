/*
 * Abstract base for record data classes, holding an index fm, a record key, an entity name and the
 * matching JVV type. EntityName and WL each update both of the last two fields so they stay
 * paired. Z returns the stored key or falls back to the subclass's FormatKey, and assigning Z runs
 * ParseKey so subclasses can extract fm and other parts from the key. QL and OnDeserialization are
 * empty hooks that subclasses override to convert their fields.
 */
using System;
using System.Xml.Serialization;

namespace A
{
    /// <summary>
    /// Afc记录数据类型的抽象类
    /// </summary>
    internal abstract class TVV : NKQ, MVV, LMX, System.Runtime.Serialization.IDeserializationCallback
    {
        /// <summary>
        /// 数据库索引
        /// </summary>
        [XmlIgnore]
        protected int fm;

        /// <summary>
        /// AfcRecord的key
        /// </summary>
        [XmlIgnore]
        private string recordKey;

        /// <summary>
        /// 记录类型名称
        /// </summary>
        [XmlIgnore]
        private string entityName;

        /// <summary>
        /// 记录类型
        /// </summary>
        [XmlIgnore]
        private AVV.JVV recordType;

        public TVV()
        {
            // Each instance starts with a random index, seeded from a fresh GUID's hash, and a
            // random GUID key. Because that key is non-empty, Z returns it rather than FormatKey()
            // until Z is assigned.
            Random random = new Random(Guid.NewGuid().GetHashCode());
            fm = random.Next();
            recordKey = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// 数据库索引
        /// </summary>
        [XmlIgnore]
        public int I
        {
            get
            {
                return fm;
            }
            set
            {
                fm = value;
            }
        }

        /// <summary>
        /// 记录类型
        /// </summary>
        [XmlElement("com.apple.syncservices.RecordEntityName")]
        public string EntityName
        {
            get
            {
                return entityName;
            }
            set
            {
                // Nothing changes unless WZV.I accepts the new value. recordType is then resolved
                // by exact name, so an unknown name leaves it at JVV.I.
                if (WZV.I(value, entityName))
                {
                    entityName = value;
                    recordType = AVV.I(value);
                }
            }
        }

        /// <summary>
        /// 如果向同步服务提供了未知的记录类型名，则无法将其转换为内部使用的类型名
        /// 这时候应该设置类型。
        /// </summary>
        [XmlIgnore]
        public AVV.JVV WL
        {
            get
            {
                return recordType;
            }
            set
            {
                // Writes the entityName field directly rather than through the EntityName setter,
                // so no lookup back to JVV happens. JVV.I or an unmapped value sets the name to
                // null.
                if (value != recordType)
                {
                    recordType = value;
                    entityName = AVV.Z(value);
                }
            }
        }

        /// <summary>
        /// 记录的索引
        /// </summary>
        [XmlIgnore]
        public string Z
        {
            get
            {
                // FormatKey() is used only when the stored key is null or empty, for example after
                // Z has been assigned an empty string.
                bool flag = !string.IsNullOrEmpty(recordKey);
                string result;
                if (flag)
                {
                    result = recordKey;
                }
                else
                {
                    result = this.FormatKey();
                }
                return result;
            }
            set
            {
                // The raw key is kept exactly as given; ParseKey then derives the subclass fields
                // from it.
                recordKey = value;
                this.ParseKey(value);
            }
        }

        /// <summary>
        /// 用键值对来初始化记录
        /// </summary>
        /// <param name="I">键值对</param>
        public virtual void QL(object I)
        {
        }

        /// <summary>
        /// 解析出现在Z所表示的值
        /// </summary>
        /// <param name="key">key</param>
        public abstract void ParseKey(string key);

        /// <summary>
        /// 格式化Z的值
        /// </summary>
        /// <returns></returns>
        public abstract string FormatKey();

        /// <summary>
        /// 反序列化回调函数.
        /// </summary>
        public virtual void OnDeserialization(object sender)
        {
        }
    }
}
