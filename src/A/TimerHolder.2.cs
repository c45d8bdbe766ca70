namespace A {
	/// <summary>
	/// A static reference keeps the stored Timer reachable, so the garbage collector does not
	/// collect it and its callbacks keep firing.
	/// </summary>
	internal sealed class TimerHolder {
		internal static System.Threading.Timer Instance;
	}
}
