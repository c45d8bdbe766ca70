using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The voice memo jobs against the sample device (sql/CloudRecordings.sql and the memos of
    /// sample/media.py): list, add, delete, before iOS 15 through the media sync.
    /// </summary>
    public class VoiceMemoTests
    {
        private const string Recordings = "var/mobile/Media/Recordings";

        private static RecordingManager Load(StandInDevice standIn)
        {
            RecordingManager manager = (RecordingManager)((IOSDevice)standIn.Device).RecordingManager;
            IAsyncTask load = manager.Load(null, null);
            Assert.True(load.WaitDone(), ((AsyncTask)load).ErrorText);
            return manager;
        }

        private static string[] Memos(RecordingManager manager)
        {
            return manager.Voicememos.Cast<RecordingMedia>().Select(m => m.Id + "|" + m.Title + "|" + m.Duration + "|" + m.Path).ToArray();
        }

        [Fact]
        public void MemosListWithTheirTitlesOrFileNames()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                Assert.Equal(new[]
                {
                    "1|Lecture notes|12.5|Recordings/20190601 101010.m4a",
                    "2|20190602 090000|3|Recordings/20190602 090000.m4a",
                }, Memos(Load(standIn)));
            }
        }

        [Fact]
        public void AnAddedMemoIsSyncedAndADeletedOneLeaves()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                RecordingManager manager = Load(standIn);
                string source = Path.Combine(standIn.Folder, "Interview.m4a");
                File.WriteAllText(source, "stand-in memo");
                RecordingMedia interview = (RecordingMedia)manager.Voicememos.Add("Interview.m4a");
                interview.Put(new FileProvider(source), null, null);
                manager.Voicememos.Find(1L).Delete();

                IAsyncTask save = manager.Save(null, null);
                Assert.True(save.WaitDone(), ((AsyncTask)save).ErrorText);

                Load(standIn);
                Assert.Equal(new[] { "2|20190602 090000", "3|Interview" }, manager.Voicememos.Cast<RecordingMedia>().Select(m => m.Id + "|" + m.Title));
                Assert.Equal("stand-in memo", File.ReadAllText(Path.Combine(standIn.Root, "var/mobile/Media", manager.Voicememos.Find(3L).Path)));
                Assert.False(File.Exists(Path.Combine(standIn.Root, Recordings, "20190601 101010.m4a")));
            }
        }

        [Fact]
        public void ClearAllRemovesTheMemosAndReportsSuccess()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                RecordingManager manager = Load(standIn);
                IAsyncTask clear = manager.ClearAll(null, null);
                Assert.True(clear.WaitDone(), ((AsyncTask)clear).ErrorText);

                Assert.Empty(Load(standIn).Voicememos);
                Assert.False(File.Exists(Path.Combine(standIn.Root, Recordings, "20190601 101010.m4a")));
            }
        }

        /// <summary>
        /// An iOS 15 device (another UDID, one per test: a pull of the last seconds is reused): the
        /// memos are in /var/mobile/Library/Recordings, which the manager reads and writes through
        /// the backup (MediaDomain Library/Recordings).
        /// </summary>
        private static StandInDevice Start15(string udid)
        {
            return new StandInDevice(folder =>
            {
                string lockdown = Path.Combine(folder, "lockdown.plist");
                File.WriteAllText(lockdown, File.ReadAllText(lockdown).Replace("<string>12.4.1</string>", "<string>15.2</string>")
                    .Replace("0f1e2d3c4b5a69788796a5b4c3d2e1f00a1b2c3d", udid));
                string media = Path.Combine(folder, "fs/var/mobile/Media/Recordings");
                string library = Path.Combine(folder, "fs/var/mobile/Library/Recordings");
                Directory.Move(media, library);
                Directory.CreateDirectory(media);
                using (SQLiteConnection db = new SQLiteConnection("Data Source=" + Path.Combine(library, "CloudRecordings.db")))
                {
                    db.Open();
                    new SQLiteCommand("update ZCLOUDRECORDING set ZPATH = replace(ZPATH, '/Media/', '/Library/')", db).ExecuteNonQuery();
                }
            });
        }

        private static RecordingManageriOS15 Load15(StandInDevice standIn)
        {
            RecordingManageriOS15 manager = (RecordingManageriOS15)((IOSDevice)standIn.Device).RecordingManager;
            IAsyncTask load = manager.Load(null, null);
            Assert.True(load.WaitDone(), ((AsyncTask)load).ErrorText);
            return manager;
        }

        [Fact]
        public void FromIOS15MemosListAddAndDeleteThroughTheBackup()
        {
            using (StandInDevice standIn = Start15("0f1e2d3c4b5a69788796a5b4c3d2e1f00a1b0152"))
            {
                RecordingManageriOS15 manager = Load15(standIn);
                Assert.Equal(new[] { "1|Lecture notes|12.5", "2||3" },
                    manager.Recordings.Cast<RecordingiOS15Item>().Select(m => m.Id + "|" + m.Title + "|" + m.Duration));
                RecordingiOS15Item lecture = manager.Recordings.Cast<RecordingiOS15Item>().First();
                string exported = Path.Combine(standIn.Folder, "lecture.m4a");
                Assert.True(lecture.Get(new MutableFileInfo(exported), null, null).WaitDone());
                Assert.Equal(File.ReadAllBytes(Path.Combine(standIn.Root, "var/mobile/Library/Recordings/20190601 101010.m4a")), File.ReadAllBytes(exported));

                string source = Path.Combine(standIn.Folder, "Interview.m4a");
                File.WriteAllText(source, "stand-in memo");
                manager.BeginTransaction();
                RecordingiOS15Item interview = (RecordingiOS15Item)manager.Recordings.Add(new DateTime(2022, 1, 2, 3, 4, 5), 7, "Interview.m4a", "Interview", "Interview.m4a");
                Assert.True(interview.Put(new FileProvider(source), null, null).WaitDone());
                lecture.Delete();
                manager.Recordings.Save(null, null, null);
                IAsyncTask commit = manager.Commit();
                Assert.True(commit.WaitDone(), ((AsyncTask)commit).ErrorText);

                Assert.Equal("stand-in memo", File.ReadAllText(Path.Combine(standIn.Root, "var/mobile/Library/Recordings/Interview.m4a")));
                Load15(standIn);
                Assert.Equal(new[] { null, "Interview" }, manager.Recordings.Cast<RecordingiOS15Item>().Select(m => m.Title));
            }
        }

        [Fact]
        public void FromIOS15AMemoIsFoundByTheIdTheListGives()
        {
            using (StandInDevice standIn = Start15("0f1e2d3c4b5a69788796a5b4c3d2e1f00a1b2152"))
            {
                RecordingManageriOS15 manager = Load15(standIn);
                RecordingiOS15Item lecture = manager.Recordings.Cast<RecordingiOS15Item>().First();
                Assert.Same(lecture, ((IRecordingManager)manager).Recordings.Find(lecture.Id));
            }
        }

        [Fact]
        public void FromIOS15AnAddedMemoIsExportedAfterAReloadAndOneWhosePutFailedIsNotAdded()
        {
            using (StandInDevice standIn = Start15("0f1e2d3c4b5a69788796a5b4c3d2e1f00a1b1152"))
            {
                RecordingManageriOS15 manager = Load15(standIn);
                string source = Path.Combine(standIn.Folder, "Interview.m4a");
                File.WriteAllText(source, "stand-in memo");
                manager.BeginTransaction();
                Assert.True(((RecordingiOS15Item)manager.Recordings.Add(DateTime.Now, 7, "Interview.m4a", "Interview", "Interview.m4a")).Put(new FileProvider(source), null, null).WaitDone());
                Assert.False(((RecordingiOS15Item)manager.Recordings.Add(DateTime.Now, 3, "Lost.m4a", "Lost", "Lost.m4a")).Put(new FileProvider(source + ".gone"), null, null).WaitDone());
                IAsyncTask commit = manager.Commit();
                Assert.True(commit.WaitDone(), ((AsyncTask)commit).ErrorText);

                Load15(standIn);
                Assert.Equal(new[] { "Lecture notes", null, "Interview" }, manager.Recordings.Cast<RecordingiOS15Item>().Select(m => m.Title));
                string exported = Path.Combine(standIn.Folder, "exported.m4a");
                Assert.True(manager.Recordings.Cast<RecordingiOS15Item>().Last().Get(new MutableFileInfo(exported), null, null).WaitDone());
                Assert.Equal("stand-in memo", File.ReadAllText(exported));
            }
        }
    }
}
