/*
 * Values rise with OS generation (Ios3 = 1 up to Ios12 = 10), so ordering comparisons work, and
 * Unknown is 0.
 */
namespace A {
    internal enum DeviceGeneration : int {
        Unknown = 0,
        Ios3 = 1,
        Ios4 = 2,
        Ios5 = 3,
        Ios6 = 4,
        Ios7 = 5,
        Ios8 = 6,
        Ios9 = 7,
        Ios10 = 8,
        Ios11 = 9,
        Ios12 = 10
    }
}
