/*
 * Copies a source file into a new temporary file, opens a database connection on that copy and
 * reads string values from it; disposing closes the connection and deletes the copy. NHB runs one
 * query and collects the non-empty strings from its first column, logging any failure through VPK
 * and returning whatever it read before the failure.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace A
{
	internal class FUF : TMK, IDisposable
	{
		private Version version;

		private ZKK connection;

		private string databasePath;

		private bool deleteOnDispose;

		public bool FJ => File.Exists(databasePath);

		public FUF(Version version, HJL source)
		{
			this.version = version;
			deleteOnDispose = true;
			databasePath = Path.GetTempFileName();
			XRK.I((UJL)source, (IJL)new HNK(databasePath), true);
			connection = new ZKK(databasePath, SQLiteDateFormats.Ticks, DateTimeKind.Unspecified, SQLiteJournalModeEnum.Default, SQLiteConnectionFlags.LogCallbackException);
		}

		protected override void RS(bool disposing)
		{
			if (disposing)
			{
				connection.I();
				if (deleteOnDispose)
				{
					BOK.I(databasePath, 2);
				}
			}
		}

		public IList<string> NHB()
		{
			List<string> values = new List<string>();
			try
			{
				string query = VZF.I(78959);
				using (SQLiteDataReader reader = connection.I(query, MCG.I(0)))
				{
					while (reader.Read())
					{
						string value = reader.GetString(0);
						if (!string.IsNullOrEmpty(value))
						{
							values.Add(value);
						}
					}
				}
			}
			catch (Exception ex)
			{
				VPK.I(ex);
			}
			return values;
		}
	}
}
