/*
 * Translates between PropertyLabelId values and two sets of strings. Lowercase instant-messaging
 * service names are used by GetLabelType and GetIMService. Label strings are used by GetLabelId
 * and GetLabelName. All tables are filled once in the static constructor and are only read
 * afterwards. Lookups that miss return Unknown, null or the "other" label, depending on the
 * method.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    static class IMServiceMapping
    {
        // iPhone 'service' -> PropertyLabel
        static Dictionary<String, PropertyLabelId> service2LabelType;

        // PropertyLabel -> iPhone 'service'
        static Dictionary<PropertyLabelId, String> LabelType2Service;

        // PropertyLabel -> label name
        static Dictionary<PropertyLabelId, String> LabelType2LabelName;

        /// <summary>
        /// Maps label strings to ids and is filled in the static constructor by inverting
        /// labelType2String. That table covers the IM services and also Other, Home, Work and IM.
        /// </summary>
        static Dictionary<string, PropertyLabelId> string2LabelType = new Dictionary<string, PropertyLabelId>();
        static Dictionary<PropertyLabelId, string> labelType2String = new Dictionary<PropertyLabelId, string>();

        /// <summary>
        /// Runs once before the class is first used. Dictionary.Add throws on a duplicate key,
        /// which here would fail the whole type's initialization.
        /// </summary>
        static IMServiceMapping()
        {
            service2LabelType = new Dictionary<string, PropertyLabelId>();
            LabelType2Service = new Dictionary<PropertyLabelId, string>();
            LabelType2LabelName = new Dictionary<PropertyLabelId, string>();

            service2LabelType.Add("aim", PropertyLabelId.AIM);
            service2LabelType.Add("msn", PropertyLabelId.MSN);
            service2LabelType.Add("yahoo", PropertyLabelId.Yahoo);
            service2LabelType.Add("icq", PropertyLabelId.ICQ);
            service2LabelType.Add("googletalk", PropertyLabelId.GoogleTalk);
            service2LabelType.Add("facebook", PropertyLabelId.Facebook);
            service2LabelType.Add("skype", PropertyLabelId.Skype);
            service2LabelType.Add("qq", PropertyLabelId.QQ);
            service2LabelType.Add("gadugadu", PropertyLabelId.Gadu);
            service2LabelType.Add("jabber", PropertyLabelId.Jabber);

            LabelType2Service.Add(PropertyLabelId.AIM, "aim");
            LabelType2Service.Add(PropertyLabelId.MSN, "msn");
            LabelType2Service.Add(PropertyLabelId.Yahoo, "yahoo");
            LabelType2Service.Add(PropertyLabelId.ICQ, "icq");
            LabelType2Service.Add(PropertyLabelId.GoogleTalk, "googletalk");
            LabelType2Service.Add(PropertyLabelId.Facebook, "facebook");
            LabelType2Service.Add(PropertyLabelId.Skype, "skype");
            LabelType2Service.Add(PropertyLabelId.QQ, "qq");
            LabelType2Service.Add(PropertyLabelId.Gadu, "gadugadu");
            LabelType2Service.Add(PropertyLabelId.Jabber, "jabber");

            LabelType2LabelName.Add(PropertyLabelId.AIM, "AIM");
            LabelType2LabelName.Add(PropertyLabelId.MSN, "MSN");
            LabelType2LabelName.Add(PropertyLabelId.Yahoo, "Yahoo");
            LabelType2LabelName.Add(PropertyLabelId.ICQ, "ICO");
            LabelType2LabelName.Add(PropertyLabelId.GoogleTalk, "GoogleTalk");
            LabelType2LabelName.Add(PropertyLabelId.Facebook, "Facebook");
            LabelType2LabelName.Add(PropertyLabelId.Gadu, "GaduGadu");
            LabelType2LabelName.Add(PropertyLabelId.Jabber, "Jabber");
            LabelType2LabelName.Add(PropertyLabelId.Skype, "Skype");
            LabelType2LabelName.Add(PropertyLabelId.QQ, "QQ");

            labelType2String.Add(PropertyLabelId.Other, "other");
            labelType2String.Add(PropertyLabelId.Home, "home");
            labelType2String.Add(PropertyLabelId.Work, "work");
            labelType2String.Add(PropertyLabelId.AIM, "AIM");
            labelType2String.Add(PropertyLabelId.MSN, "MSN");
            labelType2String.Add(PropertyLabelId.Yahoo, "Yahoo");
            labelType2String.Add(PropertyLabelId.ICQ, "ICQ");
            labelType2String.Add(PropertyLabelId.Skype, "Skype");
            labelType2String.Add(PropertyLabelId.Jabber, "Jabber");
            labelType2String.Add(PropertyLabelId.QQ, "QQ");
            labelType2String.Add(PropertyLabelId.GoogleTalk, "GoogleTalk");
            labelType2String.Add(PropertyLabelId.Facebook, "Facebook");
            labelType2String.Add(PropertyLabelId.Gadu, "GaduGadu");
            labelType2String.Add(PropertyLabelId.IM, "IM");

            // Each label string in labelType2String must be unique, since it becomes a key here.
            foreach (KeyValuePair<PropertyLabelId, string> pair in labelType2String)
            {
                string2LabelType.Add(pair.Value, pair.Key);
            }
        }

        /// <summary>
        /// Matches case-insensitively by lowercasing the input first: "Skype" becomes "skype" and
        /// yields Skype. Null, empty or unlisted services give Unknown.
        /// </summary>
        public static PropertyLabelId GetLabelType(String service)
        {
            PropertyLabelId labelType;
            if (!String.IsNullOrEmpty(service) && service2LabelType.TryGetValue(System.StringUtils.SafeToLower(service), out labelType))
            {
                return labelType;
            }

            return PropertyLabelId.Unknown;
        }

        /// <summary>
        /// Returns the lowercase service name for an IM label, e.g. GoogleTalk gives "googletalk".
        /// Labels without a service, such as Home, give null.
        /// </summary>
        public static String GetIMService(PropertyLabelId labelType)
        {
            String service;
            if (LabelType2Service.TryGetValue(labelType, out service))
                return service;

            return null;
        }

        /// <summary>
        /// Returns the display name from LabelType2LabelName, or null for any label outside the ten
        /// IM services listed there.
        /// </summary>
        public static String GetLabel(PropertyLabelId labelType)
        {
            String label;
            if (LabelType2LabelName.TryGetValue(labelType, out label))
                return label;

            return null;
        }

        /// <summary>
        /// Unlike GetLabelType, the match here is exact and case-sensitive: "AIM" gives AIM but
        /// "aim" gives Unknown. Null or empty input also gives Unknown.
        /// </summary>
        public static PropertyLabelId GetLabelId(string type)
        {
            PropertyLabelId labelType;
            if (!String.IsNullOrEmpty(type) && string2LabelType.TryGetValue(type, out labelType))
            {
                return labelType;
            }

            return PropertyLabelId.Unknown;
        }

        /// <summary>
        /// Never returns null. A label not in labelType2String, such as Unknown, falls back to the
        /// string stored for Other, which is "other".
        /// </summary>
        public static string GetLabelName(PropertyLabelId type)
        {
            if (labelType2String.TryGetValue(type, out string value))
            {
                return value;
            }

            // default
            return labelType2String[PropertyLabelId.Other];
        }
    }
}
