namespace ZALRELIN.Device
{
    /// <summary>
    /// The folders of the device's Notes app.
    /// </summary>
    public interface INoteFolderList
    {
        int Count { get; }
        INoteFolder Add(string folderName);
        INoteFolder Find(int id);
        INoteItem FindNoteById(int id);
    }
}
