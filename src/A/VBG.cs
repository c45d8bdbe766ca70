namespace A {
  internal static class VBG {
    /// <summary>
    /// Strictly later by Ticks; the Kind is ignored.
    /// </summary>
    public static bool I(System.DateTime I, System.DateTime Z) {
      return I > Z;
    }
  }
}
