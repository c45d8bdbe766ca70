/*
 * Ten int values: 0 and nine negatives ranging from -1 down to -37.
 */
namespace A {
  internal enum HYF {
    I = -1,
    Z = 0,
    AB = -2,
    BB = -19,
    CB = -20,
    DB = -31,
    EB = -32,
    FB = -35,
    GB = -36,
    HB = -37,
  }
}
