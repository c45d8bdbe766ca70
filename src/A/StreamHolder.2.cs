namespace A {
	/// <summary>
	/// Holds one shared Stream in a static field, which starts as null.
	/// </summary>
	internal sealed class StreamHolder {
		internal static System.IO.Stream Instance;
	}
}
