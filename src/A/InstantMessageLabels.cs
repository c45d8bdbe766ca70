/*
 * Converts between instant-messaging service names, label texts and UPF codes, with all tables
 * filled once in the static constructor. servicesByName and namesByService pair each of ten
 * lowercase service names with a code. labelTexts holds those same names as texts alongside
 * general and phone label texts, with a reverse map for lookups. Lookups return UPF.I or null on a
 * miss, while GetLabelText falls back to the UPF.Z text. ContactRecord.MessagingAccount uses these
 * to fill its service, type and label fields.
 */
using System.Collections.Generic;

namespace A
{
    internal static class InstantMessageLabels
    {
        /// <summary>
        /// Keys are all lowercase and lookups are exact, so GetServiceType matches only when CVK.Z
        /// yields one of these strings.
        /// </summary>
        private static Dictionary<string, UPF> servicesByName;

        private static Dictionary<UPF, string> namesByService;

        private static Dictionary<UPF, string> serviceLabels;

        private static Dictionary<string, UPF> labelTypesByText;

        private static Dictionary<UPF, string> labelTexts;

        static InstantMessageLabels()
        {
            servicesByName = new Dictionary<string, UPF>();
            namesByService = new Dictionary<UPF, string>();
            serviceLabels = new Dictionary<UPF, string>();
            labelTypesByText = new Dictionary<string, UPF>();
            labelTexts = new Dictionary<UPF, string>();
            servicesByName.Add("aim", UPF.OB);
            servicesByName.Add("googletalk", UPF.PB);
            servicesByName.Add("icq", UPF.QB);
            servicesByName.Add("irc", UPF.RB);
            servicesByName.Add("jabber", UPF.VB);
            servicesByName.Add("msn", UPF.WB);
            servicesByName.Add("skype", UPF.UB);
            servicesByName.Add("wechat", UPF.TB);
            servicesByName.Add("yahoo", UPF.XB);
            servicesByName.Add("yxvoip", UPF.SB);
            namesByService.Add(UPF.OB, "aim");
            namesByService.Add(UPF.PB, "googletalk");
            namesByService.Add(UPF.QB, "icq");
            namesByService.Add(UPF.RB, "irc");
            namesByService.Add(UPF.VB, "jabber");
            namesByService.Add(UPF.WB, "msn");
            namesByService.Add(UPF.UB, "skype");
            namesByService.Add(UPF.TB, "wechat");
            namesByService.Add(UPF.XB, "yahoo");
            namesByService.Add(UPF.SB, "yxvoip");
            serviceLabels.Add(UPF.OB, "aim");
            serviceLabels.Add(UPF.PB, "googletalk");
            serviceLabels.Add(UPF.QB, "icq");
            serviceLabels.Add(UPF.RB, "aim");
            serviceLabels.Add(UPF.VB, "jabber");
            serviceLabels.Add(UPF.WB, "msn");
            serviceLabels.Add(UPF.XB, "yahoo");
            serviceLabels.Add(UPF.SB, "yxvoip");
            serviceLabels.Add(UPF.UB, "skype");
            serviceLabels.Add(UPF.TB, "wechat");
            // Besides the service names, the texts for UPF.Z, UPF.AB, UPF.BB and the phone codes
            // repeat those in ContactLabels. GetLabelType here can therefore return those codes
            // too, and MessagingAccount.DB then switches on them.
            labelTexts.Add(UPF.Z, "具体");
            labelTexts.Add(UPF.AB, "公司");
            labelTexts.Add(UPF.BB, "常用");
            labelTexts.Add(UPF.OB, "aim");
            labelTexts.Add(UPF.PB, "googletalk");
            labelTexts.Add(UPF.QB, "icq");
            labelTexts.Add(UPF.RB, "irc");
            labelTexts.Add(UPF.UB, "skype");
            labelTexts.Add(UPF.SB, "yxvoip");
            labelTexts.Add(UPF.TB, "wechat");
            labelTexts.Add(UPF.VB, "jabber");
            labelTexts.Add(UPF.WB, "msn");
            labelTexts.Add(UPF.XB, "yahoo");
            // UPF.YB shares its text with UPF.GC, UPF.NC with UPF.OC, and UPF.JC with UPF.RC, so
            // the reverse map holds one code for each of those texts.
            labelTexts.Add(UPF.YB, "其他");
            labelTexts.Add(UPF.GC, "其他");
            labelTexts.Add(UPF.HC, "分机");
            labelTexts.Add(UPF.IC, "主要");
            labelTexts.Add(UPF.JC, "住宅");
            labelTexts.Add(UPF.LC, "传真(工作)");
            labelTexts.Add(UPF.MC, "传真(住宅)");
			labelTexts.Add(UPF.NC, "工作");
			labelTexts.Add(UPF.OC, "工作");
			labelTexts.Add(UPF.PC, "征呼机");
			labelTexts.Add(UPF.QC, "手机");
			labelTexts.Add(UPF.RC, "住宅");
            // When a text appears more than once in labelTexts, the reverse map keeps the first
            // code added for it.
            foreach (KeyValuePair<UPF, string> item in labelTexts)
            {
                if (!labelTypesByText.ContainsKey(item.Value))
                {
                    labelTypesByText.Add(item.Value, item.Key);
                }
            }
        }

        /// <summary>
        /// A null or empty name returns UPF.I without calling CVK.Z.
        /// </summary>
        public static UPF GetServiceType(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                string key2 = CVK.Z(key);
                UPF value;
                if (servicesByName.TryGetValue(key2, out value))
                {
                    return value;
                }
            }

            return UPF.I;
        }

        /// <summary>
        /// Returns null for any code outside the ten services, such as UPF.Z or UPF.YB.
        /// </summary>
        public static string GetServiceName(UPF key)
        {
            string value;
            if (namesByService.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }

        public static string GetServiceLabel(UPF key)
        {
            string value;
            if (serviceLabels.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Unlike ContactLabels.GetLabelType, a null or empty text returns UPF.I instead of
        /// reaching the dictionary. Matching is exact and case-sensitive, so "Skype" does not match
        /// "skype".
        /// </summary>
        public static UPF GetLabelType(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                UPF value;
                if (labelTypesByText.TryGetValue(key, out value))
                {
                    return value;
                }
            }

            return UPF.I;
        }

        /// <summary>
        /// There is no custom table here, so a code such as UPF.MB falls back to the UPF.Z text.
        /// </summary>
        public static string GetLabelText(UPF type)
        {
            string value;
            if (labelTexts.TryGetValue(type, out value))
            {
                return value;
            }

            return labelTexts[UPF.Z];
        }
    }
}
