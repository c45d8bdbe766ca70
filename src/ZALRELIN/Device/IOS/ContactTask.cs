/*
 * Defines the fixed protocol pieces for syncing contacts with the device. These are the command
 * arrays built once in the static constructor, two-way tables between entity names and record
 * types, a numeric type id per record type, and parsers for slash-separated record keys.
 * FinishSessionTask sends the shared finish command as its whole request. Each command getter
 * returns the same array instance every time, so a change made through one reference is seen by
 * all later users.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS {
    public class FinishSessionTask : ContactTaskBase {
        public FinishSessionTask() : base(null) { }
        protected override NSArray CreateCmdProtocol {
            get { return ContactProtocols.FinishCmd; }
        }
    }
    public static class ContactProtocols {
        public const string NAMESPACE = "com.apple.Contacts";
        /// <summary>
        /// Marker sent in place of a value where a change entry carries no payload.
        /// BaseRecordsModifyTask expects it as the reply for batches with no additions.
        /// </summary>
        public const string EMPTY_PARAM = "___EmptyParameterString___";
        private static NSArray cmdMainQuery;
        private static NSArray cmdAckQuery;
        private static NSArray cmd_finish;
        public static NSArray MainQueryCmd { get { return cmdMainQuery; } }
        public static NSArray AckQueryCmd { get { return cmdAckQuery; } }
        public static string RecordEntityNameKey { get { return "com.apple.syncservices.RecordEntityName"; } }
        public static string EmptyParameterString { get { return EMPTY_PARAM; } }
        public static NSArray FinishCmd { get { return cmd_finish; } }
        /// <summary>
        /// Maps entity name to record type, with typeDiv holding the reverse. Both must list the
        /// same pairs so that conversions round-trip.
        /// </summary>
        static Dictionary<string, ContactRecordType> nameDic = new Dictionary<string, ContactRecordType>();
        static Dictionary<ContactRecordType, string> typeDiv = new Dictionary<ContactRecordType, string>();
        static ContactProtocols() {
            cmdMainQuery = new NSArray();
            cmdMainQuery.Add("SDMessageGetAllRecordsFromDevice");
            cmdMainQuery.Add(NAMESPACE);

            cmdAckQuery = new NSArray();
            cmdAckQuery.Add("SDMessageAcknowledgeChangesFromDevice");
            cmdAckQuery.Add(NAMESPACE);

            nameDic.Add("com.apple.contacts.Contact", ContactRecordType.Contact);
            nameDic.Add("com.apple.contacts.Group", ContactRecordType.Group);
            nameDic.Add("com.apple.contacts.Email Address", ContactRecordType.EmailAddress);
            nameDic.Add("com.apple.contacts.Phone Number", ContactRecordType.PhoneNumber);
            nameDic.Add("com.apple.contacts.Street Address", ContactRecordType.StreetAddress);
            nameDic.Add("com.apple.contacts.URL", ContactRecordType.Url);
            nameDic.Add("com.apple.contacts.Related Name", ContactRecordType.RelatedName);
            nameDic.Add("com.apple.contacts.IM", ContactRecordType.IM);
            nameDic.Add("com.apple.contacts.Date", ContactRecordType.Date);

            typeDiv.Add(ContactRecordType.Contact, "com.apple.contacts.Contact");
            typeDiv.Add(ContactRecordType.Group, "com.apple.contacts.Group");
            typeDiv.Add(ContactRecordType.EmailAddress, "com.apple.contacts.Email Address");
            typeDiv.Add(ContactRecordType.PhoneNumber, "com.apple.contacts.Phone Number");
            typeDiv.Add(ContactRecordType.StreetAddress, "com.apple.contacts.Street Address");
            typeDiv.Add(ContactRecordType.Url, "com.apple.contacts.URL");
            typeDiv.Add(ContactRecordType.RelatedName, "com.apple.contacts.Related Name");
            typeDiv.Add(ContactRecordType.IM, "com.apple.contacts.IM");
            typeDiv.Add(ContactRecordType.Date, "com.apple.contacts.Date");

            cmd_finish = new NSArray();
            cmd_finish.Add("SDMessageFinishSessionOnDevice");
            cmd_finish.Add(NAMESPACE);
        }
        public static NSArray CreateAddMainCmd(string key, NSDictionary entityDic) { return CreateModifyMainCmd(key, entityDic); }
        /// <summary>
        /// Builds [command, namespace, {key: entity}, true, options], where the options dictionary
        /// names the contact and group entity types. CreateAddMainCmd builds the identical command.
        /// </summary>
        public static NSArray CreateModifyMainCmd(string key, NSDictionary entityDic) {
            NSArray cmdArray = new NSArray();
            cmdArray.Add("SDMessageProcessChanges");
            cmdArray.Add(NAMESPACE);
            NSDictionary contactChangeDic = new NSDictionary();
            contactChangeDic.Add(key, entityDic);
            cmdArray.Add(contactChangeDic);
            cmdArray.Add(true);

            NSDictionary optionDic = new NSDictionary();
            NSArray entityNameArray = new NSArray();
            entityNameArray.Add("com.apple.contacts.Contact");
            entityNameArray.Add("com.apple.contacts.Group");
            optionDic.Add("SynCProtXmlLinkEntityNamesKey", entityNameArray);
            optionDic.Add("SynCProtXmlLinkAllRecordsOfPulledEntityTypeSentKey", true);
            cmdArray.Add(optionDic);
            return cmdArray;
        }
        public static NSArray CreateDeleteMainCmd(int id) { return CreateDtateMainCmd(id.ToString()); }
        /// <summary>
        /// A deletion is a change entry that maps the id text to the empty-parameter marker, with
        /// no trailing flag or options. Example: id 42 gives {"42": marker}.
        /// </summary>
        static NSArray CreateDtateMainCmd(string id) {
            NSArray cmdArray = new NSArray();
            cmdArray.Add("SDMessageProcessChanges");
            cmdArray.Add(NAMESPACE);
            NSDictionary deletionDic = new NSDictionary();
            deletionDic.Add(id, EMPTY_PARAM);
            cmdArray.Add(deletionDic);
            return cmdArray;
        }

        /// <summary>
        /// Entity names not in the table map to Unknown instead of throwing.
        /// </summary>
        public static ContactRecordType GetRecordType(string recordEntityName) {
            if (nameDic.ContainsKey(recordEntityName)) {
                return nameDic[recordEntityName];
            }
            return ContactRecordType.Unknown;
        }
        /// <summary>
        /// Unknown gives an empty string; any other type missing from typeDiv makes the indexer
        /// throw KeyNotFoundException.
        /// </summary>
        public static string GetRecordType(ContactRecordType contactType) {
            if (contactType == ContactRecordType.Unknown) return string.Empty;
            return typeDiv[contactType];
        }
        /// <summary>
        /// Group keeps 0, and types without a case, such as Contact and Unknown, give -1.
        /// </summary>
        public static int GetRecordTypeId(ContactRecordType contactType) {
            int typeId = 0;
            switch (contactType) {
                case ContactRecordType.EmailAddress:
                    typeId = 4;
                    break;
                case ContactRecordType.Date:
                    typeId = 12;
                    break;
                case ContactRecordType.Group:
                    break;
                case ContactRecordType.IM:
                    typeId = 13;
                    break;
                case ContactRecordType.PhoneNumber:
                    typeId = 3;
                    break;
                case ContactRecordType.RelatedName:
                    typeId = 23;
                    break;
                case ContactRecordType.StreetAddress:
                    typeId = 5;
                    break;
                case ContactRecordType.Url:
                    typeId = 22;
                    break;
                default:
                    typeId = -1;
                    break;
            }
            return typeId;
        }
        /// <summary>
        /// Parses keys of the form type/owner/id. Example: "3/12/45" gives typeId 3, ownerid 12, id
        /// 45 and returns true. "3/x/45" stops at the owner part, resets all three to -1 and
        /// returns false.
        /// </summary>
        public static bool AnalysisAckRecordKey(string keyStr, out int typeId, out int ownerid, out int id) {
            string[] parArray = keyStr.Split('/');
            bool isTrue = true;
            typeId = -1;
            ownerid = -1;
            id = -1;
            if (parArray.Length == 3) {
                string p = parArray[0];
                if (!int.TryParse(p, out typeId)) isTrue = false;

                p = parArray[1];
                if (isTrue) {
                    if (!int.TryParse(p, out ownerid)) isTrue = false;
                }
                p = parArray[2];
                if (isTrue) {
                    if (!int.TryParse(p, out id)) isTrue = false;
                }
            }
            if (!isTrue) {
                typeId = -1;
                ownerid = -1;
                id = -1;
            }

            return isTrue;
        }
        /// <summary>
        /// Only the second of two slash parts is parsed. For example, "g/7" yields groupId 7 and
        /// returns true, while a non-numeric second part resets groupId to -1 and returns false.
        /// </summary>
        public static bool AnalysisGroupRecordKey(string keyStr, out int groupId) {
            string[] parArray = keyStr.Split('/');
            groupId = -1;
            bool isTrue = true;

            if (parArray.Length == 2) {

                string p = parArray[1];
                if (!int.TryParse(p, out groupId)) isTrue = false;

            }
            if (!isTrue) {
                groupId = -1;
            }

            return isTrue;
        }

    }
}
