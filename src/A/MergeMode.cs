/*
 * Chooses between appending to existing content and replacing it; Append is 0, the default.
 */
namespace A {
    internal enum MergeMode : int {
        Append = 0,
        Replace = 1
    }
}
