/*
 * Maps UPF label codes to label texts and to key strings and back, with every table filled once in
 * the static constructor. Texts come in a known set and a custom set. GetLabelType resolves a text
 * against both and returns UPF.I on a miss. GetLabelText turns a code into text and falls back to
 * the UPF.Z text, and IsKnownLabel checks the known set only. GetLabelTypeByKey resolves key
 * strings and returns UPF.Z on a miss. ContactRecord.LabeledProperty uses these to move between a
 * stored code and its type and label fields.
 */
using System;
using System.Collections.Generic;

namespace A
{
    internal static class ContactLabels
    {
        /// <summary>
        /// Known codes: IsKnownLabel is true for exactly the codes in this table.
        /// </summary>
        private static Dictionary<UPF, string> labelTexts;

        /// <summary>
        /// Codes that have a text but do not count as known, so LabeledProperty.DB writes their
        /// text into label rather than type.
        /// </summary>
        private static Dictionary<UPF, string> customLabelTexts ;

        private static Dictionary<string, UPF> labelTypesByText;

        /// <summary>
        /// Covers a different set of codes from the text tables: it includes UPF.GB, UPF.MB and
        /// UPF.NB but not UPF.LB.
        /// </summary>
        private static Dictionary<UPF, string> labelKeys;

        private static Dictionary<string, UPF> labelTypesByKey;

        static ContactLabels()
        {
            labelTexts = new Dictionary<UPF, string>();
            customLabelTexts = new Dictionary<UPF, string>();
            labelTypesByText = new Dictionary<string, UPF>();
            labelKeys = new Dictionary<UPF, string>();
            labelTypesByKey = new Dictionary<string, UPF>();
            // Add throws on a repeated code, so each code appears once per table, but texts do
            // repeat. UPF.CB, UPF.NC and UPF.OC share one text, as do UPF.DB and UPF.GC, so
            // GetLabelType can return only one code for each such text.
            labelTexts.Add(UPF.Z, "具体");
            labelTexts.Add(UPF.AB, "公司");
            labelTexts.Add(UPF.BB, "常用");
            labelTexts.Add(UPF.CB, "工作");
            labelTexts.Add(UPF.DB, "其他");
            labelTexts.Add(UPF.EB, "分机");
            labelTexts.Add(UPF.FB, "住宅");
            labelTexts.Add(UPF.HB, "传真(工作)");
            labelTexts.Add(UPF.IB, "传真(住宅)");
            labelTexts.Add(UPF.JB, "征呼机");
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
            customLabelTexts.Add(UPF.LB, "飞信");
            customLabelTexts.Add(UPF.GB, "QQ");
            customLabelTexts.Add(UPF.MB, "微信");
            customLabelTexts.Add(UPF.NB, "wangwang");
            // Known and custom texts share one reverse map; a text that appears more than once
            // keeps the first type listed.
            foreach (KeyValuePair<UPF, string> item in labelTexts)
            {
                if (!labelTypesByText.ContainsKey(item.Value))
                {
                    labelTypesByText.Add(item.Value, item.Key);
                }
            }

            foreach (KeyValuePair<UPF, string> item2 in customLabelTexts)
            {
                if (!labelTypesByText.ContainsKey(item2.Value))
                {
                    labelTypesByText.Add(item2.Value, item2.Key);
                }
            }

            labelKeys.Add(UPF.Z, "dda_custom_address_label");
            labelKeys.Add(UPF.AB, "dda_email_label_company");
            labelKeys.Add(UPF.BB, "dda_email_label_frequent");
            labelKeys.Add(UPF.CB, "dda_email_label_work");
            labelKeys.Add(UPF.DB, "dda_email_label_other");
            labelKeys.Add(UPF.EB, "WORK,PAGER");
            labelKeys.Add(UPF.FB, "HOME,DDA.999,PAGER");
            labelKeys.Add(UPF.GB, "QQ");
            labelKeys.Add(UPF.HB, "dda_custom_date_label");
            labelKeys.Add(UPF.IB, "dda_home_address_label");
            labelKeys.Add(UPF.JB, "dda_phone_label_pager");
            labelKeys.Add(UPF.MB, "WeChat");
            labelKeys.Add(UPF.NB, "wangwang");
            labelKeys.Add(UPF.GC, "dda_address_label_other");
            labelKeys.Add(UPF.HC, "dda_phone_label_extension");
            labelKeys.Add(UPF.IC, "dda_phone_label_main");
            labelKeys.Add(UPF.JC, "dda_phone_label_home");
            labelKeys.Add(UPF.LC, "dda_phone_label_workfax");
            labelKeys.Add(UPF.MC, "dda_phone_label_homefax");
            labelKeys.Add(UPF.NC, "dda_phone_label_work");
            labelKeys.Add(UPF.OC, "dda_phone_label_iphone");
            labelKeys.Add(UPF.PC, "dda_phone_label_pager");
            labelKeys.Add(UPF.QC, "dda_phone_label_mobile");
            labelKeys.Add(UPF.RC, "dda_phone_label_home");
            // In the reverse key map a shared label code keeps the first type listed; UPF.JB and
            // UPF.PC share "dda_phone_label_pager".
            foreach (KeyValuePair<UPF, string> item3 in labelKeys)
            {
                if (!labelTypesByKey.ContainsKey(item3.Value))
                {
                    labelTypesByKey.Add(item3.Value, item3.Key);
                }
            }
        }

