/*
 * Shares one list of ZIF.OIF items through a static field for every caller.
 */
using System.Collections.Generic;
namespace A {
    internal sealed class OifListHolder {
        internal static IList<ZIF.OIF> Value;
    }
}
