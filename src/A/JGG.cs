namespace A {
  internal static class JGG {
    /// <summary>
    /// Strictly earlier by Ticks, so equal values return false.
    /// </summary>
    public static bool I(System.DateTime I, System.DateTime Z) {
      return I < Z;
    }
  }
}
