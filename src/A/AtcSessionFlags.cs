/*
 * A flags enum with one predefined combination, Default; no other combination is named.
 */
using System;
namespace A {
    [Flags()]
    public enum AtcSessionFlags : int {
        Default = 257
    }
}
