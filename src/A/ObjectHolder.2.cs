/*
 * Holds one shared object of any type in a static field, which starts as null.
 */
namespace A {
	internal sealed class ObjectHolder {
		internal static object Instance;
	}
}
