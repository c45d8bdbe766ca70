/*
 * Holds a single process-wide LNF reference in a static field, null until assigned.
 */
namespace A {
	internal sealed class InstanceHolder06 {
		internal static LNF Instance;
	}
}
