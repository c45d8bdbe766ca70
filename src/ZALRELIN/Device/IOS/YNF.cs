/*
 * Opens a temporary local copy of a backup database described by a manifest and lists attachment
 * file paths from it. The constructor downloads the file into a new temp file and opens it with
 * SQLite. Disposing closes the connection and deletes the temp file. GetFileEntries returns SMS
 * attachment paths followed by MMS part paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;


namespace ZALRELIN.Device.IOS
{
	class YNF: TMK, IDisposable
	{
		Version iOSVersion;
		ZKK m_sqlite;
		string m_dbFileName;
		bool m_deleteDbAfterDispose;
		
		public YNF(HJL manifest, Version iOS)
		{
			this.iOSVersion = iOS;
			m_deleteDbAfterDispose = true;
			
			m_dbFileName = Path.GetTempFileName();
			XRK.DownloadRestoreFile(manifest, new HNK(m_dbFileName), true);
			// Dates are read as ticks with an unspecified kind.
			m_sqlite = new ZKK(m_dbFileName, SQLiteDateFormats.Ticks, DateTimeKind.Unspecified);
		}
		
		protected override void OnDispose(bool disposing)
		{
			if(disposing)
			{
				// The connection is closed before deletion so the file is no longer held open.
				m_sqlite.Close();
				if(m_deleteDbAfterDispose)
				{
					bool b = BOK.DeleteFile(m_dbFileName, 2);
				}
			}
		}
		
		/// <summary>
		/// Checks the temp file on disk, so the result reflects the deletion done during disposal.
		/// </summary>
		public bool IsExist
		{
			get
			{
				return File.Exists(m_dbFileName);
			}
		}

        public IList<string> GetFileEntries()
        {
            List<string> names = new List<string>();
			names.AddRange(GetSmsAttachmentFileNames());
			names.AddRange(GetMmsAttachmentFileNames());
			return names;
        }

        private List<String> GetSmsAttachmentFileNames()
        {
            List<string> fileNames = new List<string>();

            string sqlPath = "SELECT attachment.ROWID,filename FROM attachment LEFT JOIN attachment_message_part ON attachment_message_part.attachment_id = attachment.ROWID LEFT JOIN message ON message.ROWID = attachment_message_part.message_id";
            using (SQLiteDataReader reader = m_sqlite.GetReader(sqlPath, CommandBehavior.Default))
            {
                while (reader.Read())
                {
					string d = Convert.ToString(reader.GetValue(0));
					string id = reader.GetString(1);
					// Rows with an empty row id or file name are skipped; the others become the
					// fixed prefix, then the row id, then the file name.
					if(!string.IsNullOrEmpty(d))
					{
						if(!string.IsNullOrEmpty(id))
						{
							string full = RPK.Combine(VZF.I(20700), d, id);
							fileNames.Add(full);
						}
					}
                }
            }
            return fileNames;
        }

        private List<String> GetMmsAttachmentFileNames()
        {
            List<string> fileNames = new List<string>();
            string sqlPath = "SELECT rowid,file_name from part";
            using (SQLiteDataReader reader = m_sqlite.GetReader(sqlPath, CommandBehavior.Default))
            {
                while (reader.Read())
                {
                    string d = Convert.ToString(reader.GetValue(0));
					if(!string.IsNullOrEmpty(d))
					{
						// Each part becomes a fixed folder plus its row id joined to a fixed
						// suffix; for example, row 7 gives the folder plus 7 followed by the
						// suffix.
						string id = RPK.Combine(VZF.I(21953), ZAG.Concat(d, VZF.I(22465)));
						fileNames.Add(id);
					}
                }
            }
            return fileNames;
        }
	}
}
