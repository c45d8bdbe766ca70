/*
 * Quality levels numbered 0 to 3, in order from Low to Original.
 */
namespace A {
    public enum ConversionQuality : int {
        Low = 0,
        Medium = 1,
        High = 2,
        Original = 3
    }
}
