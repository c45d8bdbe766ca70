namespace ZALRELIN.Device
{
    /// <summary>
    /// Why a manager is asked to check a load; each manager reads the purposes it knows and
    /// treats the rest in its default way.
    /// </summary>
    public enum PurposeOfPrepareLoad
    {
        Backup,
        BackupLink,
        ChangeAccount,
        DbSize,
        Export,
        ExportText,
        FetchLayout,
        FileTransfer,
        Initialize,
        NeedBlankCover,
        New,
        Preview,
        PreviewOrSimulate,
        Restore,
        Sync,
        ToView,
        Widgets,
    }
}
