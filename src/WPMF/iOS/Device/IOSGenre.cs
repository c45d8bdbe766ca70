/*
 * Genre entry whose id, name, type, persistent id and unsupported columns live in a GenreRecord,
 * while Index is a separate field. CreateSaveTask returns a ModifiedInfo whose UpdateSql is chosen
 * by the genre's type.
 */
namespace WPMF.iOS.Device
{
    using System;

    internal class IOSGenre : DataChangable<IOSGenre.GenreRecord>, IGenre, IPersistentIdItem
    {
        private int _Index;

        /// <summary>
        /// Defaults to UnsupportedColumnSet.Empty and an empty persistent id.
        /// </summary>
        public IOSGenre(long id, string name, IOSGenreType type) : this(id, name, type, UnsupportedColumnSet.Empty, string.Empty)
        {
        }

        public IOSGenre(long id, string name, IOSGenreType type, UnsupportedColumnSet unsupportedColumns, string persistId)
        {
            base.Record.Id = id;
            base.Record.Name = name;
            base.Record.Type = type;
            base.Record.UnsupportedColumns = unsupportedColumns;
            base.Record.PersistId = persistId;
        }

        public BoolItemTask CreateSaveTask(ModifiedNotice modifiedNotice, object parameter)
        {
            long id = this.Id;
            // No task method is supplied; the info carries the type-specific UpdateSql set below,
            // and SaveCompleted is its completion callback.
            ModifiedInfo info = new ModifiedInfo(id, this, null, new CompletedNotice(this.SaveCompleted), parameter, modifiedNotice);
            // A type outside the three listed cases leaves UpdateSql unset.
            switch (this.Type)
            {
                case IOSGenreType.Genres:
                    info.UpdateSql = "";
                    break;

                case IOSGenreType.AlbumGenres:
                    info.UpdateSql = "";
                    break;

                case IOSGenreType.Genre:
                    info.UpdateSql = "";
                    break;
            }
            return info;
        }

        private void SaveCompleted(object sender, CompletedEventArgs e)
        {
        }

        public long Id
        {
            get
            {
                return base.Record.Id;
            }
        }

        public string Name
        {
            get
            {
                return base.Record.Name;
            }
        }

        public string PersistId
        {
            get
            {
                return base.Record.PersistId;
            }
            set
            {
                base.Record.PersistId = value;
            }
        }

        public IOSGenreType Type
        {
            get
            {
                return base.Record.Type;
            }
        }

        public UnsupportedColumnSet UnsupportedColumns
        {
            get
            {
                return base.Record.UnsupportedColumns;
            }
        }

        /// <summary>
        /// Stored outside the record, so setting it does not change record data.
        /// </summary>
        public int Index
        {
            get
            {
                return this._Index;
            }
            set
            {
                this._Index = value;
            }
        }

        public class GenreRecord : DataRecord
        {
            public long Id;
            public string Name;
            public string PersistId;
            public IOSGenreType Type;
            public UnsupportedColumnSet UnsupportedColumns;

            public GenreRecord()
            {
            }
        }
    }
}
