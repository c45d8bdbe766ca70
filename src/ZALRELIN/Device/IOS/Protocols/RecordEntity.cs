/*
 * Maps the sync-service entity names stored in each record dictionary to EntityType values and to
 * the record classes used to read them. GetEntity looks up the name under EntityFieldName, picks a
 * class and deserializes the NSDictionary with PListSerializer, then copies the pair's key into
 * the record's Key. SetEntity goes the other way: it tags the record with its EntityType and
 * serializes it into a new dictionary paired with the record's key. For removal states it pairs
 * the key with an empty string instead. Lookups that miss return Unknown or null rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Adding an entity needs matching entries in the name-to-type, type-to-name and type-to-class
    /// tables, or the lookups will disagree.
    /// </summary>
    internal static class RecordEntity
    {
        /// <summary>
        /// Unmarked members take the previous value plus one. That gives Unknown 0, Contact 1,
        /// Group 2, PhoneNumber 3, EmailAddress 4 and StreetAddress 5. Unknown is also
        /// default(EntityType), so failed lookups yield it.
        /// </summary>
        public enum EntityType
        {
            Unknown,
            Contact,
            Group,
            PhoneNumber,
            EmailAddress,
            StreetAddress,
            Date = 12,
            /// <summary>
            /// IM follows Date, so its value is 13.
            /// </summary>
            IM,
            Url = 22,
            RelatedName = 23,
            SocialProfile = 46,
            Calendar = 30,//日历
            /// <summary>
            /// Event follows Calendar, so its value is 31.
            /// </summary>
            Event,  //事件
            DisplayAlarm = 32,//提醒记录
            /// <summary>
            /// AudioAlarm is 33, and Recurrence follows it as 34.
            /// </summary>
            AudioAlarm,
            Recurrence,
            Note = 35,
            Bookmark = 36,//书签
            BookmarkFolder = 37,//书签文件夹
        }
        /// <summary>
        /// Lookups in this table use the dictionary's default comparer, so names must match
        /// exactly, including case.
        /// </summary>
        private static Dictionary<string, EntityType> entityNameToTypes=new Dictionary<string, EntityType>()
        {
			{ "com.apple.contacts.Contact", EntityType.Contact},
			{ "com.apple.contacts.Group", EntityType.Group},
            { "com.apple.contacts.Email Address", EntityType.EmailAddress},
            { "com.apple.contacts.Phone Number", EntityType.PhoneNumber},
            { "com.apple.contacts.Street Address", EntityType.StreetAddress},
            { "com.apple.contacts.URL", EntityType.Url},
            { "com.apple.contacts.Related Name", EntityType.RelatedName},
            { "com.apple.contacts.IM", EntityType.IM},
            { "com.apple.contacts.Date", EntityType.Date},
            { "com.apple.contacts.Social Profile", EntityType.SocialProfile},
            //////////////////////////////////////////////////////////////////////////日历
            { "com.apple.calendars.Event", EntityType.Event},
            { "com.apple.calendars.DisplayAlarm", EntityType.DisplayAlarm},
            { "com.apple.calendars.AudioAlarm", EntityType.AudioAlarm},
            { "com.apple.calendars.Recurrence", EntityType.Recurrence},
            { "com.apple.calendars.Calendar", EntityType.Calendar},
            //////////////////////////////////////////////////////////////////////////书签
            { "com.apple.bookmarks.Bookmark", EntityType.Bookmark},
            { "com.apple.bookmarks.Folder", EntityType.BookmarkFolder},
            //////////////////////////////////////////////////////////////////////////备忘
            { "com.apple.notes.Note", EntityType.Note},

        };

        private static Dictionary<EntityType, string> entityTypeToNames = new Dictionary<EntityType, string>()
        {
			{ EntityType.Contact, "com.apple.contacts.Contact"},
			{ EntityType.Group, "com.apple.contacts.Group"},
            { EntityType.EmailAddress, "com.apple.contacts.Email Address"},
            { EntityType.PhoneNumber, "com.apple.contacts.Phone Number"},
            { EntityType.StreetAddress, "com.apple.contacts.Street Address"},
            { EntityType.Url, "com.apple.contacts.URL"},
            { EntityType.RelatedName, "com.apple.contacts.Related Name"},
            { EntityType.IM, "com.apple.contacts.IM"},
            { EntityType.Date, "com.apple.contacts.Date"},
            { EntityType.SocialProfile, "com.apple.contacts.Social Profile"},

            //////////////////////////////////////////////////////////////////////////日历
            { EntityType.Event, "com.apple.calendars.Event"},
            { EntityType.DisplayAlarm, "com.apple.calendars.DisplayAlarm"},
            { EntityType.AudioAlarm, "com.apple.calendars.AudioAlarm"},
            { EntityType.Recurrence, "com.apple.calendars.Recurrence"},
            { EntityType.Calendar, "com.apple.calendars.Calendar"},
            //////////////////////////////////////////////////////////////////////////书签
            { EntityType.Bookmark, "com.apple.bookmarks.Bookmark"},
            { EntityType.BookmarkFolder, "com.apple.bookmarks.Folder"},
            //////////////////////////////////////////////////////////////////////////备忘
            { EntityType.Note, "com.apple.notes.Note"},
        };

        /// <summary>
        /// Several entity types share one record class. For example, four contact property types
        /// use NormalPropertyRecord, so a class cannot be mapped back to a single type. Unknown has
        /// no entry.
        /// </summary>
        private static Dictionary<EntityType, Type> entityToType = new Dictionary<EntityType, Type>()
        {
			{ EntityType.Contact, typeof(Contacts.ContactRecord)},
			{ EntityType.Group, typeof(Contacts.GroupRecord)},
            { EntityType.EmailAddress, typeof(Contacts.ContactRecord.NormalPropertyRecord)},
            { EntityType.PhoneNumber, typeof(Contacts.ContactRecord.NormalPropertyRecord)},
            { EntityType.StreetAddress, typeof(Contacts.ContactRecord.AddressPropertyRecord)},
            { EntityType.Url, typeof(Contacts.ContactRecord.NormalPropertyRecord)},
            { EntityType.RelatedName, typeof(Contacts.ContactRecord.NormalPropertyRecord)},
            { EntityType.IM, typeof(Contacts.ContactRecord.IMAddressPropertyRecord)},
            { EntityType.Date, typeof(Contacts.ContactRecord.DatePropertyRecord)},
            { EntityType.SocialProfile, typeof(Contacts.ContactRecord.IMAddressPropertyRecord)},

            //////////////////////////////////////////////////////////////////////////日历
            { EntityType.Event, typeof(Calendars.CalendarEventRecord)},
            { EntityType.DisplayAlarm, typeof(Calendars.CalendarDisplayAlarmRecord)},
            { EntityType.AudioAlarm, typeof(Calendars.CalendarDisplayAlarmRecord)},
            { EntityType.Recurrence, typeof(Calendars.CalendarRecurrenceRecord)},
            { EntityType.Calendar, typeof(Calendars.CalendarEntityRecord)},

            { EntityType.Note, typeof(IOS.NoteEntityRecord)},
            { EntityType.Bookmark, typeof(IOS.BookmarkEntityRecord)},
            { EntityType.BookmarkFolder, typeof(IOS.BookmarkEntityRecord)},
        };


        /// <summary>
        /// This is the key inside each record dictionary whose value names the record's entity.
        /// </summary>
        public const string EntityFieldName = "com.apple.syncservices.RecordEntityName";

        public const string ContactEntityName = "com.apple.contacts.Contact";
        public const string GroupEntityName = "com.apple.contacts.Group";
        public const string EmailEntityName = "com.apple.contacts.Email Address";
        public const string NumberEntityName = "com.apple.contacts.Phone Number";
        public const string AddressEntityName = "com.apple.contacts.Street Address";
        public const string URLEntityName = "com.apple.contacts.URL";
        public const string RelatedNameEntityName = "com.apple.contacts.Related Name";
        public const string IMEntityName = "com.apple.contacts.IM";
        public const string DateEntityName = "com.apple.contacts.Date";
        public const string SocialProfileEntityName = "com.apple.contacts.Social Profile";

        //////////////////////////////////////////////////////////////////////////日历
        public const string calendarEvent = "com.apple.calendars.Event";
        public const string calendarDisplayAlarm = "com.apple.calendars.DisplayAlarm";
        public const string calendarAudioAlarm = "com.apple.calendars.AudioAlarm";
        public const string calendarRecurrence = "com.apple.calendars.Recurrence";
        public const string calendarCalendar = "com.apple.calendars.Calendar";


        public const string bookmarksBookmark = "com.apple.bookmarks.Bookmark";
        public const string bookmarksFolder = "com.apple.bookmarks.Folder";

        public const string notesNote = "com.apple.notes.Note";

        /// <summary>
        /// These are the seven contact property entity names. Contact and Group are not included.
        /// </summary>
        public static readonly string[] ProppertyEntityNames = new[]
        {
            EmailEntityName,
            NumberEntityName,
            AddressEntityName,
            URLEntityName,
            RelatedNameEntityName,
            IMEntityName,
            DateEntityName,
        };

        public static EntityType EntityTypeFromName(string key)
        {
            EntityType entity;
            // A missed lookup leaves the default, Unknown. A null key makes Dictionary throw
            // ArgumentNullException.
            entityNameToTypes.TryGetValue(key, out entity);
            return entity;
        }

        /// <summary>
        /// Unlike EntityTypeFromName, this scans every entry and compares names case-insensitively.
        /// A missing field gives an empty string and therefore Unknown. A value that is not an
        /// NSDictionary throws InvalidCastException.
        /// </summary>
        public static EntityType GetEntityType(KeyValuePair<string, object> dictItem)
        {
            string entityName = ((NSDictionary)dictItem.Value).TryGetValue(EntityFieldName, string.Empty);
            foreach (var kvp in entityTypeToNames)
            {
                if (kvp.Value.Equals(entityName, StringComparison.OrdinalIgnoreCase))
                {
                    return kvp.Key;
                }
            }
            return EntityType.Unknown;
        }

        public static string EntityNameFromType(EntityType key)
        {
            string entity;
            // A type with no entry, such as Unknown, yields null.
            entityTypeToNames.TryGetValue(key, out entity);
            return entity;
        }

        /// <summary>
        /// RecordTypeFromEntityType
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static Type RecordTypeFromEntity(EntityType key)
        {
            Type type;
            // Unknown and any unlisted value yield a null type.
            entityToType.TryGetValue(key, out type);
            return type;
        }

        /// <summary>
        /// RecordTypeFromEntityName
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static Type RecordTypeFromEntityName(string key)
        {
            // An unknown name becomes Unknown, and then null.
            return RecordTypeFromEntity(EntityTypeFromName(key));
        }

        public static T GetEntity<T>(KeyValuePair<string, object> dictItem) where T : IEntityRecord
        {
            return GetEntity<T>(dictItem, typeof(T));
        }

        public static T GetEntity<T>(KeyValuePair<string, object> dictItem, Type propType) where T : IEntityRecord
        {
            // propType lets the caller deserialize into a class other than T, as long as the
            // result can be cast to T. The record's Key always comes from the pair's key.
            var entity = (T)new PListSerializer().Deserialize((NSDictionary)dictItem.Value, propType);
            entity.Key = dictItem.Key;
            return entity;
        }

        public static IEntityRecord GetEntity(KeyValuePair<string, object> dictItem, Type propType)
        {
            var entity = (IEntityRecord)new PListSerializer().Deserialize((NSDictionary)dictItem.Value, propType);
            entity.Key = dictItem.Key;
            return entity;
        }

        public static IEntityRecord GetEntity(KeyValuePair<string, object> dictItem)
        {
            // This path matches the name exactly, so a name differing only in case returns null
            // here even though GetEntityType would recognise it.
            string entityName = (((NSDictionary)dictItem.Value).TryGetValue(EntityFieldName, String.Empty)); 
            Type tryType = RecordTypeFromEntityName(entityName);
            if (tryType != null)
            {
                return GetEntity(dictItem, tryType);
            }
            return null;
        }

        public static KeyValuePair<string, object> SetEntity(DataItemState itemState, object entity, EntityType entityType)
        {
            // The cast throws if the object does not implement IEntityRecord.
            return SetEntity(itemState, (IEntityRecord)entity, entityType);
        }

        public static KeyValuePair<string, object> SetEntity(IDataItem dataItem, EntityType entityType)
        {
            return SetEntity(dataItem.ItemState, dataItem.Record, entityType);
        }

        public static KeyValuePair<string, object> SetEntity(IEntityRecord entity, EntityType entityType)
        {
            PListSerializer serializer = new PListSerializer();
            NSDictionary dict = new NSDictionary();
            // The caller's record is changed in place before serialization.
            entity.EntityType = entityType;
            serializer.Serialize(dict, entity);
            // The pair's key comes from entity.Key, so the serialized record keeps the key it was
            // read with.
            return new KeyValuePair<string, object>(entity.Key, dict);
        }

        public static KeyValuePair<string, object> SetEntity(DataItemState itemState, IEntityRecord entity, EntityType entityType)
        {
            // Create, update and keyword-change states produce the full dictionary. Removal states
            // produce the key with an empty string as value. Any other state returns a default
            // pair whose key and value are both null.
            switch (itemState)
            {
                case DataItemState.Update:
                case DataItemState.Create:
                case DataItemState.NeedCreate:
                case DataItemState.KeyWordChanged:
                    return SetEntity(entity, entityType);
                case DataItemState.Remove:
                case DataItemState.NeedRemove:
                    return new KeyValuePair<string, object>(entity.Key, "");
                default:
                    break;
            }

            return default;
        }
    }
}
