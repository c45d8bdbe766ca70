using System;
using System.Collections.Generic;
using System.Text;

namespace ZALRELIN
{
    /// <summary>
    /// Country facts of a phone: the country (two-letter ISO region, upper case) from its SIM's
    /// IMSI (mobile country code, its first 3 digits), its carrier bundle or its locale, the
    /// calling code of a country, and numbers in international form ("+8613800138000") for
    /// message handles. A country missing from the table gives an empty string.
    /// </summary>
    public static class TelephoneUtils
    {
        /// <summary>Region, calling code, mobile country codes (MCC).</summary>
        private static readonly string[] Countries =
        {
            "US,1,310 311 312 313 314 315 316", "CA,1,302", "MX,52,334", "BR,55,724", "AR,54,722",
            "CL,56,730", "CO,57,732", "PE,51,716", "VE,58,734",
            "GB,44,234 235", "IE,353,272", "FR,33,208", "DE,49,262", "IT,39,222", "ES,34,214",
            "PT,351,268", "NL,31,204", "BE,32,206", "LU,352,270", "CH,41,228", "AT,43,232",
            "DK,45,238", "SE,46,240", "NO,47,242", "FI,358,244", "IS,354,274", "PL,48,260",
            "CZ,420,230", "SK,421,231", "HU,36,216", "RO,40,226", "BG,359,284", "GR,30,202",
            "TR,90,286", "RU,7,250", "UA,380,255", "BY,375,257", "IL,972,425", "SA,966,420",
            "AE,971,424 430 431", "QA,974,427", "KW,965,419", "EG,20,602", "MA,212,604",
            "ZA,27,655", "NG,234,621", "KE,254,639",
            "CN,86,460 461", "HK,852,454", "MO,853,455", "TW,886,466", "JP,81,440 441",
            "KR,82,450", "IN,91,404 405 406", "PK,92,410", "BD,880,470", "SG,65,525",
            "MY,60,502", "TH,66,520", "VN,84,452", "ID,62,510", "PH,63,515",
            "AU,61,505", "NZ,64,530",
        };

        private static readonly Dictionary<string, string> callingCodeByRegion = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, string> regionByMcc = new Dictionary<string, string>();

        static TelephoneUtils()
        {
            foreach (string entry in Countries)
            {
                string[] parts = entry.Split(',');
                callingCodeByRegion[parts[0]] = parts[1];
                foreach (string mcc in parts[2].Split(' '))
                    regionByMcc[mcc] = parts[0];
            }
        }

        /// <summary>Country of the SIM from its IMSI, or an empty string.</summary>
        public static string GetCountryByIMSI(string imsi)
        {
            string region;
            if (string.IsNullOrEmpty(imsi) || imsi.Length < 3 || !regionByMcc.TryGetValue(imsi.Substring(0, 3), out region))
                return string.Empty;
            return region;
        }

        /// <summary>Calling code ("86") of the SIM's country from its IMSI, or an empty string.</summary>
        public static string GetCountryCodeByIMSI(string imsi)
        {
            return GetCountryCodeByLocale(GetCountryByIMSI(imsi));
        }

        /// <summary>
        /// Country of a locale ("zh_CN", "en-US"): its region part in upper case, or an empty string
        /// when it names none.
        /// </summary>
        public static string GetCountryByLocale(string locale)
        {
            if (string.IsNullOrEmpty(locale))
                return string.Empty;
            string[] parts = locale.Split('_', '-');
            for (int i = parts.Length - 1; i > 0; i--)
            {
                if (parts[i].Length == 2 && char.IsLetter(parts[i][0]) && char.IsLetter(parts[i][1]))
                    return parts[i].ToUpperInvariant();
            }
            return string.Empty;
        }

