using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// From iOS 11 note writes edit the pulled NoteStore.sqlite and restore it, with the files of
    /// new attachments, to the Notes app group of the device, which reboots.
    /// </summary>
    public class NoteJobTests
    {
        private const string NotesGroup = "var/mobile/Containers/Shared/AppGroup/4A5B6C7D-8E9F-4A0B-9C1D-2E3F4A5B6C01";

        [Fact]
        public void AddedEditedAndDeletedNotesAreRestoredWithANewAttachment()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                IOSDevice device = (IOSDevice)standIn.Device;
                NotesManager manager = (NotesManager)device.NotesManager;
                PimJobs.Succeeds(c => manager.Load(c, null));
                manager.BeginTransaction();
                NoteFolder notes = manager.Folders.Find("Notes");
                notes.Items.Single(n => n.Title == "Shopping").Content = "Shopping\nMilk, bread, eggs";
                ((NoteItem)notes.Items.Single(n => n.Title == "Ideas")).Delete();
                NoteFolder trips = manager.Folders.Add("Trips");
                NoteItem packing = (NoteItem)trips.Items.Add("Packing", "passport");
                NoteAttachment map = (NoteAttachment)packing.Attachments.Add("map.txt");
                string source = Path.Combine(standIn.Folder, "map.txt");
                File.WriteAllText(source, "route 66");
                // Put writes the attachment's file and queues its save; the folder's save takes
                // it again.
                Assert.True(map.Put(new FileProvider(source), null, null).WaitDone());
                manager.Folders.Save(null, null);
                notes.Items.Save(null, null);
                PimJobs.Succeeds(c => manager.Commit(-1, c, null));
                PimJobs.WaitReboot(device);

                Assert.Equal("route 66", File.ReadAllText(Path.Combine(standIn.Root, NotesGroup, map.Path)));
                PimJobs.Succeeds(c => manager.Load(c, null));
                Assert.Equal(new[] { "Shopping\nMilk, bread, eggs" }, manager.Folders.Find("Notes").Items.Select(n => n.Content));
                NoteItem loaded = (NoteItem)manager.Folders.Find("Trips").Items.Single();
                Assert.Equal("Packing\npassport", loaded.Content);
                Assert.Equal(8, ((NoteAttachment)loaded.Attachments.Single()).Size);
            }
        }

        [Fact]
        public void ClearAllRemovesTheNotesAndKeepsTheDefaultFolder()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                IOSDevice device = (IOSDevice)standIn.Device;
                NotesManager manager = (NotesManager)device.NotesManager;
                PimJobs.Succeeds(c => manager.ClearAll(c, null));
                PimJobs.WaitReboot(device);

                PimJobs.Succeeds(c => manager.Load(c, null));
                Assert.Equal(new[] { "On My iPhone", "Notes" }, manager.Folders.Select(f => f.Title));
                Assert.All(manager.Folders, f => Assert.Empty(((NoteFolder)f).Items));
            }
        }
    }
}
