/*
 * Base of the reply handshake. The reader calls DoWork with each message: TestCommand filters it,
 * DoCommand computes Result, and the task is then marked complete and signaled. WaitOne creates
 * the event lazily, and an event created after completion starts out set, so a reply that arrives
 * before the wait is not lost.
 */
using System.Threading;
using ZALRELIN.Device.IOS.COM;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.COM
{
	public abstract class WaitTask
	{
		ManualResetEvent manualResetEvent;
		bool result;
		bool completedSynchronously;
		object syncRoot=new object();

		protected abstract bool TestCommand(NSDictionary dict);
		protected abstract bool DoCommand(NSDictionary dict);

		public WaitTask()
		{
		}

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				lock(syncRoot)
				{
					if(manualResetEvent==null)
					{
						manualResetEvent=new ManualResetEvent(false);

						if(completedSynchronously)
						{
							manualResetEvent.Set();
						}
					}

					return manualResetEvent;
				}
			}
		}

		public bool Result
		{
			get
			{
				lock(syncRoot)
				{
					return result;
				}
			}
			set
			{
				lock(syncRoot)
				{
					result=value;
				}
			}
		}

		public void Reset()
		{
			lock(syncRoot)
			{
				completedSynchronously=false;

				if(manualResetEvent!=null)
				{
					bool reset=manualResetEvent.Reset();
				}
			}
		}

		/// <summary>
		/// A non-matching message leaves the task untouched; a later match overwrites Result.
		/// </summary>
		public void DoWork(NSDictionary command)
		{
			bool success=false;

			if(TestCommand(command))
			{
				success=DoCommand(command);

				lock(syncRoot)
				{
					completedSynchronously=true;
					result=success;
				}

				if(manualResetEvent!=null)
				{
					manualResetEvent.Set();
				}
			}
		}


		public bool WaitOne()
		{
			return WaitOne(-1);
		}

		/// <summary>
		/// Returns true at once if the task has already completed. A timeout of -1 waits without
		/// limit, and the method returns false when the time runs out.
		/// </summary>
		public bool WaitOne(int millisecondsTimeout)
		{
			if(!completedSynchronously)
			{
				WaitHandle wh=AsyncWaitHandle;

				return wh.WaitOne(millisecondsTimeout,false);
			}

			return true;
		}
	}
}
