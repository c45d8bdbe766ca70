/*
 * Base for sync records: it holds a numeric id, a string key, and an entity name and EntityKind
 * that its setters keep in step through RecordEntities. Reading Z returns the stored key or, when
 * that is empty, FormatKey; setting Z stores the key and runs ParseKey. DB and OnDeserialization
 * are empty hooks that LabeledProperty and MessagingAccount override.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace A
{
    internal abstract class SyncRecord : HTB, EPF, ZQK, IDeserializationCallback
    {
        [XmlIgnore]
        protected int id;
        [XmlIgnore]
        protected string recordKey;

        [XmlIgnore]
        private string entityName;

        [XmlIgnore]
        private RecordEntities.EntityKind kind;

        public SyncRecord()
        {
            // A new record gets a random id and a 32-digit hex GUID key, so FormatKey is not used
            // until the key is cleared.
            Random rnd = new Random(Guid.NewGuid().GetHashCode());
            id = rnd.Next();
            recordKey = Guid.NewGuid().ToString("N");
        }

        [XmlIgnore]

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        [XmlElement(RecordEntities.RecordEntityNameKey)]

        public string EntityName
        {
            get { return entityName; }
            set
            {
                // A name missing from the table leaves kind Unknown. Changing to null after a name
                // was set makes GetKind throw ArgumentNullException.
                if (value != entityName)
                {
                    entityName = value;
                    kind = RecordEntities.GetKind(value);
                }
            }
        }

        [XmlIgnore]

        public RecordEntities.EntityKind CB
        {
            get
            {
                return kind;
            }
            set
            {
                // Setting Unknown or an unlisted kind clears the entity name to null.
                if (value != kind)
                {
                    kind = value;
                    entityName = RecordEntities.GetEntityName(value);
                }
            }
        }

        [XmlIgnore]

        public string Z
        {
            get
            {
                if (string.IsNullOrEmpty(recordKey))
                {
                   return FormatKey();
                }

                return recordKey;
            }
            set
            {
                recordKey = value;
                ParseKey(value);
            }
        }

        public abstract void ParseKey(string key);

        public abstract string FormatKey();

        public virtual void DB(object context)
        {

        }

        public virtual void OnDeserialization(object sender)
        {


        }
    }
}
