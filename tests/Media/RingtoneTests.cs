using System;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The ringtone jobs against the sample device (iTunes_Control/iTunes/Ringtones.plist and
    /// iTunes_Control/Ringtones of sample/media.py): list with their roles, add, delete.
    /// </summary>
    public class RingtoneTests
    {
        private const string TonesFolder = "var/mobile/Media/iTunes_Control/Ringtones";

        private static RingtoneManager Load(StandInDevice standIn, MobileResLoadWay loadWay)
        {
            RingtoneManager manager = (RingtoneManager)((IOSDevice)standIn.Device).RingtoneManager;
            IAsyncTask load = manager.Load(loadWay, null, null);
            Assert.True(load.WaitDone(), ((AsyncTask)load).ErrorText);
            return manager;
        }

        private static string[] Tones(RingtoneManager manager)
        {
            return manager.Ringtones.Cast<Ringtone>().Select(t => t.Id + "|" + t.Title + "|" + t.UID + "|" + t.Type + "|" + t.Path).ToArray();
        }

        private static NSDictionary Plist(StandInDevice standIn)
        {
            return NSDictionary.FromFile(Path.Combine(standIn.Root, "var/mobile/Media/iTunes_Control/iTunes/Ringtones.plist")).TryGetDict("Ringtones");
        }

        [Fact]
        public void RingtonesListWithTheRolesTheSoundSettingsGiveThem()
        {
            // The new mail and voicemail sounds are the synced "Bells". The device has a UDID of its
            // own: the sound settings are pulled through a backup, which a pull of another test in
            // the last seconds would otherwise stand for.
            using (StandInDevice standIn = new StandInDevice(folder =>
            {
                string lockdown = Path.Combine(folder, "lockdown.plist");
                File.WriteAllText(lockdown, File.ReadAllText(lockdown).Replace("0f1e2d3c4b5a69788796a5b4c3d2e1f00a1b2c3d", "0f1e2d3c4b5a69788796a5b4c3d2e1f00a1bee01"));
                string prefs = Path.Combine(folder, "fs/var/mobile/Library/Preferences/com.apple.springboard.plist");
                File.WriteAllText(prefs, File.ReadAllText(prefs)
                    .Replace("system:Ding", "itunes:5a1e2b3c4d5e6f71").Replace("system:Tri-tone", "itunes:5a1e2b3c4d5e6f71"));
            }))
            {
                // A tone whose file is gone (RTZZ.m4r "Gone") is left out.
                Assert.Equal(new[]
                {
                    "6510010001|Chime|5a1e2b3c4d5e6f70|None|iTunes_Control/Ringtones/RTAA.m4r",
                    "6510010002|Bells|5a1e2b3c4d5e6f71|Voice, NewMail|iTunes_Control/Ringtones/RTAB.m4r",
                }, Tones(Load(standIn, MobileResLoadWay.BackupSetting)));
            }
        }

        [Fact]
        public void AnAddedRingtoneIsSyncedAndADeletedOneLeaves()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                RingtoneManager manager = Load(standIn, MobileResLoadWay.Default);
                string source = MediaLibraryTests.Wav(standIn, "Alarm.m4r");
                Ringtone alarm = (Ringtone)manager.Ringtones.Add("Alarm.m4r");
                alarm.Put(new FileProvider(source), null, null);
                manager.Ringtones.Find(6510010001L).Delete();

                IAsyncTask save = manager.Save(null, null);
                Assert.True(save.WaitDone(), ((AsyncTask)save).ErrorText);

                Load(standIn, MobileResLoadWay.Default);
                Assert.Equal(new[] { "6510010002|Bells", alarm.Id + "|Alarm" }.OrderBy(t => t), manager.Ringtones.Cast<Ringtone>().Select(t => t.Id + "|" + t.Title).OrderBy(t => t));
                Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine(standIn.Root, "var/mobile/Media", manager.Ringtones.Find(alarm.Id).Path)));
                Assert.False(File.Exists(Path.Combine(standIn.Root, TonesFolder, "RTAA.m4r")));
                Assert.Equal(new[] { "RTAB.m4r", "RTZZ.m4r", Path.GetFileName(manager.Ringtones.Find(alarm.Id).Path) }.OrderBy(k => k), Plist(standIn).Keys.OrderBy(k => k));
            }
        }

        [Fact]
        public void AnAddedM4rRingtoneKeepsItsLength()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                RingtoneManager manager = Load(standIn, MobileResLoadWay.Default);
                // An MPEG-4 audio file of 2.6 s: its type and a movie header, no samples.
                string source = Path.Combine(standIn.Folder, "Alarm.m4r");
                using (BinaryWriter w = new BinaryWriter(File.Create(source)))
                {
                    foreach (int word in new[] { 16, 0x66747970, 0x4D344120, 0, 116, 0x6D6F6F76, 108, 0x6D766864, 0, 0, 0, 1000, 2600 })
                    {
                        w.Write(IPAddress.HostToNetworkOrder(word));
                    }
                    w.Write(new byte[80]);
                }
                ((Ringtone)manager.Ringtones.Add("Alarm.m4r")).Put(new FileProvider(source), null, null);

                IAsyncTask save = manager.Save(null, null);
                Assert.True(save.WaitDone(), ((AsyncTask)save).ErrorText);

                NSDictionary alarm = Plist(standIn).Values.Cast<NSDictionary>().Single(t => t.TryGetString("Name") == "Alarm");
                Assert.Equal(2600L, Convert.ToInt64(alarm["Total Time"]));
            }
        }

        [Fact]
        public void FromIOS13AToneWhoseFileIsGoneIsDroppedFromTheList()
        {
            using (StandInDevice standIn = new StandInDevice(folder =>
            {
                string lockdown = Path.Combine(folder, "lockdown.plist");
                File.WriteAllText(lockdown, File.ReadAllText(lockdown).Replace("<string>12.4.1</string>", "<string>13.3</string>")
                    .Replace("0f1e2d3c4b5a69788796a5b4c3d2e1f00a1b2c3d", "0f1e2d3c4b5a69788796a5b4c3d2e1f00a1b0133"));
            }))
            {
                Assert.Equal(new[] { "Chime", "Bells" }, Load(standIn, MobileResLoadWay.Default).Ringtones.Cast<Ringtone>().Select(t => t.Title));
                Assert.Equal(new[] { "RTAA.m4r", "RTAB.m4r" }, Plist(standIn).Keys.OrderBy(k => k));
            }
        }
    }
}
