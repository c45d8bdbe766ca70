/*
 * Holds the sync protocol vocabulary for the contacts data class: the namespace, the record entity
 * names, and the message arrays sent to the device. The query, acknowledge and finish commands are
 * built once in the static constructor and shared. Change and delete commands are built fresh on
 * each call. It also parses device record keys, both property keys of the form type/owner/id and
 * two-part group keys, and maps numeric property type ids to PropertyKind.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public partial class LocalContactDB
    {
        public static class ContactProtocols
        {
            public const string NAMESPACE = "com.apple.Contacts";
            public const string EMPTY_PARAM = "___EmptyParameterString___";

            #region QUERY
            /// <summary>
            /// Built once in the static constructor and handed out by reference, so a change made
            /// through one caller would reach every later use.
            /// </summary>
            static NSArray gMQueryCmd;
            static NSArray gAckCmd;
            static NSArray gFinishCmd;
            static Dictionary<string, PropertyKind> gEntityNameKinds;
            static Dictionary<PropertyKind, string> gKindEntityNames;

            /// <summary>
            /// Every record node names its entity under this key. ParseRecord dispatches on it, and
            /// AbstractEntity stamps it on new nodes.
            /// </summary>
            public const string RecordEntityNameKey = "com.apple.syncservices.RecordEntityName";
            public const string ContactEntityName = "com.apple.contacts.Contact";
            public const string GroupEntityName = "com.apple.contacts.Group";
            public const string EmailEntityName = "com.apple.contacts.Email Address";
            public const string PhoneNumberEntityName = "com.apple.contacts.Phone Number";
            public const string AddressEntityName = "com.apple.contacts.Street Address";
            public const string URLEntityName = "com.apple.contacts.URL";
            public const string RelatedNameEntityName = "com.apple.contacts.Related Name";
            public const string IMEntityName = "com.apple.contacts.IM";
            public const string DateEntityName = "com.apple.contacts.Date";
            public const string EmptyParameterString = "___EmptyParameterString___";

            static ContactProtocols()
            {
                gEntityNameKinds = new Dictionary<string, PropertyKind>();
                gKindEntityNames = new Dictionary<PropertyKind, string>();
                gMQueryCmd = new NSArray();
                // Each fixed command is a two-element array: the message name, then the namespace.
                gMQueryCmd.Add("SDMessageGetAllRecordsFromDevice");
                gMQueryCmd.Add(NAMESPACE);
                gAckCmd = new NSArray();
                gAckCmd.Add("SDMessageAcknowledgeChangesFromDevice");
                gAckCmd.Add(NAMESPACE);
                gFinishCmd = new NSArray();
                gFinishCmd.Add("SDMessageFinishSessionOnDevice");
                gFinishCmd.Add(NAMESPACE);
            }

            public static NSArray MainQueryCmd
            {
                get { return gMQueryCmd; }
            }

            public static NSArray AckQueryCmd
            {
                get { return gAckCmd; }
            }

            public static NSArray FinishCmd
            {
                get { return gFinishCmd; }
            }
            #endregion

            #region UPDATE
            /// <summary>
            /// Adding builds exactly the same message as modifying.
            /// </summary>
            public static NSArray CreateAddMainCmd(string key,NSDictionary entityDic)
            {
                return CreateModifyMainCmd(key, entityDic);
            }

            public static NSArray CreateModifyMainCmd(string key, NSDictionary entityDic)
            {
                // The message holds, in order: the message name, the namespace, a one-entry
                // dictionary from key to record node, the boolean true, and a link dictionary
                // naming the contact and group entities.
                NSArray cmd = new NSArray();
                cmd.Add("SDMessageProcessChanges");
                cmd.Add(NAMESPACE);
                NSDictionary record = new NSDictionary();
                record.Add(key, entityDic);
                cmd.Add(record);
                cmd.Add(true);
                NSDictionary link = new NSDictionary();
                NSArray relationship = new NSArray();
                relationship.Add(ContactEntityName);
                relationship.Add(GroupEntityName);
                link.Add("SynCProtXmlLinkEntityNamesKey", relationship);
                link.Add("SynCProtXmlLinkAllRecordsOfPulledEntityTypeSentKey", true);
                cmd.Add(link);

                return cmd;
            }
            #endregion

            #region DELETE
            public static NSArray CreateDeleteMainCmd(int id)
            {
                // The id is formatted as the record key, e.g. 42 becomes "42".
                return CreateDeleteMainCmd(id.ToString());
            }

            private static NSArray CreateDeleteMainCmd(string id)
            {
                NSArray cmd = new NSArray();
                cmd.Add("SDMessageProcessChanges");
                cmd.Add(NAMESPACE);
                NSDictionary record = new NSDictionary();
                // The record maps to the EMPTY_PARAM marker string instead of a node, and no link
                // dictionary is appended.
                record.Add(id, EMPTY_PARAM);
                cmd.Add(record);

                return cmd;
            }
            #endregion 

            /// <summary>
            /// Values not listed map to PropertyKind.Unknown; e.g. 3 gives PhoneNumber and 99 gives
            /// Unknown.
            /// </summary>
            public static PropertyKind ParsePropertyKind(int value)
            {
                PropertyKind retValue = PropertyKind.Unknown;
                switch (value)
                {
                    case 4:
                        retValue = PropertyKind.EmailAddress;
                        break;
                    case 12:
                        retValue = PropertyKind.Date;
                        break;
                    case 3:
                        retValue = PropertyKind.PhoneNumber;
                        break;
                    case 5:
                        retValue = PropertyKind.StreetAddress;
                        break;
                    case 13:
                        retValue = PropertyKind.IM;
                        break;
                    case 22:
                        retValue = PropertyKind.Url;
                        break;
                    case 23:
                        retValue = PropertyKind.RelatedName;
                        break;
                    case 46:
                        retValue = PropertyKind.Social;
                        break;
                }
                return retValue;
            }

            /// <summary>
            /// Needs exactly three '/'-separated integers: "3/15/2" gives typeId 3, ownerid 15 and
            /// id 2. Any other part count or a non-integer part, as in "3/15/x", returns false with
            /// all three outputs set to -1. A null keyStr throws NullReferenceException at Split.
            /// </summary>
            public static bool ParsePropertyKey(string keyStr, out int typeId, out int ownerid, out int id)
            {
                string[] parameters = keyStr.Split('/');
                bool retValue = parameters.Length == 3;
                typeId = -1;
                ownerid = -1;
                id = -1;
                if (parameters.Length == 3)
                {
                    string temp = parameters[0];
                    if (!int.TryParse(temp, out typeId))
                    {
                        retValue = false;
                    }
                    temp = parameters[1];
                    // Each later part is parsed only while the earlier ones succeeded.
                    if (retValue)
                    {
                        if (!int.TryParse(temp, out ownerid))
                        {
                            retValue = false;
                        }
                    }
                    temp = parameters[2];
                    if (retValue)
                    {
                        if (!int.TryParse(temp, out id))
                        {
                            retValue = false;
                        }
                    }
                }

                // Resets partial results, so after a failure callers never see a mix of parsed
                // values and -1.
                if (!retValue)
                {
                    typeId = -1;
                    ownerid = -1;
                    id = -1;
                }
                return retValue;
            }
            /// <summary>
            /// Reads the group id from the second of two '/'-separated parts, e.g. "g/7" gives 7. A
            /// non-integer second part returns false with groupId -1.
            /// </summary>
            public static bool ParseGroupRecordKey(string keyStr, out int groupId)
            {
                string[] parameters = keyStr.Split('/');
                groupId = -1;
                bool retValue = true;
                if (parameters.Length == 2)
                {
                    string temp = parameters[1];
                    if (!int.TryParse(temp, out groupId))
                    {
                        retValue = false;
                    }

                }
                if (!retValue)
                {
                    groupId = -1;
                }
                return retValue;
            }
        }
        
   }
}
