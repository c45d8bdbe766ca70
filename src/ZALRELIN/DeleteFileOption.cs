namespace ZALRELIN
{
    /// <summary>
    /// How <see cref="FileUtils.SafeDeleteFile(string, DeleteFileOption)"/> deletes: as it is, or
    /// forced (a read-only file is made writable first).
    /// </summary>
    public enum DeleteFileOption
    {
        Normal = 0,
        ForceDelete,
    }
}
