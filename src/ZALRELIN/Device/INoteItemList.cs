namespace ZALRELIN.Device
{
    /// <summary>
    /// The notes of one notes folder.
    /// </summary>
    public interface INoteItemList
    {
        int Count { get; }
        INoteItem Add();
        INoteItem Add(string title, string content);
        INoteItem Find(int id);
    }
}
