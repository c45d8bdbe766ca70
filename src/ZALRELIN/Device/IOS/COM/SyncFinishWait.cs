/*
 * Completes on either "SyncFinished" or "SyncFailed". Result is true for the first and false for
 * the second, so after WaitOne returns true the caller can tell which outcome the device reported.
 */
using System;
using ZALRELIN.Device.IOS.COM;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.COM
{
	public class SyncFinishWait:WaitTask
	{
		readonly string SyncFinish="SyncFinished";
		readonly string SyncFaile="SyncFailed";

		protected override bool TestCommand(NSDictionary dict)
		{
			if(dict!=null)
			{
				object value;

				if(dict.TryGetValue("Command",out value))
				{
					return object.Equals(value,SyncFinish)||
						object.Equals(value,SyncFaile);
				}
			}

			return false;
		}

		protected override bool DoCommand(NSDictionary dict)
		{
			object value;

			if(dict.TryGetValue("Command",out value))
			{
				if(object.Equals(value,SyncFinish))
				{
					return true;
				}
				else if(object.Equals(value,SyncFaile))
				{
					return false;
				}
			}

			return false;
		}
	}
}
