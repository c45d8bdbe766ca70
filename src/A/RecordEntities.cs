/*
 * Registry of sync entity names that links each name to an EntityKind and each kind to the record
 * Type used for it, built once in the static constructor. Deserialize reads a key/value record
 * into an EPF through ARK, taking the type from the record's entity name when none is given, and
 * then assigns the record's key. Serialize sets the kind on a record and has ARK write it into a
 * TQK, returning the key paired with those values. SyncRecord relies on GetKind and GetEntityName
 * to keep its entity name and kind in step.
 */
using System;
using A.AAQ;
using System.Collections.Generic;

namespace A
{
    internal static class RecordEntities
    {
        /// <summary>
        /// These constants are separate from the RecordEntityName values that the lookup tables
        /// below are built from.
        /// </summary>
        public const string RecordEntityNameKey = "com.apple.syncservices.RecordEntityName";
        public const string ContactEntity = "com.apple.contacts.Contact";
        public const string GroupEntity = "com.apple.contacts.Group";
        public const string EmailAddressEntity = "com.apple.contacts.Email Address";
        public const string PhoneNumberEntity = "com.apple.contacts.Phone Number";
        public const string StreetAddressEntity = "com.apple.contacts.Street Address";
        public const string UrlEntity = "com.apple.contacts.URL";
        public const string RelatedNameEntity = "com.apple.contacts.Related Name";
        public const string ImEntity = "com.apple.contacts.IM";
        public const string DateEntity = "com.apple.contacts.Date";
        public const string EventEntity = "com.apple.calendars.Event";
        public const string DisplayAlarmEntity = "com.apple.calendars.DisplayAlarm";
        public const string AudioAlarmEntity = "com.apple.calendars.AudioAlarm";
        public const string RecurrenceEntity = "com.apple.calendars.Recurrence";
        public const string CalendarEntity = "com.apple.calendars.Calendar";
        public const string BookmarkEntity = "com.apple.bookmarks.Bookmark";
        public const string BookmarkFolderEntity = "com.apple.bookmarks.Folder";
        public const string NoteEntity = "com.apple.notes.Note";

        public readonly static string[] DetailEntityNames;
        private static Dictionary<string, EntityKind> kindsByName;

        private static Dictionary<EntityKind, string> namesByKind;
        private static Dictionary<EntityKind, Type> typesByKind;

