namespace ZALRELIN.Device
{
    /// <summary>
    /// The files of one kind (cache, cookies, temporary files) left behind by an app.
    /// </summary>
    public interface IRubbishFileList
    {
    }
}
