using System.Collections.Generic;
using ZALRELIN.Device.IOS.Apps;

namespace ZALRELIN.Device.IOS
{
	/// <summary>
	/// Owns the installed-app list for one IOSDevice and reports fixed capabilities: only ipa
	/// files, backup capacity, no install from outside the market, and no encode parameters.
	/// </summary>
	internal class AppManager : IAppManager, IMobileResManager, IMediaCapacitability, IAppListTrans
	{
		private IOSDevice device;
		private AppItemList applist;
		public AppManager(IOSDevice device)
		{
			this.device = device;
			this.applist = new AppItemList(this);
		}

		#region IAppManager Members

        public IOSDevice Device
		{
			get { return this.device; }
		}

		#endregion

		#region IAppManager Members

        public IAppItemList Applications
		{
			get { return this.applist; }
		}

		#endregion

		#region IAppManager Members

		public bool IsAllowUnMarketInstall
		{
			get { return false; }
		}

		#endregion

		#region IAppManager Members

		public string[] SupportFileExtensions
		{
			get { return AppManager.supportFileExtensions; }
		}

		/// <summary>
		/// The only supported package extension is "ipa".
		/// </summary>
		internal static string[] supportFileExtensions = { "ipa" };
		#endregion

		#region IAppManager Members

		public IEncodeParams EncodeParams
		{
            get 
			{ 
				return null; 
			}
		}

		#endregion

		#region IMediaCapacitability Members

		public MediaCapacitability Capacitabilities
		{
			get { return MediaCapacitability.Backup; }
		}

		#endregion

        #region IAppListTrans 成员

        /// <summary>
        /// The transfer task is started before it is returned, so callers get a task that is
        /// already running.
        /// </summary>
        public IAsyncTask TransferAppList(IMobileDevice destDevice, List<IDeviceAppItem> srcAppList, SyncAppListHandle callbackFailedHandle, SyncCompletedHandler completed, object userstate)
        {
            AppTransferGuardTask transTask = new AppTransferGuardTask(this.device, srcAppList,callbackFailedHandle, completed, userstate);
            
            transTask.Start();
              return transTask;
        }

        #endregion

    }
}
