namespace A {
  internal static class TDG {
    /// <summary>
    /// Component-wise comparison, so 1.10 is greater than 1.9.
    /// </summary>
    public static bool I(System.Version I, System.Version Z) {
      return I >= Z;
    }
  }
}
