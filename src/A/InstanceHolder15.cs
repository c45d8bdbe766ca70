/*
 * Holds a single process-wide DPF reference in a static field, null until assigned.
 */
namespace A {
	internal sealed class InstanceHolder15 {
		internal static DPF Instance;
	}
}
