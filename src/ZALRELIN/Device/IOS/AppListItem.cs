/*
 * Stores one app entry, holding its id, name and version in an AppItemRecord. Only Name can be
 * changed after construction, and Save throws NotSupportedException.
 */
using System;

namespace ZALRELIN.Device.IOS
{
	internal class AppListItem : DataItem<AppListItem.AppItemRecord>, IAppListItem
	{
		private AppListManager owner;

		public AppListItem(AppListManager owner, string id, string name, string version)
		{
			this.owner = owner;
			this.Record.Id = id;
			this.Record.Name = name;
			this.Record.Version = version;
		}

		#region IAppListItem Members

		public string Id
		{
			get { return this.Record.Id; }
		}

		public string Name
		{
			get { return this.Record.Name; }
			set { this.Record.Name = value; }
		}

		public string Version
		{
			get { return this.Record.Version; }
		}

		public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
		{
			throw new NotSupportedException();
		}

		#endregion

		/// <summary>
		/// Holds the item's data as public fields, which the properties read and write directly.
		/// </summary>
		public class AppItemRecord : DataRecord
		{
			public string Id;
			public string Name;
			public string Version;
		}
	}
}
