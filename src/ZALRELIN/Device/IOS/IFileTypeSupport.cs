namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A library that tells which file extensions (without the dot) it takes.
    /// </summary>
    internal interface IFileTypeSupport
    {
        /// <summary>The extensions taken for the given category.</summary>
        string[] GetFileTypes(MediaCategoryType category);

        /// <summary>The extensions taken when no category is given.</summary>
        string[] FileTypes { get; }
    }
}
