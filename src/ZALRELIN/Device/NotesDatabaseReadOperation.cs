/*
 * Reads a downloaded notes database into the owner's folder list. ReadStreaming takes the IOS
 * resource on the device context and opens a reader with HVB.JB. It then walks the folders, the
 * notes of each folder and, on version 9.0 and later, the attachments of each note. Each object is
 * built from its record, added to its parent's list with ListAdd, and then has AU called.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Protocols;

namespace ZALRELIN.Device
{
    internal class NotesDatabaseReadOperation : ITK
    {
        private HOF owner;

        private string databaseFilePath;

        /// <summary>
        /// Set inside the using block in ReadStreaming so that the ParseNotes overloads can reach
        /// the reader; it is disposed when that block ends.
        /// </summary>
        private FVB notesDBReader;

        public NotesDatabaseReadOperation(HOF owner, string databaseFilePath)
        {
            this.owner = owner;
            this.databaseFilePath = databaseFilePath;
        }

        protected override bool I(object asyncState)
        {
            return ReadStreaming();
        }

        private bool ReadStreaming()
        {
            bool result = false;
            owner.PS.VC.I(AMDeviceResKey.IOS);
            try
            {
                using (FVB dbReader = notesDBReader = HVB.JB(databaseFilePath, owner.PS.VC.I.I))
                {
                    result = ParseNotes();
                }
            }
            finally
            {
                // Releasing in finally frees the resource even when opening or parsing throws.
                owner.PS.VC.Z(AMDeviceResKey.IOS);
            }
            return result;
        }

        private bool ParseNotes()
        {
            // Returns true in every case that does not throw, so read errors surface only as
            // exceptions.
            IList<UUB> artistInfo = notesDBReader.I();
            foreach (UUB artistInfoEntry in artistInfo)
            {
                NoteFolder artist = new NoteFolder(owner, artistInfoEntry);
                ParseNotes(artist);
                owner.MW.ListAdd(artist);
                artist.AU();
            }
            return true;
        }

        private void ParseNotes(NoteFolder albumArtist)
        {
            IList<ZUB> albumInfo = notesDBReader.Z(albumArtist);
            if (albumInfo != null)
            {
                // Attachments are read only for device version 9.0 or higher; below that, notes
                // get no attachment entries.
                bool needSort = owner.PS.VC.I.I >= new Version(9, 0);
                foreach (ZUB albumInfoEntry in albumInfo)
                {
                    IOF album = new IOF(owner, albumInfoEntry);
                    if (needSort)
                    {
                        ParseNotes(album);
                    }
                    albumArtist.Notes.ListAdd(album);
                    album.AU();
                }
            }
        }

        private void ParseNotes(IOF album)
        {
            IList<SUB> trackInfo = notesDBReader.AB(album);
            // A null or empty list adds nothing.
            if (trackInfo != null && trackInfo.Count > 0)
            {
                foreach (SUB trackInfoEntry in trackInfo)
                {
                    NoteAttachment track = new NoteAttachment(album, trackInfoEntry);
                    album.FBB.ListAdd(track);
                    track.AU();
                }
            }
        }
    }
}
