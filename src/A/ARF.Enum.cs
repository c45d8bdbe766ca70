/*
 * Two int values, 1 and 6; default(ARF) is 0, which has no name.
 */
namespace A {
  internal enum ARF {
    I = 1,
    Z = 6,
  }
}
