/*
 * Maps instant-messaging service identifiers among three forms: service names, URL prefixes and
 * directory labels, each keyed by the QOV enum. The static constructor fills every table once and
 * derives labelToIm by inverting imToLabel; after that the lookup methods only read. When nothing
 * matches, each lookup returns QOV.I, null or a home fallback.
 */
using System.Collections.Generic;

namespace A
{
    internal static class BOV
    {
        #region IM终端服务比对
        /// <summary>
        /// 服务名称->服务类型枚举值
        /// </summary>
        private static Dictionary<string, QOV> serviceNameToIm = new Dictionary<string, QOV>();

        /// <summary>
        /// 服务类型枚举值->服务名称索引
        /// </summary>
        private static Dictionary<QOV, string> imToServiceName = new Dictionary<QOV, string>();

        /// <summary>
        /// 服务类型枚举值->服务前缀索引
        /// </summary>
        private static Dictionary<QOV, string> imToUrlPrefix = new Dictionary<QOV, string>();

        /// <summary>
        /// 服务目录标签->服务类型枚举值
        /// </summary>
        private static Dictionary<string, QOV> labelToIm = new Dictionary<string, QOV>();

        /// <summary>
        /// 服务类型枚举值->服务目录标签
        /// </summary>
        private static Dictionary<QOV, string> imToLabel = new Dictionary<QOV, string>();

        /// <summary>
        /// A duplicate key in any Add fails type initialization. Values may repeat in
        /// imToUrlPrefix, where two types share "xmpp:", because that table is never inverted.
        /// imToLabel values must stay unique because they become the keys of labelToIm.
        /// </summary>
        static BOV()
        {
            serviceNameToIm.Add("AIM", QOV.TL);
            serviceNameToIm.Add("MSN", QOV.HL);
            serviceNameToIm.Add("QQ", QOV.ZL);
            serviceNameToIm.Add("Google Talk", QOV.GL);
            serviceNameToIm.Add("jabber", QOV.YL);
            serviceNameToIm.Add("ICQ", QOV.KL);
            serviceNameToIm.Add("Yahoo", QOV.FL);
            serviceNameToIm.Add("skype", QOV.UL);
            serviceNameToIm.Add("阿里旺旺", QOV.EL);
            serviceNameToIm.Add("WeChat", QOV.DW);

            #region imToServiceName
            imToServiceName.Add(QOV.TL, "AIM");
            imToServiceName.Add(QOV.HL, "MSN");
            imToServiceName.Add(QOV.ZL, "QQ");
            imToServiceName.Add(QOV.GL, "Google Talk");
            imToServiceName.Add(QOV.YL, "jabber");
            imToServiceName.Add(QOV.KL, "ICQ");
            imToServiceName.Add(QOV.FL, "Yahoo");
            imToServiceName.Add(QOV.UL, "skype");
            imToServiceName.Add(QOV.EL, "阿里旺旺");
            imToServiceName.Add(QOV.DW, "WeChat");
            #endregion

            #region imToUrlPrefix
            imToUrlPrefix.Add(QOV.TL, "aim");
            imToUrlPrefix.Add(QOV.HL, "msn");
            imToUrlPrefix.Add(QOV.ZL, "qq");
            imToUrlPrefix.Add(QOV.GL, "xmpp:");
            imToUrlPrefix.Add(QOV.FL, "ymsgr");
            imToUrlPrefix.Add(QOV.UL, "skype");
            imToUrlPrefix.Add(QOV.DW, "weixin");
            imToUrlPrefix.Add(QOV.YL, "xmpp:");
            imToUrlPrefix.Add(QOV.KL, "googletalk");
            imToUrlPrefix.Add(QOV.EL, "aliim");
            #endregion

            #region imToLabel
            // Unlike the service tables, this one also holds the generic home, work and other
            // entries and QOV.LW. Those labels therefore resolve to a type even though Z has no
            // service name for them.
            imToLabel.Add(QOV.Z, "home");
            imToLabel.Add(QOV.DL, "work");
            imToLabel.Add(QOV.LL, "other");
            imToLabel.Add(QOV.TL, "aim");
            imToLabel.Add(QOV.HL, "msn");
            imToLabel.Add(QOV.ZL, "qq");
            imToLabel.Add(QOV.GL, "xmpp");
            imToLabel.Add(QOV.KL, "googletalk");
            imToLabel.Add(QOV.YL, "xmpp:");
            imToLabel.Add(QOV.FL, "ymsgr");
            imToLabel.Add(QOV.UL, "skype");
            imToLabel.Add(QOV.EL, "aliim");
            imToLabel.Add(QOV.DW, "weixin");
            imToLabel.Add(QOV.LW, "fetion");
            #endregion

            foreach (var kvp in imToLabel)
            {
                labelToIm.Add(kvp.Value, kvp.Key);
            }
        }

        /// <summary>
        /// 获取IM终端提供者枚举值
        /// </summary>
        /// <param name="value">服务名称</param>
        /// <returns>IM终端枚举</returns>
        public static QOV I(string value)
        {
            QOV rawType;

            // Null or empty input returns QOV.I. Otherwise the value goes through EKN.Z before an
            // exact, case-sensitive match against the service-name table.
            if (!string.IsNullOrEmpty((value)))
            {
                if (serviceNameToIm.TryGetValue(EKN.Z(value), out rawType))
                {
                    return rawType;
                }
            }

            return QOV.I;
        }

        /// <summary>
        /// 获取IM终端提供者服务名称
        /// </summary>
        /// <param name="value">IM终端枚举</param>
        /// <returns>IM终端提供者名称</returns>
        public static string Z(QOV value)
        {
            // Returns null for any type without a service name, including the generic home, work
            // and other types and QOV.LW.
            if (imToServiceName.TryGetValue(value, out var num))
            {
                return num;
            }

            return null;
        }

        /// <summary>
        /// 获取 IM终端提供者服务名称的主 URL地址前缀
        /// </summary>
        /// <param name="value">IM终端枚举</param>
        /// <returns>IM终端提供者服务名称的主 URL地址前缀</returns>
        public static string DL(QOV value)
        {
            // Returns null for unlisted types such as the generic home, work and other.
            if (imToUrlPrefix.TryGetValue(value, out var num))
            {
                return num;
            }

            return null;
        }

        /// <summary>
        /// 通过全字匹配直接搜索服务类型
        /// </summary>
        /// <param name="value">待搜索字符串</param>
        /// <returns>已搜索到的服务类型</returns>
        public static QOV LL(string value)
        {
            QOV rawType;

            // Exact, case-sensitive label match with no EKN.Z step, unlike I; "xmpp" and "xmpp:"
            // are separate keys that map to different types.
            if (!string.IsNullOrEmpty((value)))
            {
                if (labelToIm.TryGetValue(value, out rawType))
                {
                    return rawType;
                }
            }

            return QOV.I;
        }

        /// <summary>
        /// 通过服务类型取得服务目录所属标签
        /// </summary>
        /// <param name="value">服务类型</param>
        /// <returns>服务目录所属标签</returns>
        public static string WL(QOV value)
        {
            if (imToLabel.TryGetValue(value, out var num))
            {
                return num;
            }

            // Never returns null: any type without a label, QOV.I included, gets the home label.
            return imToLabel[QOV.Z];
        }
        #endregion
    }
}
