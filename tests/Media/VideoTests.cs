using System;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The video jobs of the video manager against the sample device (the videos of
    /// sql/MediaLibrary.sql): list by folder, add, delete, ClearAll.
    /// </summary>
    public class VideoTests
    {
        private static VideoManager Load(StandInDevice standIn)
        {
            VideoManager manager = (VideoManager)((IOSDevice)standIn.Device).VideoManager;
            IAsyncTask load = manager.Load(null, null);
            Assert.True(load.WaitDone(), ((AsyncTask)load).ErrorText);
            return manager;
        }

        private static string[] Folders(VideoManager manager)
        {
            return ((VideoFolderList)manager.Folders).Cast<VideoFolder>().Select(f => f.Title + ":" + string.Join(",", f.Items.Cast<Video>().Select(v => v.Title))).ToArray();
        }

        [Fact]
        public void VideosListByFolder()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                VideoManager manager = Load(standIn);
                Assert.Equal(new[] { "Movies:Sample Movie", "Podcasts:", "iTunes U Courses:", "Music Videos:Live Clip", "TV Shows:", "Home Videos:Birthday" }, Folders(manager));
                Assert.Equal(3, manager.VideoCount);
                Assert.Equal(new[] { "Solo Artist" }, manager.Artists.Cast<MusicCategory>().Select(a => a.Title));
            }
        }

        [Fact]
        public void AnAddedVideoIsSyncedAndADeletedOneLeaves()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                VideoManager manager = Load(standIn);
                string source = Path.Combine(standIn.Folder, "Holiday.mov");
                File.WriteAllText(source, "stand-in video");
                VideoFolder home = ((VideoFolderList)manager.Folders).Find("Home Videos");
                Video holiday = (Video)home.Items.Add("Holiday.mov");
                holiday.Put(new FileProvider(source), null, null);
                ((VideoFolderList)manager.Folders).Find("Movies").Items.Find(1005).Delete();

                IAsyncTask save = manager.Save(null, null);
                Assert.True(save.WaitDone(), ((AsyncTask)save).ErrorText);

                Load(standIn);
                Assert.Equal(new[] { "Movies:", "Podcasts:", "iTunes U Courses:", "Music Videos:Live Clip", "TV Shows:", "Home Videos:Birthday,Holiday" }, Folders(manager));
                Assert.False(File.Exists(Path.Combine(standIn.Root, "var/mobile/Media/iTunes_Control/Music/F01/BBBA.m4v")));
            }
        }

        [Fact]
        public void AVideoMarkedNewAddedAndUpdatedIsListedOnceAfterAReload()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                VideoManager manager = Load(standIn);
                Video movie = (Video)((VideoFolderList)manager.Folders).Find("Movies").Items.Find(1005);
                movie.Attributes |= MediaAttributes.IsNewAdded | MediaAttributes.IsUpdated;

                Load(standIn);
                Assert.Equal("Movies:Sample Movie", Folders(manager)[0]);
            }
        }

        [Fact]
        public void ClearAllDeletesEveryVideoAndKeepsTheFolders()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                VideoManager manager = (VideoManager)((IOSDevice)standIn.Device).VideoManager;
                IAsyncTask clear = manager.ClearAll(null, null);
                Assert.True(clear.WaitDone(), ((AsyncTask)clear).ErrorText);
                Assert.Equal(new[] { "Movies:", "Podcasts:", "iTunes U Courses:", "Music Videos:", "TV Shows:", "Home Videos:" }, Folders(manager));
                Assert.Empty(manager.Artists);

                Load(standIn);
                Assert.Equal(new[] { "Movies:", "Podcasts:", "iTunes U Courses:", "Music Videos:", "TV Shows:", "Home Videos:" }, Folders(manager));
                Assert.Equal(new[] { "1001", "1002", "1003", "1004", "1008" }, MediaLibraryTests.Rows(standIn, "select item_pid from item order by 1"));
                // The category folders are no playlists of the phone: they are not sent.
                Assert.Equal(new[] { "2001", "2002" }, MediaLibraryTests.Rows(standIn, "select container_pid from container order by 1"));
            }
        }
    }
}
