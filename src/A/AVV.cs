/*
 * Translates between the sync record entity-name strings, the JVV enum and the data classes that
 * hold each record's fields, and converts records between their dictionary form and those classes.
 * Reading goes name to JVV through nameToRecordType, then JVV to Type through
 * recordTypeToDataType; WMX then deserializes the record value (after PTV.I) into that type, and
 * the record key is copied into Z. Writing goes the other way: the record's WL is set, WMX
 * serializes the record into a new FRX, and the pair is keyed by the record's Z. The lookup tables
 * are static and are only read after type initialization.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace A
{
    /// <summary>
    /// 表示AfcRecord记录类型名称的静态类
    /// </summary>
    internal static class AVV
    {
        public const string fg = "com.apple.syncservices.RecordEntityName";

        /// <summary>
        /// Same-named members here and in JVV do not correspond: AVV.BL is the URL name while
        /// JVV.BL is the Date type, and AVV.SL is the Event name while JVV.SL is the Calendar type,
        /// so convert through the lookup tables rather than by matching member names.
        /// </summary>
        public const string fh = "com.apple.contacts.Contact";

        public const string DL = "com.apple.contacts.Group";

        public const string LL = "com.apple.contacts.Email Address";

        public const string WL = "com.apple.contacts.Phone Number";

        public const string QL = "com.apple.contacts.Street Address";

        public const string BL = "com.apple.contacts.URL";

        public const string VL = "com.apple.contacts.Related Name";

        public const string OL = "com.apple.contacts.IM";

        public const string PL = "com.apple.contacts.Date";

        public const string SL = "com.apple.calendars.Event";

        public const string XL = "com.apple.calendars.DisplayAlarm";

        public const string NL = "com.apple.calendars.AudioAlarm";

        public const string IL = "com.apple.calendars.Recurrence";

        public const string JL = "com.apple.calendars.Calendar";

        /// <summary>
        /// Holds the seven contact property entity names, which is every contact-domain name except
        /// Contact and Group; no calendar names appear here.
        /// </summary>
        public static readonly string[] fi = new string[]
        {
            "com.apple.contacts.Phone Number",
            "com.apple.contacts.URL",
            "com.apple.contacts.Email Address",
            "com.apple.contacts.Street Address",
            "com.apple.contacts.IM",
            "com.apple.contacts.Date",
            "com.apple.contacts.Related Name"
        };

        /// <summary>
        /// Case-sensitive name-to-JVV table. It and recordTypeToName hold the same fourteen pairs
        /// in opposite directions, so an entry added to one must also be added to the other for
        /// conversions to round-trip.
        /// </summary>
        private static Dictionary<string, JVV> nameToRecordType = new Dictionary<string, JVV>
        {
            {
                "com.apple.contacts.Contact",
                JVV.Z
            },

            {
                "com.apple.contacts.Group",
                JVV.DL
            },

            {
                "com.apple.contacts.Phone Number",
                JVV.WL
            },

            {
                "com.apple.contacts.Email Address",
                JVV.LL
            },

            {
                "com.apple.contacts.Street Address",
                JVV.QL
            },

            {
                "com.apple.contacts.IM",
                JVV.VL
            },

            {
                "com.apple.contacts.Date",
                JVV.BL
            },

            {
                "com.apple.contacts.Related Name",
                JVV.PL
            },

            {
                "com.apple.contacts.URL",
                JVV.OL
            },

            {
                "com.apple.calendars.DisplayAlarm",
                JVV.NL
            },

            {
                "com.apple.calendars.AudioAlarm",
                JVV.IL
            },

            {
                "com.apple.calendars.Recurrence",
                JVV.JL
            },

            {
                "com.apple.calendars.Calendar",
                JVV.SL
            },

            {
                "com.apple.calendars.Event",
                JVV.XL
            }
        };

        private static Dictionary<JVV, string> recordTypeToName = new Dictionary<JVV, string>
        {
            {
                JVV.Z,
                "com.apple.contacts.Contact"
            },

            {
                JVV.DL,
                "com.apple.contacts.Group"
            },

            {
                JVV.WL,
                "com.apple.contacts.Phone Number"
            },

            {
                JVV.LL,
                "com.apple.contacts.Email Address"
            },

            {
                JVV.QL,
                "com.apple.contacts.Street Address"
            },

            {
                JVV.VL,
                "com.apple.contacts.IM"
            },

            {
                JVV.BL,
                "com.apple.contacts.Date"
            },

            {
                JVV.PL,
                "com.apple.contacts.Related Name"
            },

            {
                JVV.OL,
                "com.apple.contacts.URL"
            },

            {
                JVV.NL,
                "com.apple.calendars.DisplayAlarm"
            },

            {
                JVV.IL,
                "com.apple.calendars.AudioAlarm"
            },

            {
                JVV.JL,
                "com.apple.calendars.Recurrence"
            },

            {
                JVV.SL,
                "com.apple.calendars.Calendar"
            },

            {
                JVV.XL,
                "com.apple.calendars.Event"
            }
        };

        /// <summary>
        /// Several record types share one data class (phone, e-mail, URL and related name all map
        /// to WOV.FVV), so the data type alone cannot recover the record type.
        /// </summary>
        private static Dictionary<JVV, Type> recordTypeToDataType = new Dictionary<JVV, Type>
        {
            {
                JVV.Z,
                Type.GetTypeFromHandle(DZV.I())
            },

            {
                JVV.DL,
                Type.GetTypeFromHandle(LZV.I())
            },

            {
                JVV.WL,
                typeof(WOV.FVV)
            },

            {
                JVV.LL,
                typeof(WOV.FVV)
            },

            {
                JVV.QL,
                typeof(WOV.DOV)
            },

            {
                JVV.OL,
                typeof(WOV.FVV)
            },

            {
                JVV.PL,
                typeof(WOV.FVV)
            },

            {
                JVV.VL,
                typeof(WOV.CVV)
            },

            {
                JVV.BL,
                typeof(WOV.UVV)
            },

            {
                JVV.XL,
                Type.GetTypeFromHandle(NTV.I())
            },

            {
                JVV.NL,
                Type.GetTypeFromHandle(RTV.I())
            },

            {
                JVV.IL,
                Type.GetTypeFromHandle(RTV.I())
            },

            {
                JVV.JL,
                Type.GetTypeFromHandle(JTV.I())
            },

            {
                JVV.SL,
                Type.GetTypeFromHandle(STV.I())
            }
        };

        /// <summary>
        /// 记录类型名称枚举
        /// </summary>
        public enum JVV : int
        {
            /// <summary>
            /// 未知的记录类型.
            /// </summary>
            I = 0,
            /// <summary>
            /// com.apple.contacts.Contact
            /// 联系人
            /// </summary>
            Z = 1,
            /// <summary>
            /// com.apple.contacts.Group
            /// 联系人分组
            /// </summary>
            DL = 2,
            /// <summary>
            /// com.apple.contacts.Email Address
            /// 电子邮箱
            /// </summary>
            LL = 3,
            /// <summary>
            /// com.apple.contacts.Phone Number
            /// 电话号码
            /// </summary>
            WL = 4,
            /// <summary>
            /// com.apple.contacts.Street Address
            /// 联系地址
            /// </summary>
            QL = 5,
            /// <summary>
            /// com.apple.contacts.Date
            /// 关键日期
            /// </summary>
            BL = 12,
            /// <summary>
            /// com.apple.contacts.IM
            /// 聊天终端
            /// </summary>
            VL = 13,
            /// <summary>
            /// com.apple.contacts.URL
            /// 相关链接
            /// </summary>
            OL = 22,
            /// <summary>
            /// com.apple.contacts.Related Name
            /// 关联联系人
            /// </summary>
            PL = 23,
            /// <summary>
            /// com.apple.calendars.Calendar
            /// 日历
            /// </summary>
            SL = 30,
            /// <summary>
            /// com.apple.calendars.Event
            /// 日历事件
            /// </summary>
            XL = 31,
            /// <summary>
            /// com.apple.calendars.DisplayAlarm
            /// 显示提醒
            /// </summary>
            NL = 32,
            /// <summary>
            /// com.apple.calendars.AudioAlarm
            /// 声音提醒
            /// </summary>
            IL = 33,
            /// <summary>
            /// com.apple.calendars.Recurrence
            /// 重复事件
            /// </summary>
            JL = 34
        }

        /// <summary>
        /// Exact, case-sensitive lookup. An unlisted name leaves the out value at default(JVV),
        /// which is JVV.I (0), so unknown names come back as JVV.I instead of throwing; a null name
        /// throws ArgumentNullException from the dictionary.
        /// </summary>
        public static JVV I(string recordTypeName)
        {
            JVV recordType;
            AVV.nameToRecordType.TryGetValue(recordTypeName, out recordType);
            return recordType;
        }

        /// <summary>
        /// Reads the entity name stored under fg in the record value (empty when absent) and
        /// compares it with every known name, ignoring case. A name that differs only in letter
        /// case therefore resolves here, while the string overload returns JVV.I for it.
        /// </summary>
        public static JVV I(KeyValuePair<string, object> record)
        {
            string recordType = PTV.I(record.Value).OL(AVV.fg, string.Empty);
            foreach (KeyValuePair<JVV, string> current in AVV.recordTypeToName)
            {
                bool flag = current.Value.Equals(recordType, StringComparison.OrdinalIgnoreCase);
                if (flag)
                {
                    return current.Key;
                }
            }
            return JVV.I;
        }

        /// <summary>
        /// Returns null for any value without a table entry, including JVV.I; TVV.WL stores that
        /// null as the entity name.
        /// </summary>
        public static string Z(JVV recordType)
        {
            string result;
            AVV.recordTypeToName.TryGetValue(recordType, out result);
            return result;
        }

        /// <summary>
        /// 将记录类型代码转换为记录数据的类型
        /// </summary>
        /// <param name="recordType">记录类型名称</param>
        /// <returns></returns>
        public static Type I(JVV recordType)
        {
            // Returns null for JVV.I or for any integer cast to JVV that has no entry; abt treats
            // that null as an unknown type.
            Type result;
            AVV.recordTypeToDataType.TryGetValue(recordType, out result);
            return result;
        }

        /// <summary>
        /// Chains the two case-sensitive lookups. An unknown name becomes JVV.I and then a null
        /// Type, so abs returns null instead of throwing, except when the name is null.
        /// </summary>
        public static Type abs(string recordTypeName)
        {
            return AVV.I(AVV.I(recordTypeName));
        }

        /// <summary>
        /// Deserializes into T itself rather than into the class registered for the record's entity
        /// name.
        /// </summary>
        public static T I<T>(KeyValuePair<string, object> record) where T : MVV
        {
            return AVV.I<T>(record, typeof(T));
        }

        /// <summary>
        /// WMX deserializes the value (after PTV.I) into dataType and the result is cast to T, so a
        /// dataType that does not produce a T throws InvalidCastException.
        /// </summary>
        public static T I<T>(KeyValuePair<string, object> record, Type dataType) where T : MVV
        {
            WMX ser = new WMX();
            T result = (T)((object)ser.I(PTV.I(record.Value), dataType));
            // The dictionary key becomes the record's Z. On TVV-based records this assignment also
            // runs ParseKey, which refreshes the index fm from the key.
            result.Z = record.Key;
            return result;
        }

        /// <summary>
        /// Works like the generic overload, but passes the deserialized object to UHV.I instead of
        /// casting it, and returns the result as MVV.
        /// </summary>
        public static MVV I(KeyValuePair<string, object> record, Type dataType)
        {
            WMX ser = new WMX();
            MVV result = UHV.I((object)ser.I(PTV.I(record.Value), dataType));
            result.Z = record.Key;
            return result;
        }

        /// <summary>
        /// Picks the data class from the record's own entity name. For example, an entity name
        /// equal to fh resolves to JVV.Z and then to the type from DZV.I(). A missing, empty or
        /// case-mismatched name yields a null Type, and the method then returns null.
        /// </summary>
        public static MVV abt(KeyValuePair<string, object> record)
        {
            string readType = PTV.I(record.Value).OL(AVV.fg, string.Empty);
            Type readDataType = AVV.abs(readType);
            bool flag = readDataType != null;
            MVV result;
            if (flag)
            {
                result = AVV.I(record, readDataType);
            }
            else
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Converts data through UHV.I and then defers to the action switch below.
        /// </summary>
        public static KeyValuePair<string, object> I(RKQ action, object data, JVV recordType)
        {
            return AVV.I(action, UHV.I(data), recordType);
        }

        /// <summary>
        /// The cast to object selects the overload above, so change.QT also passes through UHV.I
        /// before reaching the action switch.
        /// </summary>
        public static KeyValuePair<string, object> I(IKQ change, JVV recordType)
        {
            return AVV.I(change.WY, (object)change.QT, recordType);
        }

        /// <summary>
        /// Mutates the record. WL is set first so that, on TVV-based records, the entity name the
        /// serializer writes matches recordType, because the WL setter rewrites entityName. The
        /// pair's key is Z, which is the stored key or, when that is empty, FormatKey().
        /// </summary>
        public static KeyValuePair<string, object> I(MVV record, JVV recordType)
        {
            WMX ser = new WMX();
            FRX data = new FRX();
            record.WL = recordType;
            ser.Z(data, (object)record);
            return new KeyValuePair<string, object>(record.Z, data);
        }

        /// <summary>
        /// Actions 2, 4 and 16 produce the serialized record. Action 8 pairs the record's key with
        /// the literal string "Checkpoint" instead of data. Any other value returns whatever CHV.I
        /// leaves in the default pair.
        /// </summary>
        public static KeyValuePair<string, object> I(RKQ action, MVV record, JVV recordType)
        {
            KeyValuePair<string, object> result = default(KeyValuePair<string, object>);
            switch (action)
            {
                case (RKQ)2:
                case (RKQ)4:
                case (RKQ)16:
                    return AVV.I(record, recordType);
                case (RKQ)8:
                    return new KeyValuePair<string, object>(record.Z, "Checkpoint");
                default:
                    CHV.I(ref result);
                    return result;
            }
        }
    }
}
