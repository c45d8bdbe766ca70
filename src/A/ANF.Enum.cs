namespace A {
  /// <summary>
  /// Values run from 0 to 7 with no gaps, so 0 is the default value.
  /// </summary>
  internal enum ANF {
    I = 0,
    Z = 1,
    AB = 2,
    BB = 3,
    CB = 4,
    DB = 5,
    EB = 6,
    FB = 7,
  }
}
