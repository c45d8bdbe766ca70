/*
 * Converts between phone-number label strings, display names and QOV types. The static constructor
 * builds a standard label table and an extra one, merges both into labelToType, and inverts a
 * separate capitalized display-name table into displayNameToType. When nothing matches, lookups
 * return QOV.I or fall back to the home type or label.
 */
using System;
using System.Collections.Generic;

namespace A
{
    /// <summary>
    /// 联系人号码标签
    /// </summary>
    internal static class VOV
    {
        #region 电话号码标签类型
        /// <summary>
        /// 电话分类方格静态服务列表
        /// </summary>
        private static Dictionary<QOV, string> typeToLabel = new Dictionary<QOV, string>();

        /// <summary>
        /// 分机分类方格静态服务列表
        /// </summary>
        private static Dictionary<QOV, string> extraTypeToLabel = new Dictionary<QOV, string>();

        /// <summary>
        /// 电话号码标签类型索引
        /// </summary>
        private static Dictionary<string, QOV> labelToType = new Dictionary<string, QOV>();

        /// <summary>
        /// 电话号码标签类型索引
        /// </summary>
        private static Dictionary<QOV, string> typeToDisplayName = new Dictionary<QOV, string>();

        /// <summary>
        /// 电话号码标签类型索引
        /// </summary>
        private static Dictionary<string, QOV> displayNameToType = new Dictionary<string, QOV>();

        static VOV()
        {
            typeToLabel.Add(QOV.Z, "home");
            typeToLabel.Add(QOV.DL, "work");
            typeToLabel.Add(QOV.LL, "other");
            typeToLabel.Add(QOV.WL, "main");
            typeToLabel.Add(QOV.QL, "house");
            typeToLabel.Add(QOV.BL, "office");
            typeToLabel.Add(QOV.VL, "company");
            typeToLabel.Add(QOV.PL, "mobile");
            typeToLabel.Add(QOV.SL, "accessory");
            typeToLabel.Add(QOV.XL, "extension");

            // Extra labels are kept apart from the standard ten so that I(QOV) reports them as
            // non-standard, yet they still resolve through labelToType and DL.
            extraTypeToLabel.Add(QOV.IL, "birthday");
            extraTypeToLabel.Add(QOV.OL, "Other");
            extraTypeToLabel.Add(QOV.JL, "ext");
            extraTypeToLabel.Add(QOV.AL, "Anniversary");

            // Because both tables merge into one dictionary, a label shared between them would
            // throw during type initialization. "other" and "Other" are distinct keys here,
            // mapping to QOV.LL and QOV.OL.
            foreach (var kvp in typeToLabel)
            {
                labelToType.Add(kvp.Value, kvp.Key);
            }

            foreach (var kvp in extraTypeToLabel)
            {
                labelToType.Add(kvp.Value, kvp.Key);
            }

            typeToDisplayName.Add(QOV.Z, "Home");
            typeToDisplayName.Add(QOV.DL, "Work");
            typeToDisplayName.Add(QOV.LL, "Other");
            typeToDisplayName.Add(QOV.WL, "Main");
            typeToDisplayName.Add(QOV.QL, "House");
            typeToDisplayName.Add(QOV.BL, "Office");
            typeToDisplayName.Add(QOV.VL, "Company");
            // The display table pairs these the other way round: "Other" maps back to QOV.LL and
            // "other" to QOV.OL.
            typeToDisplayName.Add(QOV.OL, "other");
            typeToDisplayName.Add(QOV.PL, "Mobile");
            typeToDisplayName.Add(QOV.SL, "Accessory");
            typeToDisplayName.Add(QOV.XL, "Extension");
            typeToDisplayName.Add(QOV.JL, "Ext");
            typeToDisplayName.Add(QOV.AL, "Anniversary");

            foreach (var kvp in typeToDisplayName)
            {
                displayNameToType.Add(kvp.Value, kvp.Key);
            }
        }

        /// <summary>
        /// 将电话号码标签转换成枚举枚型.
        /// </summary>
        /// <param name="value">电话号码标签.必须是区分大小写完全匹配.</param>
        /// <returns>电话分类</returns>
        public static QOV I(string value)
        {
            return VOV.I(value, false);
        }

        /// <summary>
        /// 将电话号码标签转换成枚举枚型.
        /// </summary>
        /// <param name="value">电话号码标签.</param>
        /// <param name="ignoreCase">忽略大小写.</param>
        /// <returns>电话分类</returns>
        public static QOV I(string value, bool ignoreCase)
        {
            QOV rawType;

            // The case-insensitive path scans every entry and returns the first hit in enumeration
            // order, so "OTHER" can match either the LL or the OL entry. On that path a null value
            // matches nothing and gives QOV.I, while the exact path throws ArgumentNullException
            // for null.
            if (ignoreCase)
            {
                foreach (var kvp in labelToType)
                {
                    if (string.Equals(kvp.Key, value, StringComparison.OrdinalIgnoreCase))
                    {
                        return kvp.Value;
                    }
                }
            }
            else
            {
                if (labelToType.TryGetValue(value, out rawType))
                {
                    return rawType;
                }
            }

            return QOV.I;
        }

        /// <summary>
        /// 将电话号码标签转换成枚举枚型.
        /// </summary>
        /// <param name="value">转换成电话分类枚举的原始号码类型</param>
        /// <returns>如果不能从此编码得到类型则返回<see cref="QOV.Z"/></returns>
        public static QOV Z(string value)
        {
            // Falls back to QOV.Z (home) rather than QOV.I, so an unknown display name looks the
            // same as "Home" to callers; a null name throws.
            if (displayNameToType.TryGetValue(value, out var num))
            {
                return num;
            }

            return QOV.Z;
        }

        /// <summary>
        /// 将电话号码分类转换成号码类型字符串
        /// </summary>
        /// <param name="value">电话号码分类</param>
        /// <returns>原始号码类型</returns>
        public static string DL(QOV value)
        {
            // For example, DL(QOV.JL) misses the standard table and returns "ext" from the extra
            // one, while DL(QOV.I) misses both and returns "home".
            if (typeToLabel.TryGetValue(value, out var num))
            {
                return num;
            }
            else if (extraTypeToLabel.TryGetValue(value, out num))
            {
                return num;
            }

            return typeToLabel[QOV.Z];
        }

        /// <summary>
        /// 将电话号码标签转换成是否为分类类型
        /// </summary>
        /// <param name="value">电话号码标签</param>
        /// <returns>是分类类型返回true,否则返回false</returns>
        public static bool I(QOV value)
        {
            // True only for the ten standard types, so extra ones such as QOV.JL return false.
            // KVV.QL uses this to decide whether the label goes into type or into label.
            return typeToLabel.ContainsKey(value);
        }
        #endregion
    }
}
