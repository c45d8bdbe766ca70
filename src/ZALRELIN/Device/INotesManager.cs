namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the notes of the device.
    /// </summary>
    public interface INotesManager
    {
        INoteFolderList Folders { get; }
    }
}
