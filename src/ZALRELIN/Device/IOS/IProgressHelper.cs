namespace ZALRELIN.Device.IOS
{
	using System.Threading;

	/// <summary>
	/// Reports progress from a worker and tells it whether the user asked to stop.
	/// </summary>
	public static class IProgressHelper
	{
		/// <summary>
		/// Reports percent to progress and returns true once the user asked to stop; syncResult then
		/// holds UserAbord. lockable is the caller's flag: while one report is under way, another
		/// thread's report is skipped.
		/// </summary>
		public static bool Async(IProgress progress, ref SyncResult syncResult, ref int lockable, int percent)
		{
			if (Interlocked.CompareExchange(ref lockable, 1, 0) == 0)
			{
				progress.OnProgress(percent);
				lock (progress.SyncRoot)
				{
					if (progress.UserAbort)
					{
						syncResult = SyncResult.UserAbord;
					}
				}
				Interlocked.Exchange(ref lockable, 0);
			}
			return syncResult == SyncResult.UserAbord;
		}
	}
}
