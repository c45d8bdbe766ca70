namespace A {
	/// <summary>
	/// Holds one shared collection of RXF in a static field, which starts as null.
	/// </summary>
	internal sealed class RecordCollectionHolder {
		internal static System.Collections.Generic.ICollection<RXF> Instance;
	}
}
