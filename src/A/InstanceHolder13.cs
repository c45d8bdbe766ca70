/*
 * Holds a single process-wide FXF reference in a static field, null until assigned.
 */
namespace A {
	internal sealed class InstanceHolder13 {
		internal static FXF Instance;
	}
}
