using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Opens the local copy of a device's Notes database by its system version: notes.sqlite
    /// before iOS 9, NoteStore.sqlite from iOS 9 on.
    /// </summary>
    public static class NotesDB
    {
        /// <summary>The database at <paramref name="dbPath"/>, read-only.</summary>
        public static INotesDB GetDB(string dbPath, Version version)
        {
            return GetDB(dbPath, version, false);
        }

        /// <summary>
        /// The database at <paramref name="dbPath"/>; a writable one takes changes up to Commit and
        /// is made empty when the file is not there.
        /// </summary>
        public static INotesDB GetDB(string dbPath, Version version, bool writable)
        {
            if (version != null && version.Major >= 9)
            {
                return new NoteStoreDB(dbPath, version, writable);
            }
            return new NotesSqliteDB(dbPath, version, writable);
        }
    }
}
