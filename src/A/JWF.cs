/*
 * Seven int values declared out of numeric order, including 274, 306 and 36867.
 */
namespace A {
  internal enum JWF {
    I = 274,
    Z = 306,
    AB = 36867,
    BB = 2,
    CB = 4,
    DB = 1,
    EB = 3,
  }
}
