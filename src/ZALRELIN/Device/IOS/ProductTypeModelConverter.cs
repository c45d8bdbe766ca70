using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Turns Apple's product type ("iPhone8,1") into the model name people know ("iPhone 6s").
    /// The simple model is the name without its variant: "iPad Air 2 (Cellular)" gives
    /// "iPad Air 2".
    /// </summary>
    public static class ProductTypeModelConverter
    {
        private static readonly Dictionary<string, string> models = new Dictionary<string, string>
        {
            { "iPhone1,1", "iPhone" }, { "iPhone1,2", "iPhone 3G" }, { "iPhone2,1", "iPhone 3GS" },
            { "iPhone3,1", "iPhone 4" }, { "iPhone3,2", "iPhone 4" }, { "iPhone3,3", "iPhone 4 (CDMA)" },
            { "iPhone4,1", "iPhone 4S" },
            { "iPhone5,1", "iPhone 5" }, { "iPhone5,2", "iPhone 5" },
            { "iPhone5,3", "iPhone 5c" }, { "iPhone5,4", "iPhone 5c" },
            { "iPhone6,1", "iPhone 5s" }, { "iPhone6,2", "iPhone 5s" },
            { "iPhone7,1", "iPhone 6 Plus" }, { "iPhone7,2", "iPhone 6" },
            { "iPhone8,1", "iPhone 6s" }, { "iPhone8,2", "iPhone 6s Plus" }, { "iPhone8,4", "iPhone SE" },
            { "iPhone9,1", "iPhone 7" }, { "iPhone9,3", "iPhone 7" },
            { "iPhone9,2", "iPhone 7 Plus" }, { "iPhone9,4", "iPhone 7 Plus" },
            { "iPhone10,1", "iPhone 8" }, { "iPhone10,4", "iPhone 8" },
            { "iPhone10,2", "iPhone 8 Plus" }, { "iPhone10,5", "iPhone 8 Plus" },
            { "iPhone10,3", "iPhone X" }, { "iPhone10,6", "iPhone X" },
            { "iPhone11,2", "iPhone XS" }, { "iPhone11,4", "iPhone XS Max" }, { "iPhone11,6", "iPhone XS Max" },
            { "iPhone11,8", "iPhone XR" },
            { "iPhone12,1", "iPhone 11" }, { "iPhone12,3", "iPhone 11 Pro" }, { "iPhone12,5", "iPhone 11 Pro Max" },
            { "iPhone12,8", "iPhone SE (2nd generation)" },
            { "iPhone13,1", "iPhone 12 mini" }, { "iPhone13,2", "iPhone 12" },
            { "iPhone13,3", "iPhone 12 Pro" }, { "iPhone13,4", "iPhone 12 Pro Max" },
            { "iPhone14,4", "iPhone 13 mini" }, { "iPhone14,5", "iPhone 13" },
            { "iPhone14,2", "iPhone 13 Pro" }, { "iPhone14,3", "iPhone 13 Pro Max" },
            { "iPhone14,6", "iPhone SE (3rd generation)" },
            { "iPhone14,7", "iPhone 14" }, { "iPhone14,8", "iPhone 14 Plus" },
            { "iPhone15,2", "iPhone 14 Pro" }, { "iPhone15,3", "iPhone 14 Pro Max" },
            { "iPod1,1", "iPod touch" }, { "iPod2,1", "iPod touch (2nd generation)" },
            { "iPod3,1", "iPod touch (3rd generation)" }, { "iPod4,1", "iPod touch (4th generation)" },
            { "iPod5,1", "iPod touch (5th generation)" }, { "iPod7,1", "iPod touch (6th generation)" },
            { "iPod9,1", "iPod touch (7th generation)" },
            { "iPad1,1", "iPad" },
            { "iPad2,1", "iPad 2 (Wi-Fi)" }, { "iPad2,2", "iPad 2 (GSM)" }, { "iPad2,3", "iPad 2 (CDMA)" }, { "iPad2,4", "iPad 2 (Wi-Fi)" },
            { "iPad2,5", "iPad mini (Wi-Fi)" }, { "iPad2,6", "iPad mini (Cellular)" }, { "iPad2,7", "iPad mini (Cellular)" },
            { "iPad3,1", "iPad 3 (Wi-Fi)" }, { "iPad3,2", "iPad 3 (Cellular)" }, { "iPad3,3", "iPad 3 (Cellular)" },
            { "iPad3,4", "iPad 4 (Wi-Fi)" }, { "iPad3,5", "iPad 4 (Cellular)" }, { "iPad3,6", "iPad 4 (Cellular)" },
            { "iPad4,1", "iPad Air (Wi-Fi)" }, { "iPad4,2", "iPad Air (Cellular)" }, { "iPad4,3", "iPad Air (Cellular)" },
            { "iPad4,4", "iPad mini 2 (Wi-Fi)" }, { "iPad4,5", "iPad mini 2 (Cellular)" }, { "iPad4,6", "iPad mini 2 (Cellular)" },
            { "iPad4,7", "iPad mini 3 (Wi-Fi)" }, { "iPad4,8", "iPad mini 3 (Cellular)" }, { "iPad4,9", "iPad mini 3 (Cellular)" },
            { "iPad5,1", "iPad mini 4 (Wi-Fi)" }, { "iPad5,2", "iPad mini 4 (Cellular)" },
            { "iPad5,3", "iPad Air 2 (Wi-Fi)" }, { "iPad5,4", "iPad Air 2 (Cellular)" },
            { "iPad6,3", "iPad Pro 9.7-inch (Wi-Fi)" }, { "iPad6,4", "iPad Pro 9.7-inch (Cellular)" },
            { "iPad6,7", "iPad Pro 12.9-inch (Wi-Fi)" }, { "iPad6,8", "iPad Pro 12.9-inch (Cellular)" },
            { "iPad6,11", "iPad 5 (Wi-Fi)" }, { "iPad6,12", "iPad 5 (Cellular)" },
            { "iPad7,1", "iPad Pro 12.9-inch 2 (Wi-Fi)" }, { "iPad7,2", "iPad Pro 12.9-inch 2 (Cellular)" },
            { "iPad7,3", "iPad Pro 10.5-inch (Wi-Fi)" }, { "iPad7,4", "iPad Pro 10.5-inch (Cellular)" },
            { "iPad7,5", "iPad 6 (Wi-Fi)" }, { "iPad7,6", "iPad 6 (Cellular)" },
            { "iPad7,11", "iPad 7 (Wi-Fi)" }, { "iPad7,12", "iPad 7 (Cellular)" },
            { "iPad11,1", "iPad mini 5 (Wi-Fi)" }, { "iPad11,2", "iPad mini 5 (Cellular)" },
            { "iPad11,3", "iPad Air 3 (Wi-Fi)" }, { "iPad11,4", "iPad Air 3 (Cellular)" },
            { "iPad11,6", "iPad 8 (Wi-Fi)" }, { "iPad11,7", "iPad 8 (Cellular)" },
            { "iPad12,1", "iPad 9 (Wi-Fi)" }, { "iPad12,2", "iPad 9 (Cellular)" },
            { "iPad13,1", "iPad Air 4 (Wi-Fi)" }, { "iPad13,2", "iPad Air 4 (Cellular)" },
            { "iPad14,1", "iPad mini 6 (Wi-Fi)" }, { "iPad14,2", "iPad mini 6 (Cellular)" },
        };

        /// <summary>
        /// The model name of a product type, and its simple model in simpleModel. An unknown
        /// product type is its own model name; null or empty gives empty names.
        /// </summary>
        public static string ModelFromProductType(string productType, ref string simpleModel)
        {
            if (string.IsNullOrEmpty(productType))
            {
                simpleModel = string.Empty;
                return string.Empty;
            }
            string model;
            if (!models.TryGetValue(productType, out model))
            {
                model = productType;
            }
            int variant = model.IndexOf(" (", System.StringComparison.Ordinal);
            bool isVariant = variant > 0 && model.EndsWith(")", System.StringComparison.Ordinal)
                && (model.EndsWith("(Wi-Fi)", System.StringComparison.Ordinal) || model.EndsWith("(Cellular)", System.StringComparison.Ordinal)
                    || model.EndsWith("(GSM)", System.StringComparison.Ordinal) || model.EndsWith("(CDMA)", System.StringComparison.Ordinal));
            simpleModel = isVariant ? model.Substring(0, variant) : model;
            return model;
        }
    }
}
