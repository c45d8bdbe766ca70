namespace ZALRELIN.Device
{
    /// <summary>
    /// Applies SearchContentOptions to the entries of a listing.
    /// </summary>
    public static class SearchContentOptionsHelper
    {
        /// <summary>
        /// True when an entry of the given type is wanted: files with Files, directories with
        /// Directories. Other types, such as links, are wanted only when both are asked for.
        /// </summary>
        public static bool Matching(SearchContentOptions options, FileSystemType fileType)
        {
            switch (fileType)
            {
                case FileSystemType.File:
                    return (options & SearchContentOptions.Files) == SearchContentOptions.Files;
                case FileSystemType.Directory:
                    return (options & SearchContentOptions.Directories) == SearchContentOptions.Directories;
                default:
                    return (options & (SearchContentOptions.Files | SearchContentOptions.Directories)) == (SearchContentOptions.Files | SearchContentOptions.Directories);
            }
        }
    }
}
