/*
 * Adds to ITaskProgresser a completion call, lock object, user-abort flag, and settable error and
 * result state.
 */
namespace ZALRELIN.Device.IOS
{
	using System;
	public interface IProgress : ITaskProgresser
	{
		void FireComplete();

		object SyncRoot { get; }

		bool UserAbort { get; }

		string ErrorText { get; set; }

		int ErrorCode { get; set; }

		SyncResult SyncResult { get; set; }
	}
}
