/*
 * Holds a single process-wide OQF reference in a static field, null until assigned.
 */
namespace A {
	internal sealed class InstanceHolder10 {
		internal static OQF Instance;
	}
}
