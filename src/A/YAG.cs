/*
 * Casts an object to SRB<TRB>; other type arguments or types throw.
 */
namespace A {
  internal static class YAG {
    public static SRB<TRB> I(object I) {
      return (SRB<TRB>)I;
    }
  }
}
