/*
 * Maps BFF contact-field types to the name and the display label that UEF entries store and read
 * back. Ten primary types and four extra types each have a name, and the reverse lookup by name
 * covers both groups. I(BFF) reports membership in the primary group only, and UEF.DB uses that
 * test to decide between writing the type's own name and writing the email name with a custom
 * label. Failed label lookups fall back to BFF.Z, and failed name lookups fall back to BFF.I or to
 * the email name.
 */
namespace A {
    using System;
    using System.Collections.Generic;
    
    
    internal static class DFF {
        
        /// <summary>
        /// These are the primary types; I(BFF) returns true only for these ten keys.
        /// </summary>
        private static Dictionary<BFF, string> typeNames;
        
        /// <summary>
        /// These types resolve through the name lookup and through AB, but I(BFF) returns false for
        /// them, so UEF.DB stores them as a custom label under the email type.
        /// </summary>
        private static Dictionary<BFF, string> extraTypeNames;
        
        private static Dictionary<string, BFF> typesByName;
        
        private static Dictionary<BFF, string> typeLabels;
        
        private static Dictionary<string, BFF> typesByLabel;
        
        static DFF() {
            Dictionary<BFF, string> names = new Dictionary<BFF, string>();
            DFF.typeNames = names;
            Dictionary<BFF, string> extraNames = new Dictionary<BFF, string>();
            DFF.extraTypeNames = extraNames;
            Dictionary<string, BFF> byName = new Dictionary<string, BFF>();
            DFF.typesByName = byName;
            Dictionary<BFF, string> labels = new Dictionary<BFF, string>();
            DFF.typeLabels = labels;
            Dictionary<string, BFF> byLabel = new Dictionary<string, BFF>();
            DFF.typesByLabel = byLabel;
            names.Add(BFF.Z, "email");
            names.Add(BFF.AB, "GoogleVoice");
            names.Add(BFF.BB, "iPhoneFree");
            names.Add(BFF.CB, "iphone");
            names.Add(BFF.DB, "skype");
            names.Add(BFF.EB, "linkedin");
            names.Add(BFF.FB, "text");
            names.Add(BFF.HB, "vibeo");
            names.Add(BFF.IB, "viber");
            names.Add(BFF.JB, "whatsapp");
            extraNames.Add(BFF.LB, "googletalk");
            extraNames.Add(BFF.GB, "wechat");
            extraNames.Add(BFF.MB, "google+");
            extraNames.Add(BFF.NB, "qq");
            // Both name tables are merged into typesByName; Dictionary.Add throws on a repeated
            // name, so a name present in both tables would break the static constructor.
            System.Collections.Generic.KeyValuePair<BFF, string> nameEntry;
            using (System.Collections.Generic.Dictionary<BFF, string>.Enumerator nameEnumerator = DFF.typeNames.GetEnumerator()) {
                while (nameEnumerator.MoveNext()) {
                    nameEntry = nameEnumerator.Current;
                    byName.Add(nameEntry.Value, nameEntry.Key);
                }
            }
            System.Collections.Generic.KeyValuePair<BFF, string> extraEntry;
            using (System.Collections.Generic.Dictionary<BFF, string>.Enumerator extraEnumerator = DFF.extraTypeNames.GetEnumerator()) {
                while (extraEnumerator.MoveNext()) {
                    extraEntry = extraEnumerator.Current;
                    byName.Add(extraEntry.Value, extraEntry.Key);
                }
            }
            // BFF.LB has no display label, so Z can never return it.
            labels.Add(BFF.Z, "other");
            labels.Add(BFF.AB, "Google Voice");
            labels.Add(BFF.BB, "iPhone Free");
            labels.Add(BFF.CB, "iPhone");
            labels.Add(BFF.DB, "skype");
            labels.Add(BFF.EB, "web");
            labels.Add(BFF.FB, "text");
            labels.Add(BFF.GB, "微信");
            labels.Add(BFF.HB, "mobile");
            labels.Add(BFF.IB, "vibro");
            labels.Add(BFF.JB, "whatsapp");
            labels.Add(BFF.MB, "Google+");
            labels.Add(BFF.NB, "腾讯QQ");
            System.Collections.Generic.KeyValuePair<BFF, string> labelEntry;
            using (System.Collections.Generic.Dictionary<BFF, string>.Enumerator labelEnumerator = labels.GetEnumerator()) {
                while (labelEnumerator.MoveNext()) {
                    labelEntry = labelEnumerator.Current;
                    byLabel.Add(labelEntry.Value, labelEntry.Key);
                }
            }
        }
        
        public static BFF I(string name) {
            return DFF.I(name, false);
        }
        
        /// <summary>
        /// With ignoreCase, the table is scanned in order and the first ordinal case-insensitive
        /// match wins, and a null name matches nothing. Without it, the lookup is exact and a null
        /// name throws ArgumentNullException. For example, "WhatsApp" gives BFF.JB only when
        /// ignoreCase is true, and BFF.I otherwise.
        /// </summary>
        public static BFF I(string name, bool ignoreCase) {
            BFF type;
            if (ignoreCase) {

                System.Collections.Generic.KeyValuePair<string, BFF> entry;
                using (Dictionary<string, BFF>.Enumerator enumerator = DFF.typesByName.GetEnumerator()) {
                    while (enumerator.MoveNext()) {
                        entry = enumerator.Current;
                        if (string.Equals(entry.Key, name, StringComparison.OrdinalIgnoreCase)) {

                            return entry.Value;
                        }

                    }
                }
                return BFF.I;
            }
            if (DFF.typesByName.TryGetValue(name, out type)) {
                return type;
            }
            return BFF.I;
        }
        
        /// <summary>
        /// An unknown label maps to BFF.Z rather than BFF.I: "mobile" gives BFF.HB, while "home"
        /// gives BFF.Z.
        /// </summary>
        public static BFF Z(string label) {
            BFF type;
            if (DFF.typesByLabel.TryGetValue(label, out type)) {
                return type;
            }
            return BFF.Z;
        }
        
        /// <summary>
        /// Checks the primary names first, then the extra names, and otherwise returns "email"; for
        /// example, BFF.NB gives "qq".
        /// </summary>
        public static string AB(BFF type) {
            string name;
            if (DFF.typeNames.TryGetValue(type, out name)) {
                return name;
            }
            if (DFF.extraTypeNames.TryGetValue(type, out name)) {
                return name;
            }
            return DFF.typeNames[BFF.Z];
        }
        
        public static bool I(BFF type) {
            return DFF.typeNames.ContainsKey(type);
        }
    }
}