        static RecordEntities()
        {
            // Seven detail entity kinds in a fixed order: phone, email, street address, IM, date,
            // related name and URL.
            string[] names = new string[7];
            names[0] = RecordEntityName.PhoneNumber;
            names[1] = RecordEntityName.EmailAddress;
            names[2] = RecordEntityName.StreetAddress;
            names[3] = RecordEntityName.IM;
            names[4] = RecordEntityName.Date;
            names[5] = RecordEntityName.RelatedName;
            names[6] = RecordEntityName.URL;
            DetailEntityNames = names;
            // Lookups by name here are exact and case-sensitive; GetKind(KeyValuePair) instead
            // scans namesByKind ignoring case.
            kindsByName = new Dictionary<string, EntityKind>() {
              { RecordEntityName.Contact, EntityKind.Contact },{ RecordEntityName.Group, EntityKind.Group },{ RecordEntityName.PhoneNumber, EntityKind.PhoneNumber },{ RecordEntityName.EmailAddress, EntityKind.EmailAddress },{ RecordEntityName.StreetAddress, EntityKind.StreetAddress },{ RecordEntityName.IM, EntityKind.Im },{ RecordEntityName.Date, EntityKind.Date },{ RecordEntityName.RelatedName, EntityKind.RelatedName },{ RecordEntityName.URL, EntityKind.Url },{ RecordEntityName.DisplayAlarm, EntityKind.DisplayAlarm },{ RecordEntityName.AudioAlarm, EntityKind.AudioAlarm },{ RecordEntityName.Recurrence, EntityKind.Recurrence },{ RecordEntityName.Calendar, EntityKind.Calendar },{ RecordEntityName.Event, EntityKind.Event },{ RecordEntityName.Folder, EntityKind.BookmarkFolder },{ RecordEntityName.Note, EntityKind.Note },{ RecordEntityName.Bookmark, EntityKind.Bookmark },
            };

            namesByKind = new Dictionary<EntityKind, string>() {
              { EntityKind.Contact,        RecordEntityName.Contact        },
              { EntityKind.Group,          RecordEntityName.Group          },
              { EntityKind.PhoneNumber,    RecordEntityName.PhoneNumber    },
              { EntityKind.EmailAddress,   RecordEntityName.EmailAddress   },
              { EntityKind.StreetAddress,  RecordEntityName.StreetAddress  },
              { EntityKind.Im,             RecordEntityName.IM             },
              { EntityKind.Date,           RecordEntityName.Date           },
              { EntityKind.RelatedName,    RecordEntityName.RelatedName    },
              { EntityKind.Url,            RecordEntityName.URL            },
              { EntityKind.DisplayAlarm,   RecordEntityName.DisplayAlarm   },
              { EntityKind.AudioAlarm,     RecordEntityName.AudioAlarm     },
              { EntityKind.Recurrence,     RecordEntityName.Recurrence     },
              { EntityKind.Calendar,       RecordEntityName.Calendar       },
              { EntityKind.Event,          RecordEntityName.Event          },
              { EntityKind.BookmarkFolder, RecordEntityName.Folder         },
              { EntityKind.Note,           RecordEntityName.Note           },
              { EntityKind.Bookmark,       RecordEntityName.Bookmark       },
            };

            // Several kinds share one type: phone number, email address, related name and URL all
            // use ContactRecord.LabeledValue, and two handles are each used twice. A type alone
            // therefore cannot recover its kind, so Serialize takes the kind explicitly.
            typesByKind = new Dictionary<EntityKind, Type>() {
              { EntityKind.Contact,        typeof( ContactRecord)  },
              { EntityKind.Group,          typeof( ContactGroup)  },
              { EntityKind.PhoneNumber,    typeof( ContactRecord.LabeledValue)  },
              { EntityKind.EmailAddress,   typeof( ContactRecord.LabeledValue)  },
              { EntityKind.StreetAddress,  typeof( ContactRecord.PostalAddress)  },
              { EntityKind.Im,             typeof( ContactRecord.MessagingAccount)  },
              { EntityKind.Date,           typeof( ContactRecord.LabeledDate)  },
              { EntityKind.RelatedName,    typeof( ContactRecord.LabeledValue)  },
              { EntityKind.Url,            typeof( ContactRecord.LabeledValue)  },
              { EntityKind.DisplayAlarm,   Type.GetTypeFromHandle(OBG.I())  },
              { EntityKind.AudioAlarm,     Type.GetTypeFromHandle(QBG.I())  },
              { EntityKind.Recurrence,     Type.GetTypeFromHandle(QBG.I())  },
              { EntityKind.Calendar,       Type.GetTypeFromHandle(SBG.I())  },
              { EntityKind.Event,          Type.GetTypeFromHandle(MBG.I()) },
              { EntityKind.Bookmark,       Type.GetTypeFromHandle(UDG.I())  },
              { EntityKind.BookmarkFolder, Type.GetTypeFromHandle(SAG.I())  },
              { EntityKind.Note,           Type.GetTypeFromHandle(SAG.I())  },
            };
        }

        /// <summary>
        /// A name not in the table gives default(EntityKind), which is Unknown. A null name makes
        /// TryGetValue throw ArgumentNullException.
        /// </summary>
        public static EntityKind GetKind(string entityName)
        {
            EntityKind kind;
            kindsByName.TryGetValue(entityName, out kind);
            return kind;
        }

        /// <summary>
        /// Takes the string RAG.I(record.Value).GB gives for "entity_name" and compares it with
        /// every known name ignoring case, returning Unknown when none matches.
        /// </summary>
        public static EntityKind GetKind(KeyValuePair<string, object> record)
        {
            string text = RAG.I(record.Value).GB("entity_name", string.Empty);
            foreach (var q in namesByKind)
            {
                if (q.Value.Equals(text, StringComparison.OrdinalIgnoreCase))
                {
                    return q.Key;
                }
            }

            return EntityKind.Unknown;
        }

        /// <summary>
        /// Unknown and any unlisted kind give null.
        /// </summary>
        public static string GetEntityName(EntityKind kind)
        {
            string item;
            namesByKind.TryGetValue(kind, out item);
            return item;
        }

