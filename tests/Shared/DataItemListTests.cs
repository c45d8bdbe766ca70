using System.Collections.Generic;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    public class DataItemListTests
    {
        // No list of the first commit can be built yet, so a minimal one stands in.
        public class NoteRecord : DataRecord
        {
            public int id;
            public string text;
        }

        public interface INote
        {
        }

        public class Note : DataItem<NoteRecord>, INote
        {
            public Note(string text)
            {
                Record.text = text;
            }
        }

        public class NoteList : DataItemList<Note, INote>
        {
        }

        private static NoteList Loaded(params string[] texts)
        {
            NoteList list = new NoteList();
            foreach (string text in texts)
            {
                Note note = new Note(text);
                list.ListAdd(note);
                note.AcceptChanges();
            }
            return list;
        }

        [Fact]
        public void AddedItemIsNewUntilCommitted()
        {
            NoteList list = Loaded("a");
            Note note = new Note("b");
            list.Add(note);

            Assert.Equal(DataItemState.Added, note.ItemState);
            Assert.Equal(new[] { note }, list.GetChanges());
            list.AcceptChanges();
            Assert.Equal(DataItemState.Unchanged, note.ItemState);
            Assert.Empty(list.GetChanges());
        }

        [Fact]
        public void DeletedItemStaysListedUntilCommitThenLeaves()
        {
            NoteList list = Loaded("a", "b");
            Note b = (Note)list[1];
            Assert.True(list.Remove(b));

            Assert.Equal(DataItemState.Deleted, b.ItemState);
            Assert.Equal(2, list.Count);
            Assert.Equal(1, list.ExitsCount);
            list.AcceptChanges();
            Assert.Equal(1, list.Count);
            Assert.Equal(DataItemState.Detached, b.ItemState);
        }

        [Fact]
        public void NewItemDeletedAgainLeavesAtOnce()
        {
            NoteList list = Loaded("a");
            Note note = new Note("b");
            list.Add(note);
            note.Delete();

            Assert.Equal(1, list.Count);
            Assert.Equal(DataItemState.Detached, note.ItemState);
            Assert.Empty(list.GetChanges());
        }

        [Fact]
        public void EditedRecordReadsModifiedAndRejectRestoresIt()
        {
            NoteList list = Loaded("a");
            Note note = (Note)list[0];
            note.Record.text = "changed";

            Assert.Equal(DataItemState.Modified, note.ItemState);
            Assert.True(list.Modified);
            Assert.Equal("a", note.OriginalRecord.text);
            list.RejectChanges();
            Assert.Equal("a", note.Record.text);
            Assert.Equal(DataItemState.Unchanged, note.ItemState);
        }

        [Fact]
        public void ChangesAreReportedButLoadingIsSilent()
        {
            NoteList list = new NoteList();
            List<DataItemAction> actions = new List<DataItemAction>();
            list.ItemChanged += (sender, e) => actions.Add(e.Action);
            Note loaded = new Note("a");
            list.ListAdd(loaded);
            loaded.AcceptChanges();
            Assert.Empty(actions);

            list.Add(new Note("b"));
            loaded.SetModified();
            list.Clear();

            Assert.Equal(new[] { DataItemAction.Add, DataItemAction.Modify, DataItemAction.Delete, DataItemAction.Delete, DataItemAction.Reset }, actions.ToArray());
            Assert.Equal(1, list.Count);
        }
    }
}
