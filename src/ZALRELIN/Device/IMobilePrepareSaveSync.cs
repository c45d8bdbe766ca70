namespace ZALRELIN.Device
{
    /// <summary>
    /// A manager that gets ready for a save done for a given purpose.
    /// </summary>
    public interface IMobilePrepareSaveSync
    {
        IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState);

        IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState);
    }
}
