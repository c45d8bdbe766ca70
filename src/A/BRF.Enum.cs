/*
 * Eleven consecutive int values, 0 through 10, starting at I.
 */
namespace A {
	internal enum BRF {
    I = 0,
    Z = 1,
    AB = 2,
    BB = 3,
    CB = 4,
    DB = 5,
    EB = 6,
    FB = 7,
    GB = 8,
    HB = 9,
    IB = 10,
  }
}
