/*
 * Ten int values from 3 to 46, with gaps, plus HB as -1.
 */
namespace A {
  internal enum BNF {
    I = 3,
    Z = 4,
    AB = 5,
    BB = 12,
    CB = 13,
    DB = 16,
    EB = 22,
    FB = 23,
    GB = 46,
    HB = -1,
  }
}
