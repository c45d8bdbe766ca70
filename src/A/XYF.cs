/*
 * Opens a private temporary copy of an SQLite database file and lists file paths read from it. The
 * constructor copies the source into a new temp file and opens it through ZKK with dates stored as
 * ticks. Disposing with true closes the database and deletes the temp file. NHB reads the first
 * column of each row of one query and turns every non-empty folder value into a path by adding a
 * fixed file name and a fixed prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using B;
using System.Data.SQLite;

namespace A
{
    internal class XYF: TMK, IDisposable
    {
        public XYF( HJL source, System.Version version )
        {
            this.version = version;
            this.deleteOnDispose = true;
            // GetTempFileName creates a zero-byte file with a unique name, which the copy below
            // then fills.
            this.tempPath = Path.GetTempFileName();
            XRK.I( source, new HNK( this.tempPath ), true );
            // With Ticks and DateTimeKind.Unspecified, date columns are read as tick counts with
            // no time zone attached.
            this.database = new ZKK( this.tempPath, SQLiteDateFormats.Ticks, DateTimeKind.Unspecified );
        }

        protected override void RS( bool disposing )
        {
            if( disposing )
            {
                // The database is closed before the file is deleted, because an open connection
                // can block the deletion.
                this.database.I();
                if( this.deleteOnDispose )
                {
                    bool deleted = BOK.I( this.tempPath, 2 );
                }
            }
        }

        public bool FJ
        {
            get
            {
                return ( File.Exists( this.tempPath ) );
            }
        }

        public IList<string> NHB()
		{
            IList<string> paths = new List<string>();

            string query = VZF.I( 173717 );
            using( SQLiteDataReader reader = this.database.I( query, SQLiteHelperStatementCode.IBK ) )
            {
                while( reader.Read() )
                {
                    string folder = string.Empty;
                    object value = reader.GetValue( 0 );

                    // SQL NULL comes back as DBNull, not null. Convert.ToString turns DBNull into
                    // an empty string, so such rows are skipped by the check below.
                    if( value != null )
                    {
                        folder = Convert.ToString( value );
                    }

                    if( !string.IsNullOrEmpty( folder ) )
                    {
                        string fileName = VZF.I( 173796 );
                        // Example: a folder value F becomes RPK.Z(F, name), which RPK.AB then puts
                        // under the fixed prefix.
                        string relativePath = RPK.Z( folder, fileName );
                        string devicePath = RPK.AB( VZF.I( 173803 ), relativePath );
                        paths.Add( devicePath );
                    }
                }
			}
            // Paths are in reader order and duplicates are kept; a query with no rows gives an
            // empty list.
            return ( paths );
        }

        private ZKK database;
        private bool deleteOnDispose;
        private string tempPath;
        private System.Version version;
    }
}
