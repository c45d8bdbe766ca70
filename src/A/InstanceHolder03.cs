/*
 * Holds a single process-wide ZTB reference in a static field, null until assigned.
 */
namespace A {
	internal sealed class InstanceHolder03 {
		internal static ZTB Instance;
	}
}
