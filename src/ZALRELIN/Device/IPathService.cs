namespace ZALRELIN.Device
{
    /// <summary>
    /// Builds and reshapes paths under the rules of one file system (separator, invalid
    /// characters), for code that lays files out in a storage folder.
    /// </summary>
    public interface IPathService
    {
        /// <summary>Joins two parts with one separator between them.</summary>
        string Combine(string path1, string path2);

        /// <summary>Appends an extension (given with or without its dot) to a file name.</summary>
        string CombineExtension(string fileName, string extension);

        /// <summary>The extension of the path's file name, with its dot.</summary>
        string GetExtension(string path);

        /// <summary>The first part of a relative path ("a" of "a/b/c"); empty for a bare name.</summary>
        string GetRootDirectoryName(string path);

        /// <summary>Turns foreign separators into this file system's separator.</summary>
        string ReplaceDirectorySeparatorChars(string path);

        /// <summary>Replaces every character that can't be in a path with <paramref name="newChar"/>.</summary>
        string ReplacePathInvalidChars(string path, char newChar);

        /// <summary>The character that separates the parts of a path.</summary>
        char DirectorySeparatorChar { get; }

        /// <summary>The path of the folder that holds the path's last part; empty for a bare name.</summary>
        string GetDirectoryName(string path);

        /// <summary>The path with its extension replaced (given with or without its dot; null removes it).</summary>
        string ChangeExtension(string path, string extension);
    }
}
