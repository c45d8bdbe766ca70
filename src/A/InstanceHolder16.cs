/*
 * Holds a single process-wide OKF reference in a static field, null until assigned.
 */
namespace A {
	internal sealed class InstanceHolder16 {
		internal static OKF Instance;
	}
}
