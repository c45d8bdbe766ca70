/*
 * Five int values: 2, 3, then 5 through 7, so 4 is skipped.
 */
namespace A {
  internal enum AQF {
    I = 2,
    Z = 3,
    AB = 5,
    BB = 6,
    CB = 7,
  }
}
