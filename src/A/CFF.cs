/*
 * Converts between BFF values and service strings using five static dictionaries that only the
 * static constructor writes. Ten social services each have a name and a label, and the label table
 * adds four further types. Lookups from a string to a type give BFF.I for empty input. Lookups
 * from a type to a string give null for a type with no entry, except CB, which falls back to
 * BFF.Z's string. WEF.DB calls BB, CB and Z to expand a stored code, and WEF.OnDeserialization
 * calls I, BB and Z to rebuild it.
 */
namespace A {
    using System.Collections.Generic;
    
    
    internal static class CFF {
        
        private static Dictionary<string, BFF> servicesByName;
        
        private static Dictionary<BFF, string> serviceNames;
        
        /// <summary>
        /// Holds the same ten pairs as serviceNames, but AB reads this table and Z reads the other,
        /// so editing only one makes them differ.
        /// </summary>
        private static Dictionary<BFF, string> serviceLabels;
        
        /// <summary>
        /// Built by inverting every pair of typeLabels; since Dictionary.Add throws on a repeated
        /// key, two types sharing a label would make the static constructor fail.
        /// </summary>
        private static Dictionary<string, BFF> typesByLabel;
        
        /// <summary>
        /// Adds entries for email, GoogleVoice, iPhoneFree and skype to the ten services, so BB and
        /// CB cover those types as well.
        /// </summary>
        private static Dictionary<BFF, string> typeLabels;
        
        static CFF() {
            Dictionary<string, BFF> byName = new Dictionary<string, BFF>();
            CFF.servicesByName = byName;
            Dictionary<BFF, string> names = new Dictionary<BFF, string>();
            CFF.serviceNames = names;
            Dictionary<BFF, string> labels = new Dictionary<BFF, string>();
            CFF.serviceLabels = labels;
            Dictionary<string, BFF> byLabel = new Dictionary<string, BFF>();
            CFF.typesByLabel = byLabel;
            Dictionary<BFF, string> types = new Dictionary<BFF, string>();
            CFF.typeLabels = types;
            byName.Add("facebook", BFF.OB);
            byName.Add("twitter", BFF.PB);
            byName.Add("linkedin", BFF.QB);
            byName.Add("yozm", BFF.RB);
            byName.Add("tiwtter", BFF.VB);
            byName.Add("gq", BFF.WB);
            byName.Add("yy", BFF.UB);
            byName.Add("qzone", BFF.TB);
            byName.Add("wechat", BFF.XB);
            byName.Add("weibo", BFF.SB);
            names.Add(BFF.OB, "facebook");
            names.Add(BFF.PB, "twitter");
            names.Add(BFF.QB, "linkedin");
            names.Add(BFF.RB, "yozm");
            names.Add(BFF.VB, "tiwtter");
            names.Add(BFF.WB, "gq");
            names.Add(BFF.UB, "yy");
            names.Add(BFF.TB, "qzone");
            names.Add(BFF.XB, "wechat");
            names.Add(BFF.SB, "weibo");
            labels.Add(BFF.OB, "facebook");
            labels.Add(BFF.PB, "twitter");
            labels.Add(BFF.QB, "linkedin");
            labels.Add(BFF.RB, "yozm");
            labels.Add(BFF.VB, "tiwtter");
            labels.Add(BFF.WB, "gq");
            labels.Add(BFF.XB, "wechat");
            labels.Add(BFF.SB, "weibo");
            labels.Add(BFF.UB, "yy");
            labels.Add(BFF.TB, "qzone");
            types.Add(BFF.Z, "email");
            types.Add(BFF.AB, "GoogleVoice");
            types.Add(BFF.BB, "iPhoneFree");
            types.Add(BFF.OB, "facebook");
            types.Add(BFF.PB, "twitter");
            types.Add(BFF.QB, "linkedin");
            types.Add(BFF.RB, "yozm");
            types.Add(BFF.UB, "yy");
            types.Add(BFF.SB, "weibo");
            types.Add(BFF.TB, "qzone");
            types.Add(BFF.VB, "tiwtter");
            types.Add(BFF.WB, "gq");
            types.Add(BFF.XB, "wechat");
            types.Add(BFF.YB, "skype");
            System.Collections.Generic.KeyValuePair<BFF, string> entry;
            using (System.Collections.Generic.Dictionary<BFF, string>.Enumerator enumerator = CFF.typeLabels.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    entry = enumerator.Current;
                    byLabel.Add(entry.Value, entry.Key);
                }
            }
        }
        
        /// <summary>
        /// Null or empty input returns BFF.I without any lookup, and a name with no match after
        /// SUK.Z also returns BFF.I.
        /// </summary>
        public static BFF I(string name) {
            if (!string.IsNullOrEmpty(name)) {
                BFF serviceType;
                if (CFF.servicesByName.TryGetValue(SUK.Z(name), out serviceType)) {
                    return serviceType;
                }
            }
            return BFF.I;
        }
        
        /// <summary>
        /// Returns null for a type without a service name, such as BFF.Z; WEF.DB then keeps the raw
        /// code text as the label.
        /// </summary>
        public static string Z(BFF serviceType) {
            string name;
            bool found = CFF.serviceNames.TryGetValue(serviceType, out name);
            return name;
        }
        
        public static string AB(BFF serviceType) {
            string label;
            bool found = CFF.serviceLabels.TryGetValue(serviceType, out label);
            return label;
        }
        
        /// <summary>
        /// The lookup is exact and case-sensitive; empty input returns BFF.I, but a non-empty label
        /// with no entry returns default(BFF), the enum's zero value.
        /// </summary>
        public static BFF BB(string label) {
            if (!string.IsNullOrEmpty(label)) {
                BFF serviceType;
                bool found = CFF.typesByLabel.TryGetValue(label, out serviceType);
                return serviceType;
            }
            return BFF.I;
        }
        
        /// <summary>
        /// Never returns null: a type with no entry gets BFF.Z's label, "email", while BFF.YB, for
        /// example, gives "skype".
        /// </summary>
        public static string CB(BFF serviceType) {
            string label;
            if (CFF.typeLabels.TryGetValue(serviceType, out label)) {
                return label;
            }
            return CFF.typeLabels[BFF.Z];
        }
    }
}