        public static UPF GetLabelType(string text)
        {
            return GetLabelType(text, false);
        }

        /// <summary>
        /// With ignoreCase, the whole reverse map is scanned with ordinal case-insensitive
        /// comparison, and a null text simply finds no match. Without it, the lookup is exact and a
        /// null text makes TryGetValue throw ArgumentNullException. Either way, UPF.I signals no
        /// match.
        /// </summary>
        public static UPF GetLabelType(string text, bool ignoreCase)
        {
            UPF value;
            if (ignoreCase)
            {
                foreach (KeyValuePair<string, UPF> item in labelTypesByText)
                {
                    if (string.Equals(item.Key, text, StringComparison.OrdinalIgnoreCase))
                    {
                        return item.Value;
                    }
                }
            }
            else if (labelTypesByText.TryGetValue(text, out value))
            {
                return value;
            }

            return UPF.I;
        }

        /// <summary>
        /// Matches the whole key exactly and case-sensitively, so "WORK,PAGER" matches only that
        /// full string. The miss value UPF.Z is also the result for "dda_custom_address_label", so
        /// a caller cannot tell the two apart. A null key throws.
        /// </summary>
        public static UPF GetLabelTypeByKey(string key)
        {
            UPF value;
            if (labelTypesByKey.TryGetValue(key, out value))
            {
                return value;
            }

            return UPF.Z;
        }

        //
        // 摘要:
        //     转换为电子联络人APP识别的类型文本
        //
        // 参数:
        //   type:
        //     类型
        //
        // 返回结果:
        //     转换后的文本
        public static string GetLabelText(UPF type)
        {
            // No code is in both tables, so the lookup order does not change the result. Any code
            // in neither table, including UPF.I, gets the UPF.Z text.
            string value;
            if (labelTexts.TryGetValue(type, out value))
            {
                return value;
            }

            if (customLabelTexts.TryGetValue(type, out value))
            {
                return value;
            }

            return labelTexts[UPF.Z];
        }

        //
        // 摘要:
        //     判断是否是IOS已知的类型标签
        //
        // 参数:
        //   type:
        //     类型枚举
        //
        // 返回结果:
        //     是IOS已知类型标签返回true
        public static bool IsKnownLabel(UPF type)
        {
            // Custom codes such as UPF.GB report false here even though GetLabelText has text for
            // them.
            return labelTexts.ContainsKey(type);
        }
    }
}
