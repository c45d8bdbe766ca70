/*
 * Holds constant backup file ids for a recording database, one per OS version group named in each
 * constant. The version 17 id has two companion ids, named for a write-ahead log and a
 * shared-memory file.
 */
using System;
using System.Drawing.Imaging;
using ZALRELIN.Configuration;
using static ZALRELIN.Device.IOS.PlayableMedia;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;


namespace ZALRELIN.Device.IOS.Medias
{
    class RecordingDBHelper
    {
        public const string RecordingDB_HASHNAME = "303e04f2a5b473c5ca2127d65365db4c3e055c05";

        public const string Recording12DB_HASHNAME = "d772584b01fa324f5e88f2775869130f56a46e02";

        public const string Recording15DB_HASHNAME = "b39e461eaa52a8cc6117e343be5f7abc6bd9fca4";

        public const string Recording17DB_HASHNAME = "0184f304aede0effc040e5afb4acf16f210f8472";
        public const string Recording17DB_Wal = "b770ca642a187fab048a7becb2911ed0b30567da";
        public const string Recording17DB_Shm = "13930809137c82ec7950764a77b45edb9deeba7a";
       
    }
    /// <summary>
    /// Extends the playable media record with only a GUID string.
    /// </summary>
    class RingtoneRecord : PlayableMedia.MediaRecord
    {
        public String GUID;
    }
}
