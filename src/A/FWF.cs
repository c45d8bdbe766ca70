namespace A {
	/// <summary>
	/// Two-state code where 0 is the default.
	/// </summary>
	internal enum FWF {
		I = 0,
		Z = 1,
  }
}