        /// <summary>
        /// Returns null for Unknown or any kind without a type; Deserialize(record) then returns
        /// null.
        /// </summary>
        public static Type GetRecordType(EntityKind kind)
        {
            Type item;
            typesByKind.TryGetValue(kind, out item);
            return item;
        }

        /// <summary>
        /// The name goes through GetKind, so an unknown name reaches Unknown and returns null,
        /// while a null name throws.
        /// </summary>
        public static Type GetRecordType(string entityName)
        {
            return RecordEntities.GetRecordType(RecordEntities.GetKind(entityName));
        }

        public static T Deserialize<T>(KeyValuePair<string, object> record) where T : EPF
        {
            return Deserialize<T>(record, typeof(T));
        }

        /// <summary>
        /// recordType may be more specific than T, and if ARK's result is not a T the cast throws
        /// InvalidCastException. The key is assigned after ARK builds the object, so when the
        /// result is a SyncRecord its Z setter stores the key and runs ParseKey.
        /// </summary>
        public static T Deserialize<T>(KeyValuePair<string, object> record, Type recordType) where T : EPF
        {
            ARK serializer = new ARK();
            T item = (T)(object)serializer.I(RAG.I(record.Value), recordType);
            item.Z = record.Key;
            return item;
        }

        public static EPF Deserialize(KeyValuePair<string, object> record, Type recordType)
        {

            ARK serializer = new ARK();
            // Same steps as Deserialize<T> without the generic cast; a result that is not an EPF
            // throws InvalidCastException.
            EPF item = (EPF)(serializer.I(RAG.I(record.Value), recordType));
            item.Z = record.Key;
            return item;
        }

        public static EPF Deserialize(KeyValuePair<string, object> record)
        {
            // The type comes from the record's own entity name, matched case-sensitively, unlike
            // GetKind(KeyValuePair); null means the name has no mapped type.
            string text = RAG.I(record.Value).GB("entity_name", string.Empty);
            Type recordType = GetRecordType(text);
            if (recordType != null)
            {
                return Deserialize(record, recordType);
            }

            return null;
        }

        public static KeyValuePair<string, object> Serialize(IWH valueType, object value, EntityKind kind)
        {
            // The value must be an EPF; otherwise the cast throws InvalidCastException.
            return Serialize(valueType, (EPF)value, kind);
        }

        public static KeyValuePair<string, object> Serialize(FWH field, EntityKind kind)
        {
            return Serialize(field.FAB, (object)field.BT, kind);
        }

        public static KeyValuePair<string, object> Serialize(EPF record, EntityKind kind)
        {
            ARK serializer = new ARK();
            TQK values = new TQK();
            // Setting the kind first means a SyncRecord also gets the matching entity name before
            // ARK writes it. A LabeledValue passed with PhoneNumber is therefore written with the
            // phone number entity name.
            record.CB = kind;
            serializer.Z(values, record);
            // The returned key is record.Z, which on a SyncRecord falls back to FormatKey when its
            // stored key is empty.
            return new KeyValuePair<string, object>(record.Z, values);
        }

        public static KeyValuePair<string, object> Serialize(IWH valueType, EPF record, EntityKind kind)
        {
            // Number, URL and DateTime values are fully serialized. Image and Binary give the key
            // with a null value. Any other value type gives the default pair with a null key,
            // which callers can test for.
            switch (valueType)
            {
                case IWH.Number:
                case IWH.URL:
                case IWH.DateTime:
                    return Serialize(record, kind);
                case IWH.Image:
                case IWH.Binary:
                    return new KeyValuePair<string, object>(record.Z, null);
                default:
                    return default(KeyValuePair<string, object>);
            }
        }

        public enum EntityKind
        {
            /// <summary>
            /// Unknown is 0, the default value, so GetKind(string) returns it on a miss; the other
            /// numbers are explicit and not contiguous.
            /// </summary>
            Unknown = 0,
            Contact = 1,
            Group = 2,
            EmailAddress = 3,
            PhoneNumber = 4,
            StreetAddress = 5,
            Url = 12,
            RelatedName = 13,
            Im = 22,
            Date = 23,
            Event = 30,
            DisplayAlarm = 31,
            AudioAlarm = 32,
            Recurrence = 33,
            Calendar = 34,
            Bookmark = 35,
            BookmarkFolder = 36,
            Note = 37
        }
    }
}
