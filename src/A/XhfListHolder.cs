/*
 * Shares one list of XHF items through a static field for every caller.
 */
using System.Collections.Generic;
namespace A {
    internal sealed class XhfListHolder {
        internal static IList<XHF> Value;
    }
}
