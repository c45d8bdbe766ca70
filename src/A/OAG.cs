namespace A {
  internal static class OAG {
    /// <summary>
    /// Strictly shorter duration, so equal spans return false.
    /// </summary>
    public static bool I(System.TimeSpan I, System.TimeSpan Z) {
      return I < Z;
    }
  }
}
