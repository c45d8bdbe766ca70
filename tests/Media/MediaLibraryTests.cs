using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Conversion;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The media library jobs of the media manager against the sample device (sql/MediaLibrary.sql,
    /// sample/media.py): list, add, edit and delete media and playlists, then Save (the media sync of
    /// the stand-in's com.apple.atc applies them to MediaLibrary.sqlitedb), ClearAll.
    /// </summary>
    public class MediaLibraryTests
    {
        internal const string Library = "var/mobile/Media/iTunes_Control/iTunes/MediaLibrary.sqlitedb";

        internal static MediaManager Load(StandInDevice standIn)
        {
            MediaManager manager = (MediaManager)((IOSDevice)standIn.Device).MediaManager;
            IAsyncTask load = manager.Load(null, null);
            Assert.True(load.WaitDone(), ((AsyncTask)load).ErrorText);
            return manager;
        }

        internal static IEnumerable<PlayableMedia> Medias(MediaManager manager)
        {
            return ((PlayableMediaList)manager.Medias).Cast<PlayableMedia>();
        }

        internal static string[] Titles(IAudioCategoryList categories)
        {
            return ((MusicCategoryList)categories).Cast<MusicCategory>().Select(c => c.Title).ToArray();
        }

        /// <summary>Audio or Video (MediaType has aliases).</summary>
        internal static string Kind(MediaType type)
        {
            return type == MediaType.Audio ? "Audio" : type == MediaType.Video ? "Video" : type.ToString();
        }

        /// <summary>The name of a category (the enum has aliases).</summary>
        internal static string Name(MediaCategoryType category)
        {
            switch (category)
            {
                case MediaCategoryType.Music: return "Music";
                case MediaCategoryType.AudioBook: return "AudioBook";
                case MediaCategoryType.Movie: return "Movie";
                case MediaCategoryType.VoiceMemo: return "VoiceMemo";
                case MediaCategoryType.HomeVideo: return "HomeVideo";
                case MediaCategoryType.MusicVideo: return "MusicVideo";
                case MediaCategoryType.Ringtone: return "Ringtone";
                default: return category.ToString();
            }
        }

        internal static string[] Rows(StandInDevice standIn, string sql)
        {
            using (SQLiteConnection db = new SQLiteConnection("Data Source=" + Path.Combine(standIn.Root, Library)))
            {
                db.Open();
                using (SQLiteCommand command = new SQLiteCommand(sql, db))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    List<string> rows = new List<string>();
                    while (reader.Read())
                    {
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i)))));
                    }
                    return rows.ToArray();
                }
            }
        }

        [Fact]
        public void LoadListsTheLibraryItsCategoriesAndPlaylists()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                MediaManager manager = Load(standIn);

                // The cloud track (1008, not on the phone) is left out; the ringtones come with the library.
                Assert.Equal(new[]
                {
                    "1001|Morning Light|Music|Audio|The Sample Band|First Light|Pop|iTunes_Control/Music/F00/AAAA.wav|1",
                    "1002|Evening Rain|Music|Audio|The Sample Band|First Light|Pop|iTunes_Control/Music/F00/AAAB.wav|1",
                    "1003|Night Drive|Music|Audio|Solo Artist|Roads|Rock|iTunes_Control/Music/F00/AAAC.wav|1",
                    "1004|Chapter One|AudioBook|Audio|A Reader|The Book|Audiobooks|iTunes_Control/Music/F00/AAAD.m4b|1",
                    "1005|Sample Movie|Movie|Video||||iTunes_Control/Music/F01/BBBA.m4v|90",
                    "1006|Birthday|HomeVideo|Video||||iTunes_Control/Music/F01/BBBB.mov|30",
                    "1007|Live Clip|MusicVideo|Video|Solo Artist|Roads|Rock|iTunes_Control/Music/F01/BBBC.mp4|45",
                    "6510010001|Chime|Ringtone|Audio||||iTunes_Control/Ringtones/RTAA.m4r|0.5",
                    "6510010002|Bells|Ringtone|Audio||||iTunes_Control/Ringtones/RTAB.m4r|0.5",
                }, Medias(manager).Select(m => string.Join("|", m.Id, m.Title, Name(m.Category), Kind(m.MediaType), m.Artist, m.Album, m.Genre, m.Path, m.Duration)));
                Assert.Equal(new[] { "Music", "Movies", "Podcasts", "iTunes U", "Recordings" },
                    manager.Categories.Cast<MediaCategory>().Select(c => c.Title));
                Assert.Equal(new[] { "The Sample Band", "Solo Artist", "A Reader" }, Titles(manager.Artists));
                Assert.Equal(new[] { "First Light", "Roads", "The Book" }, Titles(manager.Albums));
                Assert.Equal(new[] { "Pop", "Rock", "Audiobooks" }, Titles(manager.Genres));
                PlaylistManager playlists = (PlaylistManager)manager.Playlists;
                Assert.Equal(new[] { "Favourites:1001,1003", "Road Trip:1003,1002,1007" },
                    playlists.Select(p => p.Title + ":" + string.Join(",", p.Items.Select(i => i.MediaId))));

                // The files are read from the phone.
                string exported = Path.Combine(standIn.Folder, "exported.wav");
                Assert.True(manager.FindMedia(1001).Get(new MutableFileInfo(exported), null, null).WaitDone());
                Assert.Equal(File.ReadAllBytes(Path.Combine(standIn.Root, "var/mobile/Media/iTunes_Control/Music/F00/AAAA.wav")), File.ReadAllBytes(exported));
            }
        }

        /// <summary>A WAV file of a tenth of a second, without tags.</summary>
        internal static string Wav(StandInDevice standIn, string name)
        {
            string path = Path.Combine(standIn.Folder, name);
            byte[] frames = Enumerable.Range(0, 800).Select(i => (byte)(128 + 100 * Math.Sin(i / 3.0))).ToArray();
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray());
                w.Write(36 + frames.Length);
                w.Write("WAVEfmt ".ToCharArray());
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(8000);
                w.Write(8000);
                w.Write((short)1);
                w.Write((short)8);
                w.Write("data".ToCharArray());
                w.Write(frames.Length);
                w.Write(frames);
            }
            return path;
        }

        [Fact]
        public void AnAddedSongIsSyncedIntoTheLibrary()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                MediaManager manager = Load(standIn);
                string source = Wav(standIn, "Sunrise.wav");
                using (TagLib.File tags = TagLib.File.Create(source))
                {
                    tags.Tag.Title = "Sunrise Song";
                    tags.Tag.Performers = new[] { "New Artist" };
                    tags.Tag.Album = "Dawn";
                    tags.Tag.Genres = new[] { "Ambient" };
                    tags.Save();
                }
                PlayableMedia song = new PlayableMedia(manager, "Sunrise.wav", MediaCategoryType.Music);
                song.Put(new FileProvider(source), null, null);
                ((PlayableMediaList)manager.Medias).Add(song);

                IAsyncTask save = manager.Save(null, null);
                Assert.True(save.WaitDone(), ((AsyncTask)save).ErrorText);

                // The phone took the file in under the track's path, and the song has its record.
                Assert.Equal(DataItemState.Unchanged, song.ItemState);
                Assert.StartsWith("iTunes_Control/Music/F", song.Path);
                Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine(standIn.Root, "var/mobile/Media", song.Path)));
                Load(standIn);
                // Its tags were read and sent: the library has its new artist, album and genre.
                PlayableMedia synced = manager.FindMedia(song.Id);
                Assert.Equal("Sunrise Song|Music|Audio|New Artist|Dawn|Ambient|" + new FileInfo(source).Length,
                    string.Join("|", synced.Title, Name(synced.Category), Kind(synced.MediaType), synced.Artist, synced.Album, synced.Genre, synced.Record.FileSize));
                Assert.Equal(new[] { "The Sample Band", "Solo Artist", "A Reader", "New Artist" }, Titles(manager.Artists));
            }
        }

        [Fact]
        public void ASongAddedFromAMissingFileFailsToTheCaller()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                MediaManager manager = Load(standIn);
                PlayableMedia song = new PlayableMedia(manager, "Gone.wav", MediaCategoryType.Music);
                song.Put(new FileProvider(Path.Combine(standIn.Folder, "Gone.wav")), null, null);
                ((PlayableMediaList)manager.Medias).Add(song);
                List<SyncItemCompletedEventArgs> items = new List<SyncItemCompletedEventArgs>();

                manager.Save(null, (sender, e) => items.Add(e), null).WaitDone();

                SyncItemCompletedEventArgs item = Assert.Single(items);
                Assert.Equal(SyncResult.Failed, item.Result);
                Assert.Equal("Invalid media file.", item.ErrorText);
            }
        }

        [Fact]
        public void ATrackLengthKeepsItsFractionOfASecond()
        {
            using (StandInDevice standIn = new StandInDevice(folder =>
            {
                using (SQLiteConnection db = new SQLiteConnection("Data Source=" + Path.Combine(folder, "fs", Library)))
                {
                    db.Open();
                    new SQLiteCommand("update item_extra set total_time_ms = 2600 where item_pid = 1001", db).ExecuteNonQuery();
                }
            }))
            {
                Assert.Equal(2.6, Load(standIn).FindMedia(1001).Duration);
            }
        }

        [Fact]
        public void ALogLeftBesideTheLocalCopyIsNotReplayedOverANewerLibrary()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                // The log of an earlier load that renamed 1001; the phone has none now.
                string copy = Path.Combine(standIn.Folder, "earlier.sqlitedb");
                File.Copy(Path.Combine(standIn.Root, Library), copy);
                using (SQLiteConnection db = new SQLiteConnection("Data Source=" + copy))
                {
                    db.Open();
                    new SQLiteCommand("pragma journal_mode = wal", db).ExecuteNonQuery();
                    new SQLiteCommand("pragma wal_autocheckpoint = 0", db).ExecuteNonQuery();
                    new SQLiteCommand("update item_extra set title = 'Old Title' where item_pid = 1001", db).ExecuteNonQuery();
                    string local = Path.Combine(IOSConfig.LocalTempPath, ((IOSDevice)standIn.Device).BaseDevice.UDID, "Media");
                    Directory.CreateDirectory(local);
                    File.Copy(copy + "-wal", Path.Combine(local, "MediaLibrary.sqlitedb-wal"), true);
                }

                Assert.Equal("Morning Light", Load(standIn).FindMedia(1001).Title);
            }
        }

        [Fact]
        public void AnEditOfAMediaFlaggedLocalIsKeptThroughAReload()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                MediaManager manager = Load(standIn);
                manager.FindMedia(1001).Title = "Dawn";
                manager.FindMedia(1001).Attributes |= PlayableMediaAttributes.Local;

                Load(standIn);
                IAsyncTask save = manager.Save(null, null);
                Assert.True(save.WaitDone(), ((AsyncTask)save).ErrorText);
                Assert.Equal(new[] { "Dawn" }, Rows(standIn, "select title from item_extra where item_pid = 1001"));
            }
        }

        [Fact]
        public void EditedAndDeletedMediaAreSyncedAndUnusedCategoriesGo()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                MediaManager manager = Load(standIn);
                manager.FindMedia(1002).Title = "Evening Rain (live)";
                manager.FindMedia(1004).Delete();

                IAsyncTask save = manager.Save(null, null);
                Assert.True(save.WaitDone(), ((AsyncTask)save).ErrorText);

                Load(standIn);
                Assert.Equal("Evening Rain (live)", manager.FindMedia(1002).Title);
                Assert.Null(manager.FindMedia(1004));
                Assert.False(File.Exists(Path.Combine(standIn.Root, "var/mobile/Media/iTunes_Control/Music/F00/AAAD.m4b")));
                // The audiobook's album and artist were used by nothing else.
                Assert.Equal(new[] { "First Light", "Roads" }, Titles(manager.Albums));
                Assert.Equal(new[] { "601|First Light", "602|Roads" }, Rows(standIn, "select album_pid, album from album order by album_pid"));
                Assert.Equal(new[] { "501", "502" }, Rows(standIn, "select item_artist_pid from item_artist order by 1"));
            }
        }

        [Fact]
        public void AnUnchangedMediaFlaggedLocalIsReloadedFromTheLibrary()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                MediaManager manager = Load(standIn);
                manager.FindMedia(1001).Attributes |= PlayableMediaAttributes.Local;

                Load(standIn);
                Assert.Equal("Morning Light", manager.FindMedia(1001).Title);
                Assert.False(manager.FindMedia(1001).HasChange);
            }
        }

        [Fact]
        public void AChangedMediaFlaggedLocalAndITunesUIsListedOnce()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                MediaManager manager = Load(standIn);
                manager.FindMedia(1001).Title = "Dawn";
                manager.FindMedia(1001).Attributes |= PlayableMediaAttributes.Local | PlayableMediaAttributes.iTunesU;

                Load(standIn);
                Assert.Single(Medias(manager), m => m.Id == 1001);
            }
        }

        [Fact]
        public void PlaylistsAreAddedAndChanged()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                MediaManager manager = Load(standIn);
                PlaylistManager playlists = (PlaylistManager)manager.Playlists;
                // Favourites gets a song (the item alone marks it changed), Road Trip a new name.
                Playlist favourites = playlists.Single(p => p.Title == "Favourites");
                favourites.Items.Add(new PlaylistItem(favourites, 1002));
                playlists.Single(p => p.Title == "Road Trip").Title = "Long Drive";
                playlists.Single(p => p.Title == "Long Drive").Items.RemoveAt(2);
                Playlist quiet = new Playlist(playlists, new Playlist.PlaylistRecord { Id = 2100, Title = "Quiet" });
                quiet.Items.Add(new PlaylistItem(quiet, 1004));
                ((ICollection<Playlist>)playlists).Add(quiet);

                IAsyncTask save = manager.Save(null, null);
                Assert.True(save.WaitDone(), ((AsyncTask)save).ErrorText);

                Load(standIn);
                Assert.Equal(new[] { "Favourites:1001,1003,1002", "Long Drive:1003,1002", "Quiet:1004" },
                    playlists.Select(p => p.Title + ":" + string.Join(",", p.Items.Select(i => i.MediaId))));
            }
        }

        [Fact]
        public void ADeletedPlaylistLeavesTheLibraryAndItsMediaStay()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                MediaManager manager = Load(standIn);
                PlaylistManager playlists = (PlaylistManager)manager.Playlists;
                playlists.Single(p => p.Title == "Road Trip").Delete();

                IAsyncTask save = manager.Save(null, null);
                Assert.True(save.WaitDone(), ((AsyncTask)save).ErrorText);

                Load(standIn);
                Assert.Equal(new[] { "Favourites" }, playlists.Select(p => p.Title));
                Assert.Empty(Rows(standIn, "select * from container_item where container_pid = 2002"));
                Assert.Equal(8, Rows(standIn, "select item_pid from item").Length);
            }
        }

        [Fact]
        public void ClearAllEmptiesTheLibrary()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                MediaManager manager = (MediaManager)((IOSDevice)standIn.Device).MediaManager;
                IAsyncTask clear = manager.ClearAll(null, null);
                Assert.True(clear.WaitDone(), ((AsyncTask)clear).ErrorText);

                Assert.Empty(Medias(manager));
                Assert.Empty((PlaylistManager)manager.Playlists);
                Assert.Empty((MusicCategoryList)manager.Artists);
                Assert.Equal(new[] { "1008" }, Rows(standIn, "select item_pid from item"));
                Assert.Empty(Rows(standIn, "select * from container"));
                Assert.Empty(Directory.GetFiles(Path.Combine(standIn.Root, "var/mobile/Media/iTunes_Control/Music"), "*", SearchOption.AllDirectories));
                Load(standIn);
                Assert.Empty(Medias(manager));
            }
        }

        [Fact]
        public void ExtensionsAndEncodeParamsFollowTheCategory()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                MediaManager manager = (MediaManager)((IOSDevice)standIn.Device).MediaManager;
                Assert.Same(MusicManager.supportFileExtensions, manager.GetSupportFileExtensions(MediaCategoryType.AudioBook));
                Assert.Same(VideoManager.supportFileExtensions, manager.GetSupportFileExtensions(MediaCategoryType.HomeVideo));
                Assert.Same(manager.SupportFileExtensions, manager.GetSupportFileExtensions(MediaCategoryType.Podcast));
                Assert.Empty(manager.GetSupportFileExtensions(MediaCategoryType.Ringtone));

                Assert.Equal("m4a", ((EPEncodeParams)manager.GetEncodeParams(MediaType.Video, MediaCategoryType.Music)).FormatExt);
                Assert.Equal("m4a", ((EPEncodeParams)manager.GetEncodeParams(MediaType.Audio, MediaCategoryType.Podcast)).FormatExt);
                EPEncodeParams video = (EPEncodeParams)manager.GetEncodeParams(MediaType.Video, MediaCategoryType.Podcast);
                Assert.Equal("mp4", video.FormatExt);
                Assert.Equal(new System.Drawing.Size(1334, 750), video.VideoSize);
            }
        }

        [Fact]
        public void TheMusicManagerFindsSongsAndAudiobooksOnly()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                MediaManager manager = Load(standIn);
                MusicManager music = (MusicManager)((IOSDevice)standIn.Device).MusicManager;
                Assert.Equal("Morning Light", music.FindMedia(1001).Title);
                Assert.Equal("Chapter One", music.FindMedia(1004).Title);
                Assert.Null(music.FindMedia(1005));
            }
        }

        [Fact]
        public void NothingIsSyncedWhileTheLibraryLacksItsPreferences()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                MediaManager manager = Load(standIn);
                File.Delete(Path.Combine(standIn.Root, "var/mobile/Media/iTunes_Control/iTunes/iTunesPrefs"));
                manager.FindMedia(1003).Delete();

                IAsyncTask save = manager.Save(null, null);
                // The phone would sync nothing: nothing is sent.
                Assert.False(save.WaitDone());
                Assert.Equal(new[] { "1003" }, Rows(standIn, "select item_pid from item where item_pid = 1003"));
            }
        }

        [Fact]
        public void AnEmptiedLibraryIsLeftAsItIsWithoutAnArchiveToRepairIt()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                MediaManager manager = Load(standIn);
                File.WriteAllBytes(Path.Combine(standIn.Root, Library), new byte[0]);
                manager.FindMedia(1003).Delete();

                Assert.False(manager.Save(null, null).WaitDone());
                Assert.True(File.Exists(Path.Combine(standIn.Root, "var/mobile/Media/iTunes_Control/iTunes/iTunesPrefs")));
            }
        }
    }
}
