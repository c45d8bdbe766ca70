/*
 * Base record for serializable entities. Each instance starts with a random id and a fresh braced
 * GUID key, and keeps its entity name and entity type in step. Subclasses decide how key text maps
 * to id through ParseKey and FormatKey.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Reflection;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Contacts
{
    [Serializable]
    abstract class EntityRecord : DataRecord, IEntityRecord, ISerializationCallback, IDeserializationCallback
    {
        [XmlIgnore]
        protected int id;
        [XmlIgnore]
        protected string key;
        [XmlIgnore]
        string entityName;
        [XmlIgnore]
        RecordEntity.EntityType entityType;

        /// <summary>
        /// Random.Next gives a non-negative id. The seed comes from a new GUID's hash, so records
        /// made in quick succession are seeded differently.
        /// </summary>
        public EntityRecord()
        {
            Random rand = new Random(Guid.NewGuid().GetHashCode());
            id = rand.Next();
            key = Guid.NewGuid().ToString("B");
        }

        [Obfuscation]
        [XmlElement("com.apple.syncservices.RecordEntityName")]
        public string EntityName
        {
            get { return entityName; }
            // Setting the name also recomputes the type, and EntityType's setter does the reverse;
            // an unchanged value skips the lookup.
            set
            {
                if (value != entityName)
                {
                    entityName = value;
                    entityType = RecordEntity.EntityTypeFromName(value);
                }
            }
        }

        [XmlIgnore]
        public RecordEntity.EntityType EntityType
        {
            get { return entityType; }
            set
            {
                if (value != entityType)
                {
                    entityType = value;
                    entityName = RecordEntity.EntityNameFromType(value);
                }
            }
        }

        [XmlIgnore]
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        [XmlIgnore]
        public string Key
        {
            get
            {
                if (!string.IsNullOrEmpty(key))
                {
                    return key;
                }
                return FormatKey();
            }
            // Storing key and then calling ParseKey keeps id in step with it. An empty value
            // leaves key empty, so the getter falls back to FormatKey.
            set
            {
                key = value;
                ParseKey(value);
            }
        }

        public abstract void ParseKey(string key);
        public abstract string FormatKey();

        public virtual void OnSerialization(object sender)
        {
        }

        public virtual void OnDeserialization(object sender)
        {
        }
    }
}
