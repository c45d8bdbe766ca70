/*
 * Resets the referenced KeyValuePair so its key and value are both null.
 */
namespace A {
  internal static class FEG {
    public static void I(ref System.Collections.Generic.KeyValuePair<string, object>
      I) {
      I = default(System.Collections.Generic.KeyValuePair<string, object>);
    }
  }
}
