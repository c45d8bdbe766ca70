/*
 * Sort order choice; None (0) is the default value of the enum.
 */
namespace A {
    internal enum SortDirection : int {
        None = 0,
        Ascending = 1,
        Descending = 2
    }
}
