/*
 * Maps PropertyLabelId values to and from two label vocabularies. The first joins preset labels
 * (lowercase names, some with spaces) with user labels (stored exactly as written) into one
 * string-to-id table used by GetLabelId. GetLabelName checks the preset table before the user
 * table. The second vocabulary is a separate table of capitalized names without spaces, and only
 * DBGetLabelId reads its reverse table. All tables are built once in the static constructor.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    internal static class PropertyLabelMapping
    {
        /// <summary>
        /// IsPreset returns true exactly for the ids in this table.
        /// </summary>
        static Dictionary<PropertyLabelId, String> presetLabelTypes;

        static Dictionary<PropertyLabelId, String> userLabelTypes;

        static Dictionary<String, PropertyLabelId> string2LabelType;

        static Dictionary<PropertyLabelId, String> db_labelType2String;
        static Dictionary<String, PropertyLabelId> db_string2LabelType;

        static PropertyLabelMapping()
        {
            presetLabelTypes = new Dictionary<PropertyLabelId, String>();
            userLabelTypes = new Dictionary<PropertyLabelId, string>();
            string2LabelType = new Dictionary<String, PropertyLabelId>();

            // for db_string
            db_labelType2String = new Dictionary<PropertyLabelId, String>();
            db_string2LabelType = new Dictionary<String, PropertyLabelId>();

            presetLabelTypes.Add(PropertyLabelId.Other, "other");
            presetLabelTypes.Add(PropertyLabelId.Home, "home");
            presetLabelTypes.Add(PropertyLabelId.Work, "work");
            presetLabelTypes.Add(PropertyLabelId.Mobile, "mobile");
            presetLabelTypes.Add(PropertyLabelId.Main, "main");
            presetLabelTypes.Add(PropertyLabelId.Homefax, "home fax");
            presetLabelTypes.Add(PropertyLabelId.Workfax, "work fax");
            presetLabelTypes.Add(PropertyLabelId.Pager, "pager");
            presetLabelTypes.Add(PropertyLabelId.HomePage, "home page");
            presetLabelTypes.Add(PropertyLabelId.Anniversary, "anniversary");

            userLabelTypes.Add(PropertyLabelId.iPhone, "iPhone");
            userLabelTypes.Add(PropertyLabelId.Otherfax, "_$!<OtherFAX>!$_");
            userLabelTypes.Add(PropertyLabelId.AssistantPhone, "_$!<AssistantPhone>!$_");
            userLabelTypes.Add(PropertyLabelId.Radio, "Radio");

            // Preset and user strings share one key space, so a string present in both tables
            // would make Add throw and fail the type's initialization.
            foreach (KeyValuePair<PropertyLabelId, String> pair in presetLabelTypes)
            {
                string2LabelType.Add(pair.Value, pair.Key);
            }
            foreach (KeyValuePair<PropertyLabelId, String> pair in userLabelTypes)
            {
                string2LabelType.Add(pair.Value, pair.Key);
            }

            // db_string2LabelType
            db_labelType2String.Add(PropertyLabelId.Other, "Other");
            db_labelType2String.Add(PropertyLabelId.Home, "Home");
            db_labelType2String.Add(PropertyLabelId.Work, "Work");
            db_labelType2String.Add(PropertyLabelId.Mobile, "Mobile");
            db_labelType2String.Add(PropertyLabelId.Main, "Main");
            db_labelType2String.Add(PropertyLabelId.Homefax, "HomeFAX");
            db_labelType2String.Add(PropertyLabelId.Workfax, "WorkFAX");
            db_labelType2String.Add(PropertyLabelId.Otherfax, "OtherFAX");
            db_labelType2String.Add(PropertyLabelId.Pager, "Pager");
            db_labelType2String.Add(PropertyLabelId.HomePage, "HomePage");
            db_labelType2String.Add(PropertyLabelId.Anniversary, "Anniversary");
            db_labelType2String.Add(PropertyLabelId.AssistantPhone, "AssistantPhone");
            db_labelType2String.Add(PropertyLabelId.Radio, "Radio");

            // Inverts the db table. Its strings differ from the preset ones in case and spacing,
            // e.g. "HomeFAX" here versus "home fax" there.
            foreach (KeyValuePair<PropertyLabelId, String> pair in db_labelType2String)
                db_string2LabelType.Add(pair.Value, pair.Key);
        }

        /// <summary>
        /// Performs an exact, case-sensitive lookup. A null type makes Dictionary.TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public static PropertyLabelId GetLabelId(String type)
        {
            return GetLabelId(type, false);
        }

        /// <summary>
        /// With ignoreCase, the method scans every pair and compares them ordinally while ignoring
        /// case, so "Home Fax" finds Homefax. Without ignoreCase, "Home Fax" gives Unknown. A null
        /// type returns Unknown in the scan.
        /// </summary>
        public static PropertyLabelId GetLabelId(String type, bool ignoreCase)
        {
            PropertyLabelId labelType;
            if (ignoreCase)
            {
                foreach(KeyValuePair<String, PropertyLabelId> pair in string2LabelType)
                {
                    if(String.Equals(pair.Key, type, StringComparison.OrdinalIgnoreCase))
                    {
                        return pair.Value;
                    }
                }
            }
            else 
            {
                if (string2LabelType.TryGetValue(type, out labelType))
                {
                    return labelType;
                }
            }

            return PropertyLabelId.Unknown;
        }

        /// <summary>
        /// Falls back to Other, not Unknown, for an unlisted string. Labels that have no db string,
        /// such as "iPhone", therefore come back as Other.
        /// </summary>
        public static PropertyLabelId DBGetLabelId(String type)
        {
            PropertyLabelId labelType;
            if (db_string2LabelType.TryGetValue(type, out labelType))
            {
                return labelType;
            }

            return PropertyLabelId.Other;
        }

        /// <summary>
        /// Returns the preset string first, then the user string. Any id in neither table, such as
        /// Unknown or an IM label, gets "other".
        /// </summary>
        public static String GetLabelName(PropertyLabelId type)
        {
            if (presetLabelTypes.TryGetValue(type, out string labelName))
            {
                return labelName;
            }

            if (userLabelTypes.TryGetValue(type, out labelName))
            { 
                return labelName;
            }

            return presetLabelTypes[PropertyLabelId.Other];
        }

        public static bool IsPreset(PropertyLabelId value)
        {
            return presetLabelTypes.ContainsKey(value);
        }
    }
}
