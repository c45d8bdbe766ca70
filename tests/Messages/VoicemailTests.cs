using System;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The voicemail jobs against the sample device (voicemail.sql and Library/Voicemail/N.amr):
    /// list and export, put a new one, delete, clear all.
    /// </summary>
    public class VoicemailTests
    {
        private const string VoicemailDb = "var/mobile/Library/Voicemail/voicemail.db";

        private static VoicemailManager Load(StandInDevice standIn)
        {
            VoicemailManager voicemails = (VoicemailManager)((IOSDevice)standIn.Device).VoicemailManager;
            Assert.True(voicemails.Voicemails.Load(null, null).WaitDone());
            return voicemails;
        }

        private static string DevicePath(StandInDevice standIn, string path)
        {
            return Path.Combine(standIn.Root, path);
        }

        [Fact]
        public void VoicemailsListAndExportTheirAudio()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                VoicemailManager voicemails = Load(standIn);

                Assert.Equal(new[] { "2|+8613800000002|9|Read", "1|+8613800000001|21|Read" },
                    voicemails.Voicemails.Select(v => v.Id + "|" + v.Number + "|" + v.Duration + "|" + v.State));
                Voicemail first = voicemails.Voicemails.FindById(1);
                string exported = Path.Combine(standIn.Folder, "exported.amr");
                Assert.True(first.Get(new MutableFileInfo(exported), null, null).WaitDone());
                byte[] audio = File.ReadAllBytes(DevicePath(standIn, "var/mobile/Library/Voicemail/1.amr"));
                Assert.Equal(audio, File.ReadAllBytes(exported));
                using (Stream stream = first.Open(FileStreamAccess.Read, FileOptions.None))
                {
                    Assert.Equal(audio.Length, stream.Length);
                }
            }
        }

        [Fact]
        public void APutVoicemailReachesThePhoneWithItsAudio()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                VoicemailManager voicemails = Load(standIn);
                string audio = Path.Combine(standIn.Folder, "new.amr");
                File.WriteAllText(audio, "#!AMR\n||||");
                voicemails.BeginTransaction();
                Voicemail added = (Voicemail)voicemails.Voicemails.Add(Path.Combine(standIn.Folder, "3.amr"), "+8613800000003", new DateTime(2019, 8, 6, 0, 0, 0, DateTimeKind.Utc), 4, VoicemailState.Unread);
                Assert.True(added.Put(new MutableFileInfo(audio), null, null).WaitDone());

                Assert.True(voicemails.Commit().WaitDone());
                Assert.Equal(new[] { "3|+8613800000003|1565049600|4|0" }, MessagesDevice.Rows(standIn, VoicemailDb,
                    "select ROWID, sender, date, duration, flags from voicemail where ROWID = 3"));
                Assert.Equal("#!AMR\n||||", File.ReadAllText(DevicePath(standIn, "var/mobile/Library/Voicemail/3.amr")));
            }
        }

        [Fact]
        public void AnAddedVoicemailReachesThePhoneWithTheAudioFileItWasGiven()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                VoicemailManager voicemails = Load(standIn);
                string audio = Path.Combine(standIn.Folder, "new.amr");
                File.WriteAllText(audio, "#!AMR\n||||");
                voicemails.BeginTransaction();
                ((Voicemail)voicemails.Voicemails.Add(audio, "+8613800000003", new DateTime(2019, 8, 6), 4, VoicemailState.Unread)).Save(null, null);

                Assert.True(voicemails.Commit().WaitDone());
                Assert.Equal("#!AMR\n||||", File.ReadAllText(DevicePath(standIn, "var/mobile/Library/Voicemail/3.amr")));
            }
        }

        [Fact]
        public void ADeletedVoicemailLeavesThePhone()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                VoicemailManager voicemails = Load(standIn);
                voicemails.BeginTransaction();
                Voicemail second = voicemails.Voicemails.FindById(2);
                second.Delete();
                second.Save(null, null);

                Assert.True(voicemails.Commit().WaitDone());
                Assert.Equal(new[] { "1" }, MessagesDevice.Rows(standIn, VoicemailDb, "select ROWID from voicemail"));
            }
        }

        [Fact]
        public void ClearAllEmptiesTheVoicemails()
        {
            using (StandInDevice standIn = MessagesDevice.Start())
            {
                VoicemailManager voicemails = (VoicemailManager)((IOSDevice)standIn.Device).VoicemailManager;

                Assert.True(voicemails.ClearAll(null, null).WaitDone());
                Assert.Empty(voicemails.Voicemails);
                Assert.Equal(new[] { "0" }, MessagesDevice.Rows(standIn, VoicemailDb, "select count(*) from voicemail"));
            }
        }
    }
}
