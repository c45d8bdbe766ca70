namespace A {
  internal static class NAG {
    /// <summary>
    /// Difference in Ticks; the result is negative when the first value is earlier.
    /// </summary>
    public static System.TimeSpan I(System.DateTime I, System.DateTime Z) {
      return I - Z;
    }
  }
}