        /// <summary>Calling code of a country (a region, or a locale naming one), or an empty string.</summary>
        public static string GetCountryCodeByLocale(string regionOrLocale)
        {
            if (string.IsNullOrEmpty(regionOrLocale))
                return string.Empty;
            string region = regionOrLocale.Length == 2 ? regionOrLocale : GetCountryByLocale(regionOrLocale);
            string code;
            return callingCodeByRegion.TryGetValue(region, out code) ? code : string.Empty;
        }

        /// <summary>
        /// Name of a carrier from its bundle id: the last part of the id without a "_XX" country
        /// suffix, '_' read as a space ("com.apple.Verizon_US" gives "Verizon").
        /// </summary>
        public static string GetCarrierName(string carrierBundleId)
        {
            if (string.IsNullOrEmpty(carrierBundleId))
                return string.Empty;
            string name = carrierBundleId.Substring(carrierBundleId.LastIndexOf('.') + 1);
            if (GetCountrySuffix(name).Length > 0)
                name = name.Substring(0, name.Length - 3);
            return name.Replace('_', ' ').Trim();
        }

        /// <summary>Country named by the "_XX" suffix of a carrier bundle id, or an empty string.</summary>
        public static string GetCountryByCarrier(string carrierBundleId)
        {
            if (string.IsNullOrEmpty(carrierBundleId))
                return string.Empty;
            return GetCountrySuffix(carrierBundleId.Substring(carrierBundleId.LastIndexOf('.') + 1));
        }

        private static string GetCountrySuffix(string name)
        {
            if (name.Length > 3 && name[name.Length - 3] == '_')
            {
                string region = name.Substring(name.Length - 2).ToUpperInvariant();
                if (callingCodeByRegion.ContainsKey(region))
                    return region;
            }
            return string.Empty;
        }

        /// <summary>
        /// Whether a message can be sent to it: an e-mail address, or a number of at least 3
        /// digits made only of digits, '+', '*', '#' and separators.
        /// </summary>
        public static bool IsValidMessageNumber(string number)
        {
            if (string.IsNullOrEmpty(number))
                return false;
            int at = number.IndexOf('@');
            if (at >= 0)
                return at > 0 && number.IndexOf('.', at) > at + 1;
            int digits = 0;
            foreach (char c in number)
            {
                if (c >= '0' && c <= '9')
                    digits++;
                else if (c != '+' && c != '*' && c != '#' && c != ' ' && c != '-' && c != '(' && c != ')' && c != '.')
                    return false;
            }
            return digits >= 3;
        }

        /// <summary>
        /// A number in international form for the phone's region: "+" and the digits when it
        /// already is international ('+' or "00"); a national number gets the region's calling code
        /// (its trunk '0' dropped). Short numbers (under 7 digits), numbers of a region missing from
        /// the table and e-mail addresses stay as they are, without separators. Without
        /// <paramref name="withPlus"/> the leading '+' is left out.
        /// </summary>
        public static string GetCountryCodeByRegion(string region, string number, bool withPlus)
        {
            if (string.IsNullOrEmpty(number) || number.IndexOf('@') >= 0)
                return number;
            string stripped = PhoneNumberUtils.stripSeparators(number);
            StringBuilder digits = new StringBuilder();
            foreach (char c in stripped)
            {
                if (c >= '0' && c <= '9')
                    digits.Append(c);
            }
            string d = digits.ToString();
            string international;
            if (stripped.StartsWith("+", StringComparison.Ordinal))
                international = d;
            else if (stripped.StartsWith("00", StringComparison.Ordinal))
                international = d.Substring(2);
            else
            {
                string code = GetCountryCodeByLocale(region);
                if (d.Length < 7 || code.Length == 0 || d.Length != stripped.Length)
                    return stripped;
                string national = d.StartsWith("0", StringComparison.Ordinal) ? d.Substring(1) : d;
                international = national.StartsWith(code, StringComparison.Ordinal) && national.Length > 10 ? national : code + national;
            }
            return withPlus ? "+" + international : international;
        }
    }
}
