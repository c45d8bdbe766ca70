/*
 * UWV is the base for the calendar database tasks. It keeps the owning AWV and computes the local
 * database path once, at construction, from the owner's device connection.
 */
using System.IO;
using ZALRELIN.Device;
namespace A
{
	internal abstract class UWV : YMN
	{
		public const string DatabaseFileName = "Calendar.sqlitedb";
		private AWV owner;
		private string databasePath;

		public UWV(AWV owner, ZALRELIN.Device.SyncCompletedHandler callback, object state) : base(callback, state)
		{
			this.owner = owner;
			// The owner and its Device must already exist when the task is built, because the path
			// is computed here.
			this.databasePath = GetDatabasePath(this.owner.Device.ZW);
		}
		public AWV Owner
		{
			get
			{
				return owner;
			}
		}
		public static string GetDatabasePath(JVL connection)
		{
			string devicePath = KEN.I(BIV.I, connection.I, DAV.I(4581));
			string folderPath = KEN.I(devicePath, DAV.I(4608));
			string filePath = KEN.I(folderPath, DAV.I(4625));
			return filePath;
		}
		public string DatabasePath
		{
			get
			{
				return databasePath;
			}
		}
		/// <summary>
		/// DirectoryInfo on the file path yields the folder that holds the database as its Parent.
		/// </summary>
		public string EV
		{
			get
			{
				DirectoryInfo directory = new DirectoryInfo(databasePath);
				return directory.Parent.FullName;
			}
		}
	}
}
