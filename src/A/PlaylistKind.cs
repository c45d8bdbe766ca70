/*
 * A flags enum naming two playlist kinds, Regular and Smart, by fixed codes.
 */
using System;
namespace A {
    [Flags()]
    public enum PlaylistKind : int {
        Regular = 65537,
        Smart = 65538
    }
}
