namespace ZALRELIN.Device
{
    /// <summary>
    /// A media item whose content is a file that can be downloaded and replaced.
    /// </summary>
    public interface IFileMedia
    {
        IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState);

        IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState);
    }
}
