/*
 * Brings a device through setup, looping until it no longer reports needing setup or the task
 * ends. Each pass asks the user, then either runs a setup from the file path the user chose or
 * runs an in-place setup under the connection lock, waiting for the device to return when that
 * setup needs a restart.
 */
using System;

namespace Brarodex.IOSDevice
{
    class DeviceSetupTask : GenericTask
    {
        private DeviceSession me;
        
        public DeviceSetupTask(DeviceSession session, ZALRELIN.Device.SyncCompletedHandler handler, object userData)
            : base(handler, userData)
        {
            this.me = session;
        }
        
        protected override bool Execute(object userData)
        {
            bool result = false;
            DeviceServices services = this.me.Services;
            object selection = null;

            // A failed child run falls through to the next pass, which re-checks RequiresSetup and
            // asks the user again.
            while (!base.HasEnded)
            {
                if (!services.Info.RequiresSetup)
                {
                    result = true;
                    break;
                }

                if (!base.AskUser(StringTable.Get(26717), MessageKind.Info, string.Empty, false, ref selection))
                {
                    return false;
                }

                // AskUser fills selection; only a non-empty string counts as a file path, so null,
                // empty or any other object takes the in-place branch.
                string path = selection as string;
                if (!string.IsNullOrEmpty(path))
                {
                    result = base.RunChild(new SetupFromFileTask(services, path, string.Empty, (ZALRELIN.Device.SyncCompletedHandler)null, null));
                    if (result)
                    {
                        break;
                    }
                }
                else
                {
                    ((ILockable)this.me.Connection).Lock(LockScope.All);
                    // The lock covers both the setup and the wait for the device, and the finally
                    // releases it even when a child throws.
                    try
                    {
                        SetupTask setup = new SetupTask(services, (ZALRELIN.Device.SyncCompletedHandler)null, null);
                        result = base.RunChild(setup);
                        if (result)
                        {
                            if (setup.RestartRequired)
                            {
                                // The wait's outcome replaces the setup's, so a finished setup
                                // whose device never validates still fails.
                                result = WaitForDevice();
                            }
                            break;
                        }
                    }
                    finally
                    {
                        ((ILockable)this.me.Connection).Unlock(true);
                    }
                }
            }
            return result;
		}
		
		/// <summary>
		/// Each round waits for Connected, pauses, then sends Validate; a failure pauses and
		/// retries while the task runs, and the outcome is reported as Completed or Failed.
		/// </summary>
		private bool WaitForDevice()
		{
			bool result = false;
			
			if (!((IConnectionState)this.me.Connection).IsActive)
			{
				base.AskUser(StringTable.Get(26752), MessageKind.Info);
			}
			
			base.Sleep(30000);
			while (base.IsRunning)
			{
				ITask wait = this.me.Connection.WaitFor(DeviceEvent.Connected, WaitMode.None, (ZALRELIN.Device.SyncCompletedHandler)null, null);
				if (base.RunChild(wait))
				{
					base.Sleep(1000);
					result = base.RunChild(this.me.Connection.Send(DeviceRequest.Validate, IntPtr.Zero, WaitMode.Blocking, (ZALRELIN.Device.SyncCompletedHandler)null, null));
				}
				if (!result && base.IsRunning)
				{
					base.Sleep(3000);
					continue;
				}
				break;
			}
			
			base.Report(StringTable.Get(26752), MessageKind.Info, 0d, 0, result ? ProgressState.Completed : ProgressState.Failed);
			return result;
		}
    }
}
