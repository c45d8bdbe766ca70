namespace A {
  /// <summary>
  /// Two-state code where 0 is the default.
  /// </summary>
  internal enum BXF {
    I = 0,
    Z = 1,
  }
}
