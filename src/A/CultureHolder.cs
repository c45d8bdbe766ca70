/*
 * Shares one CultureInfo instance through a static field visible to every caller.
 */
using System.Globalization;
namespace A {
    internal sealed class CultureHolder {
        internal static CultureInfo Value;
    }
}
